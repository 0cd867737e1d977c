/*
 * Drives a customer's body and head animation from its state. The server feeds locomotion speed
 * and the RestingAnimation and MoveState integers to the Animator, while a networked dish id and
 * client RPCs keep hand props and the head-look rig in step on every peer. The active skin is
 * chosen by the customer's human type and supplies the Animator, rig, look target and hand props,
 * so OnHumanTypeChanged must run before any animation or look call. Eating runs from
 * PlayTakeAnimation, which copies the dish id after a second, through PlayRestAnimation, to
 * PutDishDown, which spawns dirty tableware and clears the id.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Animations.Rigging;
using UnityEngine.AI;
using Unity.Netcode;
using Unity.Netcode.Components;
using UnityEngine;

public class CustomerAnimations : NetworkBehaviour
{
    /// <summary>
    /// Widest angle, in degrees, between the customer's forward and the player at which
    /// LookAtPlayer still turns the head.
    /// </summary>
    [SerializeField] private float maxHeadRotationAngle = 85f;
    [SerializeField] private NavMeshAgent navMeshAgent;
    [SerializeField] private Transform drunkLookPosition;

    private Customer customer;
    private CustomerSkins customerSkins;

    /// <summary>
    /// Children of the skin's in-hand container: index 0 is the parent for an instantiated drink, 1
    /// the fork prop and 2 the spoon prop.
    /// </summary>
    private List<GameObject> inHandItems = new List<GameObject>();

    private Animator customerAnimator;
    private NetworkAnimator networkAnimator;

    /// <summary>
    /// Dish shown in hand, with 0 meaning empty. Only the server writes it, one second after the
    /// customer's own dish id changes.
    /// </summary>
    private NetworkVariable<uint> currentDishId = new NetworkVariable<uint>(
        writePerm: NetworkVariableWritePermission.Server);

    /// <summary>
    /// 0 means no resting animation is playing. 1 is the take or put-down motion and 2 to 7 are the
    /// random rests, all sent to the Animator's RestingAnimation integer.
    /// </summary>
    private int restAnimationIndex = 0;
    /// <summary>
    /// Position before CorrectSittingPose slid the customer onto the seat; getting up tweens back
    /// to it.
    /// </summary>
    private Vector3 lastStandPosition;

    private Rig headRig;
    private bool isLookAtPlayer = false;

    private Tween lookOutPlayerTween;
    private Tween lookAtPlayerTween;
    private Transform lookAtTarget;
    private Vector3 defaultLookAtPosition;

    /// <summary>
    /// Drink instance parented under hand holder 0, destroyed by DisableAllInHandItems.
    /// </summary>
    private GameObject lastInHandMug;

    private void Awake()
    {
        customer = GetComponent<Customer>();
        customerSkins = GetComponent<CustomerSkins>();
        // Subscribed in Awake so that changes arriving during spawn are caught; OnNetworkDespawn
        // removes both handlers.
        customer.humanTypeIndex.OnValueChanged += OnHumanTypeChanged;
        currentDishId.OnValueChanged += OnCurrentDishIdChanged;
    }

    public override void OnNetworkSpawn()
    {
        // A client receives an already-set human type with the spawn and gets no change event for
        // it, so the handler is called by hand; -1 means no type has been chosen yet.
        if (!IsServer && customer.humanTypeIndex.Value != -1)
        {
			OnHumanTypeChanged(customer.humanTypeIndex.Value,
							   customer.humanTypeIndex.Value);
        }
    }

	public override void OnNetworkDespawn()
    {
		base.OnNetworkDespawn();
		customer.humanTypeIndex.OnValueChanged -= OnHumanTypeChanged;
		currentDishId.OnValueChanged -= OnCurrentDishIdChanged;
	}

    private void FixedUpdate()
    {
        if (IsServer)
        {
            // Agent velocity as a fraction of its set speed. For example, 1.55 at speed 3.1 gives
            // 0.5, so the blend reads the same at default, run and drunk speeds.
            var moveSpeed = navMeshAgent.velocity.magnitude / navMeshAgent.speed;
            customerAnimator.SetFloat("Move Speed", moveSpeed);
        }
    }

	private void Update()
	{
		CheckOnCompleteAnimation();
	}

	private void OnHumanTypeChanged(int prevValue, int newValue)
    {
        // Caches the chosen skin's parts. All later animation and look calls use these fields.
        CustomerSkinContainer skin = customerSkins.humanTypes[newValue];
        headRig = skin.headRig;
        lookAtTarget = skin.lookAtTarget;
        customerAnimator = skin.customerAnimator;
        networkAnimator = skin.networkAnimator;

        // Local start position of the look target, which LookForward restores.
        defaultLookAtPosition = lookAtTarget.transform.localPosition;
        for (int i = 0; i < skin.inHandItemsContainer.childCount; i++)
        {
            inHandItems.Add(skin.inHandItemsContainer.GetChild(i).gameObject);
        }
    }

    public void OnCurrentDishIdChanged(uint prevId, uint newId)
    {
        // Zero clears the hands; any other id shows the matching prop.
        if (newId == 0)
        {
            DisableAllInHandItems();
        }
        else
        {
            EnableInHandItem(newId);
        }
    }

    public void LookAtPlayer()
    {
        isLookAtPlayer = true;
        if (
            !isLookAtPlayer ||
            lookAtPlayerTween.IsActive() || 
            customer.CurrentState.Value == CustomerState.DrunkSitting)
        { 
            return; 
        }

        SetHeadRigWeight(0.9f, 0.6f);

        lookOutPlayerTween.Kill();
        // Signed angle around the up axis between forward and the direction to the player; scaling
        // forward by 2 doesn't change it. The head only follows a player within
        // maxHeadRotationAngle on either side, but rig weight is raised and any look-away tween is
        // killed either way.
        if (Mathf.Abs(Vector3.SignedAngle(transform.position + transform.transform.forward * 2 - transform.position,
                   PlayerMovement.Instance.transform.position - transform.position, Vector3.up)) <= maxHeadRotationAngle)
        {
            // Aims 1.5 units above the player's pivot.
            Vector3 newTarget = PlayerMovement.Instance.transform.position + new Vector3(0, 1.5f, 0);
            lookAtPlayerTween = lookAtTarget.DOMove(newTarget, 1f);
        }
    }

    public void LookOutPlayer()
    {
        isLookAtPlayer = false;
        // A walking customer keeps its current look target instead of returning to the default.
        if (isLookAtPlayer || lookOutPlayerTween.IsActive() || IsWalking()){return;}

        lookAtPlayerTween.Kill();
        LookForward();
    }

    public void LookForward()
    {
        lookAtTarget.DOLocalMove(defaultLookAtPosition, 0.6f);
        SetHeadRigWeight(0.9f, 0.6f);
    }

    private bool IsWalking()
    {
        return customer.CurrentState.Value == CustomerState.WalkingToFeedPlace ||
               customer.CurrentState.Value == CustomerState.WalkingToExit;
    }

    public void LookAtOtherCustomer(int newSpeakerFeedPlaceId)
    {
        // Another speaker is ignored while the customer looks at the player, sits drunk, walks to
        // its seat, or is eating with no dish.
        if (isLookAtPlayer
            || customer.CurrentState.Value == CustomerState.DrunkSitting
            || customer.CurrentState.Value == CustomerState.WalkingToFeedPlace
            || (customer.CurrentDishId.Value == 0 && customer.CurrentState.Value == CustomerState.Eating))
          {
            return;
          }
        // Resolves the speaker's seat on the same table and broadcasts its look point, so every
        // client moves the look target.
        Vector3 targetPosition =
            customer.CurrentFeedPlace.Table.GetFeedPlaceById(newSpeakerFeedPlaceId).LookAtTarget.position;
        LookAtPositionClientRpc(targetPosition);
    }

    [ClientRpc]
    public void LookAtPositionClientRpc(Vector3 newLookPosition)
    {
        lookAtTarget.DOMove(newLookPosition, 0.6f);
        SetHeadRigWeight(0.9f, 0.6f);
    }

    [ClientRpc]
    public void DisableHeadRigClientRpc()
    {
        SetHeadRigWeight(0f, 0.5f);
    }


    /// <summary>
    /// Polled every frame. Once a rest on Animator layer 1 has played through (normalized time
    /// reaches 1), RestingAnimation is reset to 0 so the rest doesn't start again.
    /// </summary>
    private void CheckOnCompleteAnimation()
    {
        if (restAnimationIndex == 0)
        {
            return;
        }

		if (customerAnimator.GetCurrentAnimatorStateInfo(1).normalizedTime >= 1f)
        {
            customerAnimator.SetInteger("RestingAnimation", 0);
            restAnimationIndex = 0;
        }
    }

    public void CorrectSittingPose(TableFeedPlace feedPlace)
    {
        lastStandPosition = transform.position;
        navMeshAgent.velocity = Vector3.zero;

        // Seat yaw is the feed place's correction plus the table's world yaw. For example, 90 on a
        // table turned 180 gives 270; rotation and position both tween over 1.1 seconds.
        float newValue = feedPlace.CorrectYRotationValue + feedPlace.Table.transform.eulerAngles.y;
        transform.DORotate(new Vector3(0, newValue, 0), 1.1f);
        transform.DOMove(feedPlace.sittingPosition.position, 1.1f);
    }

    /// <summary>
    /// animationTime is 1 second when the customer first has to stand up and 0 otherwise. MoveState
    /// 2 is set only in this method.
    /// </summary>
    public void HandleRunAwayAnimation(out float animationTime, bool isSitting)
    {
        animationTime = 0f;
        if (isSitting)
        {
            transform.DOMove(lastStandPosition, 1.1f);
            restAnimationIndex = 0;
            networkAnimator.SetTrigger("IsGetUpFromTable");
            customerAnimator.SetInteger("RestingAnimation", 0);
            animationTime = 1f;
        }

        customerAnimator.SetInteger("MoveState", 2);
        // Jumps Animator layer 1 back to Idle, cutting off any rest animation.
        customerAnimator.Play("Idle", 1);
        if (customer.IsDrunk)
        {
            customerAnimator.SetBool("IsDrunk", false);
        }

        DisableHeadRigClientRpc();
    }

    public void PlayGetUpFromTableAnimation(out float animationTime)
    {
        transform.DOMove(lastStandPosition, 1.1f);
        restAnimationIndex = 0;
        networkAnimator.SetTrigger("IsGetUpFromTable");
        customerAnimator.SetInteger("RestingAnimation", 0);
        customerAnimator.SetInteger("MoveState", 1);
        customerAnimator.Play("Idle", 1);
        DisableHeadRigClientRpc();
        animationTime = 1f;
    }

    /// <summary>
    /// Cancels rests and aims the head at the fixed drunk look position on every client.
    /// </summary>
    public void PlayDrunkAnimation()
    {
        restAnimationIndex = 0;
		customerAnimator.SetInteger("RestingAnimation", restAnimationIndex);
        LookAtPositionClientRpc(drunkLookPosition.position);
        customerAnimator.SetBool("IsDrunk", true);
	}

    public void PlayTakeAnimation()
    {
		// Read now, before either one-second coroutine runs.
		uint oldDishId = customer.CurrentDishId.Value;

        if (ItemManager.Instance.GetItemData(oldDishId, out ItemData itemData))
        {
            // Only a drink plays the take motion (rest index 1) and removes the table's dish
            // object after a second. Other dish types just get the delayed hand prop.
            if (itemData.type == ItemData.Type.Drink)
            {
                restAnimationIndex = 1;
                customerAnimator.SetInteger("RestingAnimation", 1);
                StartCoroutine(HideDishObject());
            }
        }
        else
        {
            Debug.Log($"CA.PlayTakeAnimation no itemData with id={oldDishId}");
        }

        StartCoroutine(SetNewDishId());
	}

    private IEnumerator SetNewDishId()
    {
        yield return new WaitForSeconds(1f);
        // Copying into currentDishId fires OnCurrentDishIdChanged, which puts the prop in hand.
        currentDishId.Value = customer.CurrentDishId.Value;
	}

    private IEnumerator HideDishObject()
    {
        yield return new WaitForSeconds(1f);
        customer.CurrentFeedPlace.DespawnDishGameobject();
    }

	public void PutDishDown()
    {
        restAnimationIndex = 1;
        customerAnimator.SetInteger("RestingAnimation", 1);
        StartCoroutine(SpawnDirtyTableware());
    }

    public void PutDishesDownOnDanger(uint eatingDishId)
    {
        StartCoroutine(SpawnDirtyTablewareOnDanger(eatingDishId));
    }

    private IEnumerator SpawnDirtyTableware()
    {
        yield return new WaitForSeconds(1f);
        // The in-hand id is passed before it is cleared, so these two steps must stay in this
        // order. Clearing it to 0 hides all hand props.
        customer.CurrentFeedPlace.SpawnDirtyTableware(currentDishId.Value, true);
		currentDishId.Value = 0;
    }

	private IEnumerator SpawnDirtyTablewareOnDanger(uint eatingDishId)
	{
		yield return new WaitForSeconds(1f);
		// Uses the dish id captured by the caller rather than currentDishId.
		customer.CurrentFeedPlace.SpawnDirtyTablewareOnDanger(eatingDishId);
		currentDishId.Value = 0;
	}

	private void EnableInHandItem(uint dishId)
    {
		// At least three props (drink holder, fork, spoon) must exist before any index is used. An
		// unknown id, or a skin with fewer props, only logs.
		if (ItemManager.Instance.GetItemData(dishId, out ItemData itemData)
			&& inHandItems.Count > 2)
		{
            if (itemData.type == ItemData.Type.Drink)
            {
                // A drink is instantiated from its network prefab under holder 0 with its
                // TweenAnimator disabled. Fork and spoon dishes reuse the skin's existing props.
                lastInHandMug = Instantiate(itemData.netPrefab, inHandItems[0].transform);
                lastInHandMug.GetComponent<TweenAnimator>().enabled = false;
			}
            if (itemData.type == ItemData.Type.FoodFork)
            {
                inHandItems[1].SetActive(true);
            }
            if (itemData.type == ItemData.Type.FoodSpoon)
            {
                inHandItems[2].SetActive(true);
            }
		}
		else
		{
			Debug.Log($"CA.EnableInHandItem no itemData with id={dishId} or inHandItems={inHandItems.Count}");
		}
	}

    private void DisableAllInHandItems()
    {
        // Starts at 1 because index 0 is only the drink holder; the drink itself is destroyed
        // below.
        for (int i = 1; i < inHandItems.Count; i++)
        {
            inHandItems[i].SetActive(false);
        }
        Destroy(lastInHandMug);
    }

    public void PlayRestAnimation()
    {
		uint dishId = customer.CurrentDishId.Value;
        if (dishId == 0)
        {
            return;
        }
		if (!ItemManager.Instance.GetItemData(dishId, out ItemData itemData))
        {
			Debug.Log($"CA.PlayRestAnimation no itemData with id={dishId}");
			return;
		}

		ItemData.Type dishType = itemData.type;

		// Integer Random.Range excludes the upper bound, so this picks 2 to 7. Drinks re-roll 7
		// and fork dishes re-roll 2; for example, a fork dish rolling 2 then 5 plays rest 5.
		restAnimationIndex = UnityEngine.Random.Range(2, 8);
		if (dishType == ItemData.Type.Drink)
		{
			while (restAnimationIndex == 7)
			{
				restAnimationIndex = UnityEngine.Random.Range(2, 8);
			}
		}
        if (dishType == ItemData.Type.FoodFork)
        {
            while (restAnimationIndex == 2)
            {
                restAnimationIndex = UnityEngine.Random.Range(2, 8);
            }
        }

        // Rests 2 and 7 drop the head rig to weight 0.1, leaving the head mostly to the animation.
        // The other rests keep the look-at at 0.9.
        if (restAnimationIndex == 2 || restAnimationIndex == 7)
        {
            SetHeadRigWeightClientRpc(0.1f, 0.6f);
        }
        else
        {
            SetHeadRigWeightClientRpc(0.9f, 0.6f);
        }
		
		customerAnimator.SetInteger("RestingAnimation", restAnimationIndex);
	}

	[ClientRpc]
    private void SetHeadRigWeightClientRpc(float newValue, float duration)
    {
        // Completing the previous tween snaps it to its end value first, so two tweens never drive
        // headRig.weight at once. This RPC version runs on clients; SetHeadRigWeight does the same
        // locally.
        headRigTween.Complete();
        headRigTween = DOTween.To(() => headRig.weight, v => headRig.weight = v, newValue, duration);
    }

	private void SetHeadRigWeight(float newValue, float duration)
	{
        headRigTween.Complete();
		headRigTween = DOTween.To(() => headRig.weight, v => headRig.weight = v, newValue, duration);
	}

    /// <summary>
    /// Shared by SetHeadRigWeight and SetHeadRigWeightClientRpc.
    /// </summary>
    private Tween headRigTween;

    /// <summary>
    /// Maps a state to MoveState: 0 for idle, 1 for walking, 3 for waiting or eating. Any other
    /// state leaves the value unchanged.
    /// </summary>
    public void HandleAnimation(CustomerState newState)
    {
        if (newState == CustomerState.Idle)
        {
            customerAnimator.SetInteger("MoveState", 0);
        }
        if (newState == CustomerState.WalkingToFeedPlace || newState == CustomerState.WalkingToExit)
        {
            customerAnimator.SetInteger("MoveState", 1);
        }

        if (newState == CustomerState.WaitingForOrderTake || newState == CustomerState.WaitingForOrder || newState == CustomerState.Eating)
        {
            customerAnimator.SetInteger("MoveState", 3);
        }
    }
}
