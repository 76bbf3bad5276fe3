/*
 * Keeps the player's HUD in step with the held item and the targeted item: the crosshair swaps
 * between hand and item, the pickup prompt follows the selection, and a weapon running dry shows
 * an out-of-ammo flash and a throw hint. It listens to the player's ItemHolder and PlayerInteract
 * events, subscribed in Start once Player.Instance is set. After the hands empty, the pickup
 * prompt is held back for 0.1 seconds, and canShowPickup with waitingForPickup records any
 * selection that arrives during that window.
 */
using System;
using UnityEngine;

public class PlayerHUDManager : MonoBehaviour
{

    [Header("Crosshair")]
    [SerializeField] private Transform CrosshaitItem;
    [SerializeField] private Transform CrosshairHand;

    [Header("Pickup")]
    [SerializeField] private Transform pickupIcon;
    [SerializeField] private Transform pickupText;

    [Header("Throw")]
    [SerializeField] private Transform throwText;

    [Header("Out of Ammo")]
    [SerializeField] private Transform outOfAmmoText;

    /// <summary>
    /// Last weapon subscribed to, kept so its out-of-ammo handler can be removed once the hands
    /// empty.
    /// </summary>
    private Weapon weapon;

    void Awake()
    {
        CrosshairHand.gameObject.SetActive(true);
        CrosshaitItem.gameObject.SetActive(false);

        pickupIcon.gameObject.SetActive(false);
        pickupText.gameObject.SetActive(false);
        throwText.gameObject.SetActive(false);
        outOfAmmoText.gameObject.SetActive(false);
    }

    void Start()
    {
        Transform player = Player.Instance;

        player.GetComponent<ItemHolder>().OnItemChanged += ItemHolder_OnItemChanged;
        player.GetComponent<PlayerInteract>().OnItemSelected += PlayerInteract_OnItemSelected;
    }

    private bool canShowPickup = true;
    private bool waitingForPickup = false;
    private void ItemHolder_OnItemChanged(object sender, ItemHolder.OnItemChangedEventArgs args)
    {
        if (args.item == null)
        {
            CrosshairHand.gameObject.SetActive(true);
            CrosshaitItem.gameObject.SetActive(false);
            outOfAmmoText.gameObject.SetActive(false);
            throwText.gameObject.SetActive(false);

            if (weapon != null)
            {
                weapon.OnOutOfAmmo -= Item_OnOutOfAmmo;
            }

            // Briefly blocks the pickup prompt so it does not appear the instant an item leaves
            // the hand.
            canShowPickup = false;
            StartCoroutine(waitForPickup());
        }
        else
        {
            CrosshairHand.gameObject.SetActive(false);
            CrosshaitItem.gameObject.SetActive(true);

            pickupIcon.gameObject.SetActive(false);
            pickupText.gameObject.SetActive(false);

            if (args.item is Weapon wep)
            {
                weapon = wep;
                wep.OnOutOfAmmo += Item_OnOutOfAmmo;
            }
        }
    }

    private void PlayerInteract_OnItemSelected(object sender, PlayerInteract.EventArgsOnItemSelected args)
    {
        if (args.item != null)
        {
            // A selection made during the block is remembered and shown when waitForPickup
            // finishes.
            if (!canShowPickup)
            {
                waitingForPickup = true;
                return;
            }
            pickupIcon.gameObject.SetActive(true);
            pickupText.gameObject.SetActive(true);
        }
        else
        {
            pickupIcon.gameObject.SetActive(false);
            pickupText.gameObject.SetActive(false);
            // Clearing the flag stops a delayed prompt from appearing after the item is no longer
            // targeted.
            waitingForPickup = false;
        }
    }

    private void Item_OnOutOfAmmo(object sender, EventArgs e)
    {
        StartCoroutine(showOutOfAmmo());
        // The throw hint stays until the hands empty, unlike the out-of-ammo text, which hides
        // after one second.
        throwText.gameObject.SetActive(true);
    }

    private System.Collections.IEnumerator showOutOfAmmo(){
        outOfAmmoText.gameObject.SetActive(true);
        yield return new WaitForSeconds(1f);
        outOfAmmoText.gameObject.SetActive(false);
    }

    private System.Collections.IEnumerator waitForPickup()
    {
        yield return new WaitForSeconds(0.1f);
        canShowPickup = true;

        if (waitingForPickup)
        {
            pickupIcon.gameObject.SetActive(true);
            pickupText.gameObject.SetActive(true);
        }
    }

}
