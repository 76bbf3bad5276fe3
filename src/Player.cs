/*
 * Registers the single player transform as a global instance and enables input while it exists,
 * disabling input again when it is destroyed.
 */
using UnityEngine;

public class Player : MonoBehaviour
{
    public static Transform Instance { get; private set; }

    void Awake()
    {
        if (Instance != null)
        {
            Debug.LogError("Multiple instances of Player found in the scene. Only one is allowed.");
            Destroy(gameObject);
        }
        else
        {
            Instance = gameObject.transform;
            InputManager.Enable();
        }
    }

    void OnDestroy()
    {
        InputManager.Disable();
    }
}
