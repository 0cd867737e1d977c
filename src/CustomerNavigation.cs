/*
 * Moves a customer with a NavMeshAgent and, on the server, decides whether it enters the tavern.
 * When the customer comes within distanceToTavernCheck of the entrance while the tavern is open, a
 * single check either assigns a free feed place or sends it to the exit with a matching game
 * event. While the customer walks to a seat, a repeating check sends it away if its path can't end
 * at the seat. Initialize must supply the entrance before the server's FixedUpdate runs, and the
 * exit is a random spawn point picked in Start.
 */
using UnityEngine.AI;
using Unity.Netcode;
using UnityEngine;

public class CustomerNavigation : NetworkBehaviour
{
	[SerializeField] private float distanceToSit = 0.2f;
	[SerializeField] private float distanceToExit = 1f;
	[SerializeField] private float distanceToTavernCheck = 13f;
	[SerializeField, Range(0, 100)] private int tavernEnteringChance;

	[SerializeField] private NavMeshAgent navMeshAgent;
	[Header("Speed")]
	[SerializeField] private float defaultSpeed = 3.1f;
	[SerializeField] private float runSpeed = 5f;
	[SerializeField] private float drunkSpeed = 0.9f;

    private Customer customer;

    private Transform tavernEnter;
	private Transform currentMovementTarget;
	private bool tavernEnterWasChecked = false;
	private Transform spawnPoint;

	private void Awake()
    {
		customer = GetComponent<Customer>();
		if (NetworkManager.Singleton.IsServer)
		{
			navMeshAgent.enabled = true;
		}
    }

	private void Start()
	{
		if (IsServer)
		{
			spawnPoint = CustomersManager.Instance.GetRandomSpawnPoint();
            // Runs every second; it does nothing unless the customer is walking to a feed place.
            InvokeRepeating(nameof(CheckCanReachFeedPlace), 0, 1f);
		}
	}

	private void FixedUpdate()
    {
        if (IsServer)
        {
            CheckCanEnterTavern();
        }
    }

    public void Initialize(Transform newTavernEnter)
    {
        tavernEnter = newTavernEnter;
    }

    private void CheckCanReachFeedPlace()
    {
        if(customer.CurrentState.Value != CustomerState.WalkingToFeedPlace) {return;}
		// The agent's destination can differ from the requested point. If it lies more than
		// distanceToSit (0.2 by default) from the seat, the seat counts as unreachable.
		if (Vector3.Distance(navMeshAgent.destination, customer.CurrentFeedPlace.transform.position) > distanceToSit)
		{
			customer.MoveToExit();
			Game.Instance.InvokeGameEvent(GameEvent.CustomerAwayCantReachPlace, 1u, 0);
		}
	}

	private void CheckCanEnterTavern()
    {
		if (GameStatus.Instance.isTavernOpen.Value && !tavernEnterWasChecked
            && Vector3.Distance(transform.position, tavernEnter.position) <= distanceToTavernCheck)
        {
            // Set first so the decision is made only once per customer, whatever the outcome.
            tavernEnterWasChecked = true;
            int feedPlaceId = FeedPlacesManager.Instance.GetRandomFreeFeedPlaceId();
			// Rejections are checked in this order: failed reputation roll, no free place, place
			// already taken, cleanliness at or below 12. The first match picks the game event.
			if (!IsTavernReputationEnough())
			{
				customer.MoveToExit();
				Game.Instance.InvokeGameEvent(GameEvent.CustomerAwayReputation, 1u, 0);
				return;
			}

			if (feedPlaceId == -1)
            {
                customer.MoveToExit();
				Game.Instance.InvokeGameEvent(GameEvent.CustomerAwayFeedPlaces, 1u, 0);
				return;
            }
            if (FeedPlacesManager.Instance.GetFeedPlaceData(feedPlaceId).currentCustomerId.Value != 0)
            {
                customer.MoveToExit();
				Game.Instance.InvokeGameEvent(GameEvent.CustomerAwayFeedPlaces, 1u, 0);
				return;
            }
            if (GameStatus.Instance.cleanliness.Value <= 12)
            {
                customer.MoveToExit();
				Game.Instance.InvokeGameEvent(GameEvent.CustomerAwayCleanliness, 1u, 0);
				return;
            }
            // Accepted: the customer is given the chosen feed place.
            customer.currentFeedPlaceId.Value = feedPlaceId;
        }
    }

    private void MoveAtPlace(Transform targetPoint, float movementSpeed)
    {
        if (IsServer)
        {
            EnableMovement(movementSpeed);
            navMeshAgent.SetDestination(targetPoint.position);
        }
        // The target is recorded on every peer, though only the server sets the agent's
        // destination.
        currentMovementTarget = targetPoint;
    }

    public void WalkToTavern()
    {
        MoveAtPlace(tavernEnter, defaultSpeed);
    }

    public void WalkToFeedPlace(Transform feedPlace)
    {
        MoveAtPlace(feedPlace, defaultSpeed);
    }

    public void WalkToExit(bool isDrunk)
    {
        var speed = isDrunk ? drunkSpeed : defaultSpeed;
        MoveAtPlace(spawnPoint, speed);
    }

    public void RunToExit()
    {
        MoveAtPlace(spawnPoint, runSpeed);
    }
    
    public void OnFeedPlaceSit()
    {
        StopMovement();
    }

    private void EnableMovement(float speed)
    {
        // Only the owner changes the agent's speed and enabled state.
        if (IsOwner)
        {
            navMeshAgent.speed = speed;
            navMeshAgent.enabled = true;
            navMeshAgent.isStopped = false;
        }
    }

    private void StopMovement()
    {
        currentMovementTarget = null;
        if (IsOwner)
        {
            navMeshAgent.isStopped = true;
            navMeshAgent.enabled = false;
        }
    }

    private bool IsTavernReputationEnough()
    {
        int reputationCheck = Random.Range(0, 101);
        // A roll of 0 to 100 scaled by reputation percent, e.g. roll 80 at reputation 50 gives 40,
        // which enters when tavernEnteringChance is 40 or more. Higher reputation shrinks the roll,
        // so a pass becomes more likely.
        return reputationCheck * ((100 - GameStatus.Instance.reputation.Value) / 100f) <= tavernEnteringChance;
    }

    public bool IsReachFeedPlace()
    {
        // Measures to the last move's target. StopMovement sets that target to null, so this must
        // be called before OnFeedPlaceSit.
        return transform.position.FlatDistanceTo(currentMovementTarget.position) <= distanceToSit;
    }

    public bool IsReachExit()
    {
        return transform.position.FlatDistanceTo(spawnPoint.position) <= distanceToExit;
    }
}
