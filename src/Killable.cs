/*
 * Tracks health for a target: the player dies on its first hit and loads the main menu, while
 * other targets take three hits and return to full health after three seconds without one.
 */
using UnityEngine;

public class Killable : MonoBehaviour
{

    private bool isPlayer;

    private int health = MAX_HEALTH;
    private const int MAX_HEALTH = 3;
    private float healthRecoveryTime = MAX_HEALTH_RECOVERY_TIME;
    private const float MAX_HEALTH_RECOVERY_TIME = 3f;

    void Start()
    {
        // Done in Start so that Player.Instance has already been registered in the player's Awake.
        isPlayer = gameObject == Player.Instance.gameObject;
    }

    void Update()
    {
        if (health < MAX_HEALTH)
        {
            healthRecoveryTime -= Time.deltaTime;
            // Example: two hits leave health at 1, and three seconds with no further hit restore
            // it to 3.
            if (healthRecoveryTime <= 0)
            {
                health = MAX_HEALTH;
                healthRecoveryTime = MAX_HEALTH_RECOVERY_TIME;
            }
        }
    }

    public void Kill()
    {
        
        if (isPlayer)
        {
            Debug.Log("Player has been killed");
            SceneManager.LoadMainMenu();
        }
        else
            DestroySelf();
    }

    public void Hit()
    {
        if (isPlayer)
        {
            Debug.Log("Player has been killed");
            SceneManager.LoadMainMenu();
        }
        else
        {
            health -= 1;
            // Every hit restarts the recovery countdown.
            healthRecoveryTime = MAX_HEALTH_RECOVERY_TIME;
            if (health <= 0)
                DestroySelf();
        }
    }

    private void DestroySelf()
    {
        Destroy(gameObject);
    }
}
