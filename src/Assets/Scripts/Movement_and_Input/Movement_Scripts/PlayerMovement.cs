using System;
using UnityEngine;

public class PlayerMovement : MonoBehaviour
{
    public event EventHandler OnMovement;
    public event EventHandler OnJumping;
    public event EventHandler OnNotMoving;
    public event EventHandler OnNotJumping;

    [Header("Movement Settings")]
    [SerializeField] private float speed = 10f;
    [SerializeField] private float jumpHeight = 10f;
    [Header("Environment Settings")]
    [SerializeField] private float gravity = -9.81f;
    [SerializeField] private float gravityMultiplier = 4f;
    const float MAX_GRAVITY = -17f;

    [Header("References")]
    [SerializeField] private Transform groundCheck;
    [SerializeField] private float groundDistance = .1f;
    [SerializeField] private LayerMask groundMask;
    private CharacterController controller; // CharacterController component ref, used for movement

    private Vector3 velocity; // Velocity of the player

    private bool isGrounded; // Flag indicating whether the player is on the ground

    private bool canInvokeOnNotJumping = false;

    private void Awake()
    {
        // These events are static and outlive this object, so every subscription here is removed
        // again in OnDestroy.
        InputManager.OnMovePerformedEvent += KeyPressedMove;
        InputManager.OnMoveCanceledEvent += KeyReleasedMove;
        InputManager.OnJumpPerformedEvent += KeyPressedJump;
        InputManager.OnJumpCanceledEvent += KeyReleasedJump;
    }

    /// <summary>
    /// Called once at the start of the game.
    /// Sets initialization parameters for the player.
    /// </summary>
    void Start()
    {
        controller = GetComponent<CharacterController>();
    }

    /// <summary>
    /// Called once per frame.
    /// Moves the player.
    /// </summary>
    void Update()
    {
        HorizontalMovement();
        VerticalMovement();

        // Velocity is in units per second, and scaling by deltaTime keeps movement frame-rate
        // independent. Both the horizontal and vertical parts must be set before this call.
        controller.Move(Time.deltaTime * velocity);
    }

    private void OnDestroy()
    {
        InputManager.OnMovePerformedEvent -= KeyPressedMove;
        InputManager.OnMoveCanceledEvent -= KeyReleasedMove;
        InputManager.OnJumpPerformedEvent -= KeyPressedJump;
        InputManager.OnJumpCanceledEvent -= KeyReleasedJump;
    }

    /// <summary>
    /// Handles the horizontal aspect of the player's movement.
    /// This method assumes that the Update method is handling the final move of the player.
    /// </summary>
    void HorizontalMovement()
    {
        // Get the player's input
        Vector2 moveInput = InputManager.GetMoveInput();
        // Normalizing stops diagonal input from exceeding speed. For example, (1,1) would
        // otherwise move at about 1.41 times speed.
        moveInput.Normalize();

        // Set the player's velocity based on the input
        velocity.x = moveInput.x * speed;
        velocity.z = moveInput.y * speed;
        // Rotates the whole vector into the player's facing, velocity.y included. The vertical
        // speed stays unchanged only while the rotation is yaw alone.
        velocity = transform.rotation * velocity;
    }

    /// <summary>
    /// Handles the vertical aspect of the player's movement.
    /// </summary>
    void VerticalMovement()
    {
        // The previous flag is kept so that landing can be detected as a change from false to
        // true.
        bool oldIsGrounded = isGrounded;
        isGrounded = Physics.CheckSphere(groundCheck.position, groundDistance, groundMask);

        if (isGrounded)
        {
            ResetGravityAtLanding(oldIsGrounded);
            HandleJump();
        }
        else
        {
            ApplyGravity();
        }
    }

    private void ResetGravityAtLanding(bool groundedBeforeCheck)
    {
        if (!groundedBeforeCheck)
        {
            // Fall speed is zeroed only on the landing frame, so gravity built up in the air does
            // not carry into the next fall.
            velocity.y = 0;

            if (canInvokeOnNotJumping)
            {
                canInvokeOnNotJumping = false;
                OnNotJumping?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    private void HandleJump()
    {
        if (InputManager.IsJumpTriggered())
        {
            // v = sqrt(2 * h * -g) reaches height h. With defaults this is sqrt(2 * 10 * 9.81) ≈
            // 14.0. The rise uses gravity * 4, so the real apex is about 2.5 units.
            velocity.y = Mathf.Sqrt(jumpHeight * -2 * gravity);
            canInvokeOnNotJumping = true;
        }
    }

    private void ApplyGravity()
    {
        float gravityApplyAmount = gravity * Time.deltaTime * gravityMultiplier;
        // Once vertical speed would turn negative, the multiplier is halved, so falling is gentler
        // than rising. With defaults that is -19.62 instead of -39.24 units/s².
        if (velocity.y + gravityApplyAmount < 0 )
        {
            if (!InputManager.IsJumpingPressed() && canInvokeOnNotJumping)
            {
                canInvokeOnNotJumping = false;
                OnNotJumping?.Invoke(this, EventArgs.Empty);
            }

            gravityApplyAmount = gravity * Time.deltaTime * (gravityMultiplier / 2);
        }

        velocity.y += gravityApplyAmount;
        // MAX_GRAVITY is negative, so Max caps fall speed at 17 units/s.
        velocity.y = Mathf.Max(velocity.y, MAX_GRAVITY);
    }

    private void KeyPressedMove(object sender, EventArgs args)
    {
        OnMovement?.Invoke(this, EventArgs.Empty);
    }

    private void KeyPressedJump(object sender, EventArgs args)
    {
        // Jump events are raised only from the ground, matching HandleJump.
        if (!isGrounded)
        {
            return;
        }

        OnJumping?.Invoke(this, EventArgs.Empty);
    }

    private void KeyReleasedMove(object sender, EventArgs args)
    {
        OnNotMoving?.Invoke(this, EventArgs.Empty);
    }

    private void KeyReleasedJump(object sender, EventArgs args)
    {
        // A release while still rising raises nothing here; ApplyGravity or landing raises
        // OnNotJumping later.
        if (velocity.y > 0)
        {
            return;
        }

        OnNotJumping?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// For debugging purposes, used to visualize the player's groundCheck and the distance it is checking for.
    /// </summary>
    void OnDrawGizmos()
    {
        // Red when the ground check currently hits groundMask, yellow otherwise. groundCheck must
        // be assigned even in edit mode.
        Gizmos.color = Physics.CheckSphere(groundCheck.position, groundDistance, groundMask) ? Color.red : Color.yellow;
        Gizmos.DrawWireSphere(groundCheck.position, groundDistance);
    }
}
