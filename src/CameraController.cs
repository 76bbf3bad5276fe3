/*
 * Turns look input into first-person rotation, yawing the player body and pitching plus yawing
 * this camera, and relays an input-driven enemy move request as a raycast from the camera. Yaw and
 * pitch accumulate in fields across frames, and LateUpdate rebuilds both rotations from them.
 * Start caches the player transform that LateUpdate turns.
 */
using System;
using UnityEngine;

public class CameraController : MonoBehaviour
{
    [Header("Camera Settings")]
    [SerializeField] private Vector2 sensitivity = new Vector2(100, 100);

    private float xRotation = 0f;
    private float yRotation = 0f;

    private Transform player;

    /// <summary>
    /// Static, so listeners receive hit points without needing a reference to the camera.
    /// </summary>
    public static event EventHandler<EnemyMoveEventArgs> OnEnemyMoveEvent;

    public class EnemyMoveEventArgs : EventArgs
    {
        public Vector3 position;
    }

    void Awake()
    {
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
        InputManager.OnEnemyMoveEvent += MoveEnemy;
    }

    private void Start()
    {
        player = Player.Instance;
    }

    void OnDestroy()
    {
        InputManager.OnEnemyMoveEvent -= MoveEnemy;
    }

    void LateUpdate()
    {
        Vector2 input = InputManager.GetLookInput();

        if (!PauseMenu.Instance.IsPaused())
            Debug.Log(input);
        
        if (input == Vector2.zero) return;

        // Unscaled delta time keeps looking independent of time scale; for example, input.x of 2
        // at sensitivity 100 over a 0.016 s frame adds 3.2 degrees of yaw.
        float mouseX = input.x * sensitivity.x * Time.unscaledDeltaTime;
        float mouseY = input.y * sensitivity.y * Time.unscaledDeltaTime;

        yRotation += mouseX;
        xRotation -= mouseY;
        // Keeps the view from tipping past straight up or down.
        xRotation = Mathf.Clamp(xRotation, -90f, 90f);

        player.rotation = Quaternion.Euler(0f, yRotation, 0f);
        transform.rotation = Quaternion.Euler(xRotation, yRotation, 0);
    }

    public void SetSensitivity(Vector2 sensitivity)
    {
        this.sensitivity = sensitivity;
    }

    public Vector2 GetSensitivity()
    {
        return sensitivity;
    }

    private void MoveEnemy(object sender, EventArgs e)
    {
        // Only a hit within 100 units raises the event; a miss sends nothing.
        if (Physics.Raycast(transform.position, transform.forward, out RaycastHit hit, 100f))
        {
            OnEnemyMoveEvent?.Invoke(this, new EnemyMoveEventArgs
            {
                position = hit.point
            });
        }
    }
}
