/*
 * Runs an enemy as a state machine driven by a NavMeshAgent. Each frame, CheckForStateTransition
 * picks the next state from whether the enemy holds an item, whether a free weapon is nearby, the
 * stun timer and a raycast toward the player. The matching per-state method then runs. ChangeState
 * stops every running coroutine and sets the agent destination for the new state. In Attacking, an
 * armed enemy stands still and a looping Attack coroutine uses its item, while an unarmed one
 * chases the player and switches to a looping punch within punchDistance. Static enemies never
 * leave Static and move only through CameraController.OnEnemyMoveEvent.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using TMPro;

public class Enemy : MonoBehaviour
{
    private enum State
    {
        Static,
        Idle,
        Searching,
        Attacking,
        Stunned,
        GettingWeapon
    }

    [Header("Settings")]
    [SerializeField] private bool isStatic = false;
    [SerializeField] private bool showStateText = false;

    [Range(5f, 20f)]
    [SerializeField] private float weaponDetectionRadius = 10f;
    [Range(1f, 5f)]
    [SerializeField] private float pickUpDistance = 2.5f;
    [Range(1f, 5f)]
    [SerializeField] private float punchDistance = 2.5f;
    [Header("References")]
    [SerializeField] private Transform stateTextContainer;
    [SerializeField] private TextMeshProUGUI stateText;
    [SerializeField] private ItemSO itemSO;
    [SerializeField] private LayerMask itemLayer;
    [SerializeField] private LayerMask playerLayer;


    /// <summary>
    /// Starts as Idle; Start switches it to Static when isStatic is set, and that switch works only
    /// because the guard in ChangeState checks the old state.
    /// </summary>
    private State state = State.Idle;
    private ItemHolder itemHolder;
    private NavMeshAgent agent;
    /// <summary>
    /// Reset to MAX_STUN_TIME on every entry to Stunned and counted down by StunnedState; at zero
    /// or below the enemy goes to Searching.
    /// </summary>
    private float stunTimer = MAX_STUN_TIME;
    private Transform player;
    private Killable killable;
    /// <summary>
    /// Records whether the unarmed punch loop is running, so AttackingState starts or stops
    /// coroutines only when the player crosses punchDistance. Every ChangeState resets it.
    /// </summary>
    private bool isInPunchingRange = false;

    private const float MAX_STUN_TIME = 2f;

    /// <summary>
    /// Target chosen by TryFindItem. It is kept only while in GettingWeapon; ChangeState clears it
    /// for any other state, and a pickup clears it.
    /// </summary>
    private Weapon closestWeapon;

    private void Awake()
    {
        // The event is static, so the matching unsubscribe in OnDestroy keeps destroyed enemies
        // from being called.
        CameraController.OnEnemyMoveEvent += MoveTo;
    }

    private void Start()
    {
        agent = GetComponent<NavMeshAgent>();
        itemHolder = GetComponent<ItemHolder>();
        killable = GetComponent<Killable>();

        if (itemSO != null)
        {
            itemHolder.SetItem(Item.SpawnItem(itemSO, itemHolder));
        }

        player = Player.Instance;

        // This runs while state is still Idle, so the Static guard passes; after it, every
        // ChangeState returns early and the enemy stays Static.
        if (isStatic)
        {
            ChangeState(State.Static);
        }

        stateTextContainer.gameObject.SetActive(showStateText);
        stateText.text = state.ToString();
    }

    private void Update()
    {
        // Transitions run before the state behaviour, so a state entered this frame also acts this
        // frame.
        CheckForStateTransition();
        switch (state)
        {
            case State.Static:
                StaticState();
                break;
            case State.Idle:
                IdleState();
                break;
            case State.Searching:
                SearchingState();
                break;
            case State.Attacking:
                AttackingState();
                break;
            case State.Stunned:
                StunnedState();
                break;
            case State.GettingWeapon:
                GettingWeaponState();
                break;
        }

        if (showStateText)
        {
            // Turns the label so its forward axis points along the camera-to-label direction,
            // which keeps the text facing the viewer from any camera angle.
            var lookForward = stateTextContainer.position - Camera.main.transform.position;
            stateTextContainer.LookAt(stateTextContainer.position + lookForward);
        }
    }

    private void OnDestroy()
    {
        CameraController.OnEnemyMoveEvent -= MoveTo;
    }

    private void ChangeState(State newState)
    {
        // Static is final: no change leaves it, including Stun.
        if (state == State.Static) return;

        // Re-entering Stunned is expected so that a repeated Stun restarts the timer. Any other
        // same-state change logs an error but still goes through.
        if (state == newState && newState != State.Stunned)
        {
            Debug.LogError("Trying to change to the same state");
        }

        // Attack and FindPath restart themselves forever, so this is what ends them when the state
        // changes.
        StopAllCoroutines();

        // The GettingWeapon branch below reads closestWeapon, which TryFindItem sets just before
        // the call, so it must survive this step.
        if (newState != State.GettingWeapon)
        {

            closestWeapon = null;
        }

        isInPunchingRange = false;

        switch (newState)
        {
            case State.Idle:
                // Sending the agent to its own position stops it where it stands.
                agent.SetDestination(transform.position);
                break;
            case State.Attacking:
                if (itemHolder.HasItem())
                {
                    agent.SetDestination(transform.position);
                    StartCoroutine(Attack());
                }
                else
                {
                    StartCoroutine(FindPath());
                }
                break;
            case State.Stunned:
                agent.SetDestination(transform.position);
                stunTimer = MAX_STUN_TIME;
                break;
            case State.Searching:
                agent.SetDestination(player.transform.position);
                break;
            case State.GettingWeapon:
                agent.SetDestination(closestWeapon.transform.position);
                break;
        }

        state = newState;
        stateText.text = state.ToString();
    }

    private void CheckForStateTransition()
    {
        if (state == State.Static) return;

        // A free weapon found here wins over every other transition this frame. It is only looked
        // for while unarmed and not Stunned or already fetching one.
        if (state != State.Stunned && state != State.GettingWeapon && !itemHolder.HasItem())
        {
            if (TryFindItem())
            {
                ChangeState(State.GettingWeapon);
                return;
            }
        }

        if (state == State.Stunned)
        {
            if (stunTimer <= 0)
            {
                ChangeState(State.Searching);
                return;
            }
        }
        else
        {
            // Casts from 1.5 units above the feet, in the direction from the feet to the player,
            // up to 100 units. The player counts as seen only if the first hit is on playerLayer;
            // if nothing is hit, no transition happens.
            if (Physics.Raycast(transform.position + new Vector3(0, 1.5f, 0), player.position - transform.position, out RaycastHit playerRaycastHit, 100f))
            {
                // The shift binds tighter than the &, so this tests the hit object's layer bit
                // against the mask. For example, layer 6 gives 64, which is nonzero if playerLayer
                // includes layer 6.
                if ((1 << playerRaycastHit.transform.gameObject.layer & playerLayer) != 0)
                {
                    if (state == State.Idle || state == State.Searching)
                    {
                        ChangeState(State.Attacking);
                        return;
                    }
                }
                else
                {
                    // Losing sight while attacking sends the agent to the player's position at
                    // this moment, as a last-seen point.
                    if (state == State.Attacking)
                    {
                        ChangeState(State.Searching);
                        return;
                    }
                    else if (state == State.Searching)
                    {
                        // pathPending is checked first because remainingDistance is not yet valid
                        // while a path is being computed. Within 0.5 units of the last-seen point,
                        // the search ends in Idle.
                        if (!agent.pathPending && agent.remainingDistance <= 0.5f)
                        {
                            ChangeState(State.Idle);
                            return;
                        }
                    }
                }
            }
        }
    }

    private void StaticState()
    {
        transform.LookAt(player.position);
    }

    private void IdleState()
    {
        transform.LookAt(player.position);
    }

    private void SearchingState()
    {
        FollowPath();
    }

    private void AttackingState()
    {
        // An armed enemy only turns toward the player; the Attack loop started in ChangeState does
        // the firing.
        if (itemHolder.HasItem())
        {
            transform.LookAt(player.position);
        }
        else
        {
            if (Physics.Raycast(transform.position + new Vector3(0, 1.5f, 0), player.position - transform.position, out RaycastHit playerRaycastHit, punchDistance))
            {
                // If something other than the player is first within punchDistance, nothing
                // changes this frame, neither chasing nor punching.
                if ((1 << playerRaycastHit.transform.gameObject.layer & playerLayer) == 0) return;
                // On entering range: stop the FindPath loop, halt the agent and start the punch
                // loop.
                if (!isInPunchingRange)
                {
                    isInPunchingRange = true;
                    StopAllCoroutines();
                    agent.SetDestination(transform.position);
                    StartCoroutine(Attack());
                }
            }
            else
            {
                // On leaving range: stop the punch loop and resume refreshing the chase path.
                if (isInPunchingRange)
                {
                    isInPunchingRange = false;
                    StopAllCoroutines();
                    StartCoroutine(FindPath());
                }
                FollowPath();
            }
        }
    }

    private void StunnedState()
    {
        stunTimer -= Time.deltaTime;
    }

    private void GettingWeaponState()
    {
        // TryPickUpItem can itself switch to Searching when another holder has taken the weapon,
        // and it returns false in that case.
        if (TryPickUpItem())
        {
            ChangeState(State.Searching);
        }
        FollowPath();
    }

    private void FollowPath()
    {
        // A zero velocity would give LookRotation a zero vector, so a stopped agent keeps its
        // current facing.
        if (agent.velocity.normalized == Vector3.zero) return;
        transform.rotation = Quaternion.LookRotation(agent.velocity.normalized, Vector3.up);
    }

    /// <summary>
    /// Every second, points the agent at the player's current position. The nested yield repeats
    /// this with no end, so only StopAllCoroutines ends it, and the first refresh comes a second
    /// after start.
    /// </summary>
    private IEnumerator FindPath()
    {
        yield return new WaitForSeconds(1f);

        agent.SetDestination(player.position);
        yield return FindPath();
    }

    private bool TryPickUpItem()
    {
        if (closestWeapon == null) return false;
        else if (closestWeapon.HasItemParent())
        {
            ChangeState(State.Searching);
            return false;
        }
        else
        {
            // Casts from the raised origin straight at the weapon, no farther than pickUpDistance.
            // The pickup happens only when the first thing hit is the weapon's own object, so
            // anything in between blocks it.
            if (Physics.Raycast(transform.position + new Vector3(0, 1.5f, 0), closestWeapon.transform.position - (transform.position + new Vector3(0, 1.5f, 0)), out RaycastHit weaponRaycastHit, pickUpDistance))
            {
                if (weaponRaycastHit.transform.gameObject == closestWeapon.gameObject)
                {
                    closestWeapon.SetItemParent(itemHolder);
                    closestWeapon = null;
                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// Acts once a second, with the first action one second after start. It checks for an item on
    /// each pass, so an enemy that loses its item switches to punching without restarting the loop.
    /// </summary>
    private IEnumerator Attack()
    {
        yield return new WaitForSeconds(1f);
        if (itemHolder.HasItem())
        {
            itemHolder.GetItem().Attack();
        }
        else
        {
            Punch();
        }
        yield return StartCoroutine(Attack());
    }

    private void Punch()
    {
        Debug.Log("Punching!");
        // Range and line of sight are checked again at the moment of the swing, so a player who
        // moved away or behind cover is not hit.
        if (Physics.Raycast(transform.position + new Vector3(0, 1.5f, 0), player.position - transform.position, out RaycastHit playerRaycastHit, punchDistance))
        {
            if ((1 << playerRaycastHit.transform.gameObject.layer & playerLayer) == 0) return;

            if (playerRaycastHit.transform.TryGetComponent(out Killable killable))
            {
                killable.Kill();
            }
        }
    }

    /// <summary>
    /// Picks the nearest free weapon within weaponDetectionRadius. Colliders are resolved through
    /// their attached Rigidbody, and checkedWeapons counts a weapon with several colliders once.
    /// Colliders without a Rigidbody, held weapons and the current target are skipped. For example,
    /// free weapons 3 and 7 units away select the one at 3.
    /// </summary>
    private bool TryFindItem()
    {
        if (itemHolder.HasItem()) return false;

        Weapon closestItem = null;

        var closestItemDistance = Mathf.Infinity;

        var itemColliders = Physics.OverlapSphere(transform.position, weaponDetectionRadius, itemLayer);

        var checkedWeapons = new List<Weapon>();

        foreach (var itemCollider in itemColliders)
        {

            if (itemCollider.attachedRigidbody == null)
            {
                continue;
            }

            if (itemCollider.attachedRigidbody.TryGetComponent(out Weapon weapon))
            {
                if (checkedWeapons.Contains(weapon))
                {
                    continue;
                }

                if (weapon.HasItemParent())
                {
                    continue;
                }

                if (weapon == closestWeapon)
                {
                    continue;
                }

                checkedWeapons.Add(weapon);

                var distance = Vector3.Distance(transform.position, weapon.transform.position);

                if (distance < closestItemDistance)
                {
                    closestItemDistance = distance;
                    closestItem = weapon;
                }
            }
        }

        if (closestItem == null) return false;

        closestWeapon = closestItem;

        return true;
    }

    public void Stun()
    {
        // An armed enemy drops its item by throwing it; an unarmed one takes a hit through
        // Killable. A Static enemy still throws or takes the hit, but its state does not change.
        if (itemHolder.HasItem())
        {
            itemHolder.GetItem().Throw();
        }
        else
        {
            killable.Hit();
        }

        ChangeState(State.Stunned);
    }

    private void MoveTo(object sender, CameraController.EnemyMoveEventArgs e)
    {
        // Only Static enemies follow this event; all the others are steered by their own states.
        if (state != State.Static) return;
        agent.SetDestination(e.position);
    }

    /// <summary>
    /// Editor view: the detection sphere turns green when any item is inside it. The raised pick-up
    /// sphere is green for an item, red for the player and blue otherwise. The ray to the player
    /// turns red from yellow when its first hit, at any distance, is the player. A cyan mark shows
    /// the agent destination.
    /// </summary>
    private void OnDrawGizmos()
    {
        if (Physics.OverlapSphere(transform.position, weaponDetectionRadius, itemLayer).Length != 0)
        {
            Gizmos.color = Color.green;
        }
        else
        {
            Gizmos.color = Color.blue;
        }
        Gizmos.DrawWireSphere(transform.position, weaponDetectionRadius);

        var item = Physics.OverlapSphere(transform.position + new Vector3(0, 1.5f, 0), pickUpDistance, itemLayer);
        var player = Physics.OverlapSphere(transform.position + new Vector3(0, 1.5f, 0), pickUpDistance, playerLayer);

        if (item.Length != 0)
        {
            Gizmos.color = Color.green;
        }
        else if (player.Length != 0)
        {
            Gizmos.color = Color.red;
        }
        else
        {
            Gizmos.color = Color.blue;
        }
        Gizmos.DrawWireSphere(transform.position + new Vector3(0, 1.5f, 0), pickUpDistance);

        Gizmos.color = Color.yellow;

        if (this.player != null)
        {
            if (Physics.Raycast(transform.position + new Vector3(0, 1.5f, 0), this.player.position - transform.position, out RaycastHit hit))
            {
                if ((1 << hit.transform.gameObject.layer & playerLayer) != 0)
                {
                    Gizmos.color = Color.red;
                }
            }
            Gizmos.DrawRay(transform.position + new Vector3(0, 1.5f, 0), this.player.position - transform.position);
        }

        if (agent != null)
        {
            Gizmos.color = Color.cyan;
            Gizmos.DrawRay(agent.destination, Vector3.up * 2);
        }
    }

}
