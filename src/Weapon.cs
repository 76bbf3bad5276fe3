/*
 * A holdable gun configured by its weapon data: once the fire-rate timer runs out, attacks start
 * bursts of pellet groups, and player-held copies spend ammo per bullet. Shoot resets the timer
 * and restarts FireBurst, which fires a group and reschedules itself until the burst count is used
 * up. FirePellet spawns each group and FireBullet aims and launches each bullet. Enemy holders
 * never spend ammo.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Weapon : Item
{
    [Header("References")]
    [SerializeField] private GameObject bulletPrefab;

    private float shotTimer;

    private int remainingAmmo;

    public event EventHandler OnOutOfAmmo;

    void Start()
    {
        // The timer starts at the full fire rate, so the first shot waits that long.
        shotTimer = itemSO.weaponSO.fireRate;
        remainingAmmo = itemSO.weaponSO.maxAmmo;
    }

    void Update()
    {
        if (shotTimer >= 0)
        {
            shotTimer -= Time.deltaTime;
        }
    }

    public override void Attack()
    {
        if (itemParent.IsPlayer())
        {
            // At exactly zero, OnOutOfAmmo is raised once and the count drops to -1; any later
            // attack at -1 or below throws the weapon away.
            if (remainingAmmo == 0)
            {
                StopAllCoroutines();
                OnOutOfAmmo?.Invoke(this, EventArgs.Empty);
                remainingAmmo--;
                return;
            }

            if (remainingAmmo <= -1)
            {
                StopAllCoroutines();
                Throw();
                return;
            }
        }

        if (shotTimer <= 0)
            Shoot();
    }

    private void Shoot()
    {
        shotTimer = itemSO.weaponSO.fireRate;
        StopAllCoroutines();
        StartCoroutine(FireBurst(itemSO.weaponSO.burstCount, itemSO.weaponSO.timeBetweenBurstBullets));
    }

    /// <summary>
    /// Each step fires one pellet group, waits, then starts a new coroutine with one fewer; a
    /// burstCount of 3 gives three groups spaced by timeBetweenBurstBullets.
    /// </summary>
    private IEnumerator FireBurst(int remainingBulletCount, float timeBetweenBullets)
    {
        if (remainingBulletCount == 0)
            yield break;
        // Shoot bullet here
        FirePellet();
        remainingBulletCount--;

        yield return new WaitForSeconds(timeBetweenBullets);

        StartCoroutine(FireBurst(remainingBulletCount, timeBetweenBullets));
    }

    private void FirePellet()
    {
        // Shoot bullet here
        List<GameObject> pellet = new List<GameObject>();
        for (int i = 0; i < itemSO.weaponSO.bulletsPerShot; i++)
        {
            pellet.Add(FireBullet());
        }

        foreach (GameObject bullet in pellet)
        {
            // Bullets in one group ignore each other, so they do not collide where they spawn.
            bullet.GetComponent<Bullet>().AddIgnoredCollider(pellet);
        }
    }

    private GameObject FireBullet()
    {
        // Random pitch and yaw offsets within plus or minus spread degrees, added to the item
        // center's rotation below.
        float spread1 = UnityEngine.Random.Range(-itemSO.weaponSO.spread, itemSO.weaponSO.spread);
        float spread2 = UnityEngine.Random.Range(-itemSO.weaponSO.spread, itemSO.weaponSO.spread);
        Vector3 spread = new Vector3(spread1, spread2, 0);

        Transform itemCenter = itemParent.GetItemCenter();

        GameObject bulletGameObject = Instantiate(bulletPrefab, itemCenter.position, itemCenter.rotation);
        Rigidbody bulletRb = bulletGameObject.GetComponent<Rigidbody>();
        bulletGameObject.transform.rotation = Quaternion.Euler(bulletGameObject.transform.rotation.eulerAngles + spread);
        bulletRb.linearVelocity = bulletGameObject.transform.forward * itemSO.weaponSO.bulletSpeed;
        // The holder's own collider is ignored so bullets do not hit the shooter.
        bulletGameObject.GetComponent<Bullet>().AddIgnoredCollider(itemParent.gameObject);
        if (itemParent.IsPlayer())
        {
            remainingAmmo--;
        }

        return bulletGameObject;

    }


    protected override void OnCollisionEnter(Collision collision)
    {
        base.OnCollisionEnter(collision);

        // Runs after the base handling, whether or not the base method returned early.
        if (remainingAmmo <= 0)
        {
            DestroySelf();
        }
    }
}
