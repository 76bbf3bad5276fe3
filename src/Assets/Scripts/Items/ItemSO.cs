/*
 * Data asset for one item: its spawned prefab, display name, and a weapon asset that goes with the
 * isWeapon flag.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "ItemSO", menuName = "Scriptable Objects/ItemSO")]
public class ItemSO : ScriptableObject
{
    public Transform prefab;
    public string itemName;
    public bool isWeapon;
    public WeaponSO weaponSO;
}
