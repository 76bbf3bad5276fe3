/*
 * Drives a projectile that flies without gravity or spin and ignores hits on any GameObject added
 * through AddIgnoredCollider. A hit on the Terrain layer only stops it in place. Any other hit
 * kills that object's Killable, if it has one, and starts removal. Removal, which the lifetime
 * countdown in Update also starts, freezes the body, hides the visual, plays the particle and
 * destroys the object one second later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Bullet : MonoBehaviour
{
    [Header("Bullet Settings")]
    [SerializeField] private float bulletLifeTime = 10f;
    [Header("References")]
    [SerializeField] private ParticleSystem destroyParticle;
    [SerializeField] private Transform bulletVisual;

    private Rigidbody rb;
    private List<GameObject> ignoredColliders = new List<GameObject>();

    private float bulletLifeTimer;

    private void Awake()
    {
        rb = GetComponent<Rigidbody>();
        rb.freezeRotation = true;
        rb.useGravity = false;

        bulletLifeTimer = bulletLifeTime;
    }
    private void Update()
    {
        bulletLifeTimer -= Time.deltaTime;
        if (bulletLifeTimer <= 0)
        {
            DestroySelf();
        }
    }

    public void AddIgnoredCollider(GameObject item)
    {
        ignoredColliders.Add(item);
    }

    public void AddIgnoredCollider(List<GameObject> bulletList)
    {
        ignoredColliders.AddRange(bulletList);
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (ignoredColliders.Contains(collision.gameObject)) return;

        if (collision.gameObject.layer == LayerMask.NameToLayer("Terrain"))
        {
            Debug.Log("Hit Terrain");
            // A terrain hit only makes the body kinematic, so the bullet stays visible and stuck
            // until the lifetime countdown removes it.
            Freeze();
        }
        else
        {
            if (collision.gameObject.TryGetComponent(out Killable killable))
            {
                killable.Kill();
            }
            DestroySelf();
        }
    }

    private void Freeze()
    {
        rb.isKinematic = true;
    }

    private void DestroySelf()
    {
        StartCoroutine(DestroySelfCR());
    }

    private IEnumerator DestroySelfCR()
    {
        Freeze();
        bulletVisual.gameObject.SetActive(false);
        destroyParticle.Play();
        // The one-second wait lets the particle play while the visual is hidden, before the whole
        // object is destroyed.
        yield return new WaitForSeconds(1f);
        Destroy(gameObject);
    }
}
