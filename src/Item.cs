/*
 * Base for holdable items: it moves an item between a holder and the world, keeps its rigidbody
 * kinematic while held and dynamic with continuous collision when free, throws it on release, and
 * destroys it with a particle effect. SetItemParent is the single entry point for both directions
 * and routes to PickUp or Drop, which keep itemParent and the holder's item slot in step.
 * Subclasses supply Attack, and a free item that strikes an enemy stuns it and destroys itself.
 */
using UnityEngine;

public abstract class Item : MonoBehaviour
{
    [Header("Base References")]
    [SerializeField] protected ItemSO itemSO;
    [SerializeField] protected Transform[] itemVisuals;
    [SerializeField] protected ParticleSystem destructionParticles;

    [Header("Base Item Settings")]
    [SerializeField] protected float horizontalThrowStrength = 10f;
    [SerializeField] protected float verticalThrowStrength = 5f;

    protected ItemHolder itemParent;
    protected Rigidbody rb;

    /// <summary>
    /// Holder transform recorded by Throw, so the thrown item does not react when it touches
    /// whoever threw it.
    /// </summary>
    protected Transform ignoreCollision;

    public abstract void Attack();
    
    private void Awake()
    {
        rb = GetComponent<Rigidbody>();
        rb.isKinematic = false;
        rb.interpolation = RigidbodyInterpolation.Interpolate;
        rb.collisionDetectionMode = CollisionDetectionMode.Continuous;
    }

    public ItemHolder GetItemParent()
    {
        return itemParent;
    }

    public void SetItemParent(ItemHolder itemHolder)
    {
        // A null holder means drop and a holder with a container means pick up; the checks below
        // reject dropping an unheld item and picking up one already held.
        Transform itemContainer = itemHolder != null ? itemHolder.GetItemContainer() : null;

        if (itemParent == null && itemHolder == null)
        {
            Debug.LogError("Item parent and item holder are both null");
            return;
        }

        if (itemParent != null && itemHolder != null)
        {
            Debug.LogError("Item is already being held");
            return;
        }

        if (itemContainer == null)
            Drop(itemHolder);
        else
            PickUp(itemHolder);
    }

    private void Drop(ItemHolder itemHolder)
    {
        // Stops coroutines on this item, such as a weapon's burst, before it leaves the hand.
        StopAllCoroutines();
        itemParent.ClearItem();
        // Parenting to the holder's center and zeroing the local pose places the item at that
        // point, facing its forward, before it is unparented, so the throw starts from there.
        transform.SetParent(itemParent.GetItemCenter());
        itemParent = null;
        SetItemLayer("Item");
        SetItemShadows(true);
        ToggleItemRigidbody(false);
        transform.localRotation = Quaternion.Euler(Vector3.zero);
        transform.localPosition = Vector3.zero;
        transform.SetParent(null);

        AddThrowForceToItem();

    }

    private void PickUp(ItemHolder itemHolder)
    {
        itemHolder.SetItem(this);
        transform.SetParent(itemHolder.GetItemContainer());
        itemParent = itemHolder;
        // Only a player's held item moves to the Hand layer with shadows off; other holders leave
        // layer and shadows unchanged.
        if (itemHolder.IsPlayer())
        {
            SetItemLayer("Hand");
            SetItemShadows(false);
        }
        ToggleItemRigidbody(true);
        transform.localRotation = Quaternion.Euler(Vector3.zero);
        transform.localPosition = Vector3.zero;
    }

    public bool HasItemParent()
    {
        return itemParent != null;
    }

    private void SetItemLayer(string layer)
    {
        foreach (Transform visual in itemVisuals)
        {
            visual.gameObject.layer = LayerMask.NameToLayer(layer);
        }
    }

    private void SetItemShadows(bool enableShadows)
    {
        foreach (Transform visual in itemVisuals)
        {
            visual.gameObject.GetComponent<MeshRenderer>().shadowCastingMode = enableShadows ? UnityEngine.Rendering.ShadowCastingMode.On : UnityEngine.Rendering.ShadowCastingMode.Off;
        }
    }

    private void ToggleItemRigidbody(bool toggleOn)
    {
        rb.isKinematic = toggleOn;
        // True makes the body kinematic with no interpolation and discrete collision for holding;
        // false restores physics with interpolation and continuous collision for flight.
        rb.interpolation = toggleOn ? RigidbodyInterpolation.None : RigidbodyInterpolation.Interpolate;
        rb.collisionDetectionMode = toggleOn ? CollisionDetectionMode.Discrete : CollisionDetectionMode.Continuous;
    }



    private void AddThrowForceToItem()
    {
        rb.AddForce(transform.forward * horizontalThrowStrength, ForceMode.Impulse);
        rb.AddForce(Vector3.up * verticalThrowStrength, ForceMode.Impulse);

        // Default torque for items that are not weapons; weapons take their spin from their weapon
        // data.
        float spin1 = 0.02f;
        float spin2 = 0.07f;

        if (itemSO.isWeapon)
        {
            spin1 = itemSO.weaponSO.verticalSpin;
            spin2 = itemSO.weaponSO.horizontalSpin;
        }


        // Integer Random.Range excludes its maximum, so this yields -1 or 0 and flips the
        // horizontal spin on 0, about half of all throws.
        if (Random.Range(-1, 1) >= 0)
            spin2 *= -1;

        rb.AddTorque(new Vector3(spin1, spin2, 0), ForceMode.Impulse);
    }

    protected void DestroySelf()
    {
        if (itemParent != null)
            itemParent.ClearItem();

        // Visuals hide at once and the object is destroyed after one scaled second, giving the
        // destruction particles time to play.
        StartCoroutine(DestroySelfCR());
    }

    private System.Collections.IEnumerator DestroySelfCR()
    {
        foreach (Transform itemVisual in itemVisuals)
        {
            itemVisual.gameObject.SetActive(false);
        }
        
        destructionParticles.Play();
        
        yield return new WaitForSeconds(1f);
        Destroy(gameObject);
    }

    public static Item SpawnItem(ItemSO itemSO, ItemHolder itemHolder)
    {
        Transform itemTransform = Instantiate(itemSO.prefab);   

        Item item = itemTransform.GetComponent<Item>();
        // With a null holder, SetItemParent logs an error and the spawned item stays free in the
        // world.
        item.SetItemParent(itemHolder);

        return item;
    }
    
    public ItemSO GetItemSO()
    {
        return itemSO;
    }

    public Transform[] GetItemVisuals()
    {
        return itemVisuals;
    }

    public void Throw()
    {
        // Must be read before SetItemParent(null) clears itemParent.
        ignoreCollision = itemParent.gameObject.transform;
        SetItemParent(null);
    }

    protected virtual void OnCollisionEnter(Collision collision)
    {
        // Held items ignore collisions; only free items stun enemies.
        if (HasItemParent()) return;
        if (ignoreCollision == collision.gameObject.transform) return;

        if (collision.gameObject.TryGetComponent(out Enemy enemy))
        {
            enemy.Stun();
            DestroySelf();
        }
    }
}
