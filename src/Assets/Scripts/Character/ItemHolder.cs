/*
 * Holds the one Item a character carries and raises OnItemChanged with the new value on every
 * SetItem, including null from ClearItem. It also exposes the container and centre transforms for
 * placing the item, and records in Start whether its object is the player's.
 */
using System;
using UnityEngine;

public class ItemHolder : MonoBehaviour
{
    public event EventHandler<OnItemChangedEventArgs> OnItemChanged;
    public class OnItemChangedEventArgs : EventArgs
    {
        public Item item;
    }

    [Header("Settings")]
    [SerializeField] private Transform itemContainer;
    [SerializeField] private Transform itemCenter;

    private bool isPlayer;
    private Item item;

    private void Start()
    {
        // Player.Instance must exist by Start; before Start runs, IsPlayer returns false.
        isPlayer = gameObject == Player.Instance.gameObject;
    }

    public Transform GetItemContainer()
    {
        return itemContainer;
    }

    public Transform GetItemCenter()
    {
        return itemCenter;
    }

    public Item GetItem()
    {
        return item;
    }

    public void SetItem(Item item)
    {
        this.item = item;
        OnItemChanged?.Invoke(this, new OnItemChangedEventArgs { item = item });
    }

    public void ClearItem()
    {
        SetItem(null);
    }

    public bool HasItem()
    {
        return item != null;
    }

    public bool IsPlayer()
    {
        return isPlayer;
    }
}
