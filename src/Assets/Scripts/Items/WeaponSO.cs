/*
 * Data asset of tunable firing values for a weapon, reachable from an item asset's weaponSO field.
 * Each default below applies to a newly created asset until it is edited in the Inspector.
 */
using UnityEngine;

[CreateAssetMenuAttribute(fileName = "WeaponSO", menuName = "Scriptable Objects/WeaponSO")]
public class WeaponSO : ScriptableObject
{
    public float bulletSpeed = 30f;
    public float fireRate = 0.5f;
    public int maxAmmo = 5;
    public int bulletsPerShot = 1;
    public int burstCount = 1;
    public float timeBetweenBurstBullets = 0.1f;

    public float spread = 0f;
    public float horizontalSpin = 0.07f;
    public float verticalSpin = 0.02f;
}
