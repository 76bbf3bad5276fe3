/*
 * Drives Time.timeScale for a slow-time mechanic. When the player's movement events report neither
 * moving nor jumping, time ramps down to a floor; moving or jumping ramps it back up to 1; an
 * interaction snaps it to 1 and lets it slow again. ChangeState holds the rules and rejects
 * transitions it does not list unless they are forced. Pause and Unpause freeze the scale and
 * restore it, and an input toggle switches the mechanic off by unsubscribing from the player
 * events.
 */
using System;
using UnityEngine;
using static PlayerInteract;

public class TimeManager : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake; any later instance logs an error and destroys its own object.
    /// </summary>
    public static TimeManager Instance { get; private set; }

    // Possible states of the time scale
    private enum State
    {
        SlowingDown,
        Normal,
        SpeedingUp,
        SlowedDown,
        Paused
    }

    [Header("Settings")]
    [SerializeField] private float slowdownMinTimeScale = 0.05f;
    private bool useSlowdown = true;

    // References
    private PlayerInteract interact;
    private PlayerMovement movement;

    private State state = State.Normal; // Current time state
    private float timeScaleBeforePause;
    private float fixedDeltaTimeBeforePause;
    private State stateBeforePause;

    private bool isMoving    = false;
    private bool isJumping   = false;

    void Awake()
    {
        if (Instance != null)
        {
            Debug.LogError("Multiple instances of TimeManager found in the scene. Only one is allowed.");
            Destroy(gameObject);
            return;
        }
        Instance = this;

        InputManager.OnTimeSlowPerformedEvent += ToggleUseSlowdown;
    }
    /// <summary>
    /// Gets reference to the player's PlayerInteract component
    /// </summary>
    private void Start()
    {
        // Player.Instance must already exist when this runs.
        interact = Player.Instance.GetComponent<PlayerInteract>();
        movement = Player.Instance.GetComponent<PlayerMovement>();

        // Subscribe to PlayerInteract's OnInteraction event
        interact.OnInteraction += InteractHandler;
        movement.OnMovement += MoveHandler;
        movement.OnNotMoving += NotMoveHandler;
        movement.OnJumping += JumpHandler;
        movement.OnNotJumping += NotJumpHandler;

        // Normal to SlowingDown is a listed transition, so the game starts slowing from the first
        // frame.
        ChangeState(State.SlowingDown, false, false);
    }

    /// <summary>
    /// Called once per frame
    /// </summary>
    void Update()
    {
        // While the mechanic is disabled or the game is paused, the time scale is left alone.
        if (!useSlowdown) return;
        if (state == State.Paused) return;

        // When the user is not moving or jumping, the game should be slowed down 
        if (state != State.SlowedDown && !isMoving && !isJumping)
        {
            ChangeState(State.SlowingDown);
        }
        else if (state != State.Normal && (isMoving || isJumping))
        {
            ChangeState(State.SpeedingUp);
        }

        // Update time scale based on state
        if (state == State.SlowingDown)
        {
            // Time.deltaTime is already scaled, so steps shrink as time slows. At 60 fps and scale
            // 1, deltaTime is about 0.0167, so the step is (1.67)² ≈ 2.8 and the scale clamps to 0
            // in a single frame.
            UpdateTimeScale(Mathf.Max(0, Time.timeScale - Mathf.Pow(100f * Time.deltaTime, 2)));

            if (Time.timeScale <= slowdownMinTimeScale)
            {
                // The forced change snaps the scale to exactly the floor, for example 0.05, even
                // after an overshoot to 0.
                ChangeState(State.SlowedDown, true);
            }
        }
        else if (state == State.SpeedingUp)
        {
            // Starting from 0.05 at 60 fps, deltaTime is about 0.00083. The square root of 0.0167
            // is about 0.13, so the scale reaches roughly 0.18, then about 0.42, then 1 within a
            // few frames.
            UpdateTimeScale(Mathf.Min(1f, Time.timeScale + Mathf.Sqrt(20f * Time.deltaTime)));

            if (Time.timeScale >= 1f)
            {
                // SpeedingUp to Normal is not a listed transition, so it needs force.
                ChangeState(State.Normal, true);
            }
        }
    }

    private void OnDestroy()
    {
        InputManager.OnTimeSlowPerformedEvent -= ToggleUseSlowdown;
    }

    /// <summary>
    /// Tying fixedDeltaTime to the scale keeps physics at 50 steps per real second. At a scale of
    /// 0.05, each fixed step covers 0.001 of game time.
    /// </summary>
    private void UpdateTimeScale(float targetTimeScale)
    {
        Time.timeScale = targetTimeScale;
        Time.fixedDeltaTime = Time.timeScale * 0.02f;
    }

    /// <summary>
    /// Subscriptions are added and removed in pairs so the handlers never run twice. Turning the
    /// mechanic on jumps straight to the floor; turning it off restores 1.
    /// </summary>
    private void ToggleUseSlowdown(object sender, EventArgs e)
    {
        useSlowdown = !useSlowdown;

        // Subscribe to PlayerInteract's OnInteraction event
        if (useSlowdown)
        {
            interact.OnInteraction += InteractHandler;
            movement.OnMovement += MoveHandler;
            movement.OnNotMoving += NotMoveHandler;
            movement.OnJumping += JumpHandler;
            movement.OnNotJumping += NotJumpHandler;
            ChangeState(State.SlowedDown, true);
        }
        else
        {
            interact.OnInteraction -= InteractHandler;
            movement.OnMovement -= MoveHandler;
            movement.OnNotMoving -= NotMoveHandler;
            movement.OnJumping -= JumpHandler;
            movement.OnNotJumping -= NotJumpHandler;
            ChangeState(State.Normal, true);
        }
    }

    /// <summary>
    /// Snaps time to full speed. Update will ramp it back down unless the player is moving or
    /// jumping.
    /// </summary>
    private void InteractHandler(object sender, EventArgs e)
    {
        ChangeState(State.Normal, false, true);
    }
    
    /// <summary>
    /// These flags are written only by player events and read each frame by Update.
    /// </summary>
    private void MoveHandler(object sender, System.EventArgs e) { isMoving = true;  }
    private void NotMoveHandler(object sender, System.EventArgs e) { isMoving = false; }
    private void JumpHandler(object sender, System.EventArgs e) { isJumping = true; }
    private void NotJumpHandler(object sender, System.EventArgs e) { isJumping = false; }

    /// <summary>
    /// The checks run in a fixed order: same state is a no-op; then entering or leaving pause; then
    /// the interaction snap; then the listed free transitions; and finally the forced cases.
    /// </summary>
    private void ChangeState(State newState, bool force = false, bool interact = false)
    {
        if (state == newState) return;

        // Entering pause records the current scale and state so Unpause can return to them.
        if (newState == State.Paused)
        {
            timeScaleBeforePause = Time.timeScale;
            fixedDeltaTimeBeforePause = Time.fixedDeltaTime;

            UpdateTimeScale(0);

            stateBeforePause = state;
            state = newState;
            return;
        }
        else if (state == State.Paused)
        {
            // Leaving pause restores the saved scale and adopts the requested state, which Unpause
            // takes from stateBeforePause.
            UpdateTimeScale(timeScaleBeforePause);
            state = newState;
            return;
        }

        if (interact)
        {
            UpdateTimeScale(1);
            state = State.SlowingDown;
            return;
        }

        // Update's guards keep this table sufficient. It never asks for SlowingDown from
        // SlowedDown, or for SpeedingUp from Normal.
        if (state == State.Normal && newState == State.SlowingDown
            || state == State.SlowingDown && newState == State.SpeedingUp
            || state == State.SlowedDown && newState == State.SpeedingUp
            || state == State.SpeedingUp && newState == State.SlowingDown)
        {
            state = newState;
        }
        else if (force && newState == State.SlowedDown)
        {
            UpdateTimeScale(slowdownMinTimeScale);
            state = newState;
        }
        else if (force && newState == State.Normal)
        {
            UpdateTimeScale(1);
            state = newState;
        }
        else if (force)
        {
            state = newState;
        }
        else
        {
            // An unlisted, unforced request only logs; the state stays as it was.
            Debug.LogError("Invalid state transition");
        }
    }
    /// <summary>
    /// Ignored when the game is already paused, because the state already matches.
    /// </summary>
    public void Pause()
    {
        ChangeState(State.Paused);
    }
    public void Unpause()
    {
        ChangeState(stateBeforePause);
    }
}
