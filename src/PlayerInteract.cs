/*
 * Handles the player's hand: while it is empty, a camera raycast selects an unheld item in reach
 * and reports it; attack input uses a held item, picks up the selected one, or punches; interact
 * input throws a held item. Pickup and punch each have a cooldown counted only while the hands are
 * empty, and each action that goes ahead raises OnInteraction. Input subscriptions are added in
 * Awake and removed in OnDestroy, and the ItemHolder on the same object is fetched in Start.
 */
using System;
using System.Linq;
using UnityEngine;

public class PlayerInteract : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private Transform cameraTransform;
    [SerializeField] private LayerMask itemLayer;
    [SerializeField] private LayerMask enemyLayer;

    [Header("Settings")]
    [Range(1f, 5f)][SerializeField] private float interactDistance = 2.5f;
    /// <summary>
    /// Also acts as the pickup cooldown after a throw, because Interact resets this counter.
    /// </summary>
    [SerializeField] private float timeBetweenInteractions = 0.27f;
    [SerializeField] private float timeBetweenPunches = 0.5f;

    private float timeSinceLastInteraction = 0;
    private float timeSinceLastPunch = 0;

    private ItemHolder itemHolder;
    private Item selectedItem;

    public class EventArgsOnItemSelected : EventArgs
    {
        public Item item;
    }

    public event EventHandler OnInteraction;

    public event EventHandler<EventArgsOnItemSelected> OnItemSelected;

    private void Awake()
    {
        InputManager.OnAttackPerformedEvent += Attack;
        InputManager.OnInteractPerformedEvent += Interact;
    }

    private void Start()
    {
        itemHolder = transform.GetComponent<ItemHolder>();
    }

    private void Update()
    {
        // While something is held, selection does not update and neither cooldown advances.
        if (itemHolder.HasItem()) return;

        // Each timer stops once it reaches its threshold, which is all that the checks in Attack
        // require.
        if (timeSinceLastInteraction < timeBetweenInteractions) timeSinceLastInteraction += Time.deltaTime;
        if (timeSinceLastPunch < timeBetweenPunches) timeSinceLastPunch += Time.deltaTime;

        UpdateSelectedItem();
    }

    private void OnDestroy()
    {
        InputManager.OnAttackPerformedEvent -= Attack;
        InputManager.OnInteractPerformedEvent -= Interact;
    }

    private void UpdateSelectedItem()
    {
        // Only the first collider on the ray counts; << binds tighter than &, so this tests that
        // collider's layer bit against the item mask.
        if (Physics.Raycast(cameraTransform.position, cameraTransform.forward, out RaycastHit raycastHit, interactDistance)
            && (1 << raycastHit.transform.gameObject.layer & itemLayer) != 0)
        {
            if (raycastHit.transform.TryGetComponent(out Item item))
            {
                // An item held by someone else leaves the current selection unchanged.
                if (item.HasItemParent()) return;
                selectedItem = item;
                // Raised every frame the item stays targeted, not only when the selection changes.
                OnItemSelected?.Invoke(this, new EventArgsOnItemSelected { item = selectedItem });
            }
        }
        else if (selectedItem != null)
        {
            // Raised once, with a null item, when the ray stops finding items.
            selectedItem = null;
            OnItemSelected?.Invoke(this, new EventArgsOnItemSelected { item = selectedItem });
        }
    }

    private void Attack(object sender, EventArgs args)
    {
        // A held item takes priority, then a selected item, then a bare punch.
        if (itemHolder.HasItem())
        {
            itemHolder.GetItem().Attack();
            OnInteraction?.Invoke(this, EventArgs.Empty);
        }
        else if (selectedItem != null)
        {
            if (timeSinceLastInteraction < timeBetweenInteractions) return;
            PickUp();
            OnInteraction?.Invoke(this, EventArgs.Empty);
        }
        else
        {
            if(timeSinceLastPunch < timeBetweenPunches) return;
            Punch();
            OnInteraction?.Invoke(this, EventArgs.Empty);
        }
            

    }
    
    private void Interact(object sender, EventArgs args)
    {
        if (itemHolder.HasItem())
        {
            timeSinceLastInteraction = 0;
            itemHolder.GetItem().Throw();
            OnInteraction?.Invoke(this, EventArgs.Empty);
        }
    }

    private void PickUp()
    {
        if (selectedItem == null) return;
        selectedItem.SetItemParent(itemHolder);
    }
    
    private void Punch()
    {
        timeSinceLastPunch = 0;
        Debug.Log("Punching!");
        // check raycast hit an enemy
        if (Physics.Raycast(cameraTransform.position, cameraTransform.forward, out RaycastHit raycastHit, interactDistance))
        {
            // A collider on another layer in front of an enemy blocks the punch.
            if ((1 << raycastHit.transform.gameObject.layer & enemyLayer) == 0) return;

            if (raycastHit.transform.TryGetComponent(out Enemy enemy))
            {
                Debug.Log("Enemy hit!");
                enemy.Stun();
            }
        }
    }

    private void OnDrawGizmos()
    {
        // Editor view: the sphere is red when any enemy collider is within reach, green when only
        // items are, and blue otherwise, with a magenta line along the interact ray.
        var colliders = Physics.OverlapSphere(cameraTransform.position, interactDistance);

        var enemyHits = colliders.Where(collider => (1 << collider.gameObject.layer & enemyLayer) != 0).ToArray();
        var itemHits = colliders.Where(collider => (1 << collider.gameObject.layer & itemLayer) != 0).ToArray();

        if (enemyHits.Length > 0)
        {
            Gizmos.color = Color.red;
        }
        else if (itemHits.Length > 0)
        {
            Gizmos.color = Color.green;
        }
        else
        {
            Gizmos.color = Color.blue;
        }

        Gizmos.DrawWireSphere(cameraTransform.position, interactDistance);

        // Draw a ray to visualize the raycast

        Gizmos.color = Color.magenta;
        Gizmos.DrawRay(cameraTransform.position, cameraTransform.forward * interactDistance);
    }


}
