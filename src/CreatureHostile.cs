/*
 * Runs a hostile creature as a state machine. OnState stops the running state coroutine and starts
 * the one for CurrentState, and each coroutine polls the NavMeshAgent and target checks, then
 * calls SetState to hand off to the next state. The target is either a PlayerNet or a Vulnerable,
 * stored in the _has… flags and references that the coroutines and aggro helpers share. Idle, walk
 * and return loops look for a vulnerable before a player. Damage is dealt when the animation
 * listener reports "Hit", and chased players are registered with AddDanger and tracked in
 * _dangerTo until RemoveDanger releases them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using DG.Tweening;
using Unity.Netcode;
using Unity.Mathematics;
using Random = UnityEngine.Random;

public class CreatureHostile : CreatureBase
{
	[SerializeField] protected bool _debugLog;
	/// <summary>
	/// When true, the idle, walk and return loops skip target searching; OnHit, ForceChase and
	/// Tired can still pick a player. SetAggressive clears it.
	/// </summary>
	[field: SerializeField] public bool Passive { get; private set; }
	/// <summary>
	/// Agent speed during Chase, and also the divisor for the animator move speed in every state,
	/// so walking at walkSpeed gives a value below 1 when walkSpeed is lower.
	/// </summary>
	[SerializeField] protected float chaseSpeed = 10f;
	public bool despawnBySunrise;

	[Header("Attack")]
	[SerializeField] protected float detectDist = 5f;
	/// <summary>
	/// Overwritten in Start from the agent's stopping distance, as is attackDistMax.
	/// </summary>
	[SerializeField] protected float attackDist = 1.5f;
	[SerializeField] protected float attackDistMax = 2.5f;
	/// <summary>
	/// Seconds waited after each attack trigger before distance and target health are checked
	/// again.
	/// </summary>
	[SerializeField] protected float attackPeriod = 2f;
	public short attackPower = 20;
	/// <summary>
	/// Half-angle in degrees from forward within which a "Hit" event lands.
	/// </summary>
	[SerializeField] protected short attackAngle = 70;
	/// <summary>
	/// Attack triggers are named "Attack 1" up to "Attack N" with N equal to this value.
	/// </summary>
	[SerializeField] protected short attackAnimationsAmount = 1;
	/// <summary>
	/// _hasChasedTarget is true while _chasedTarget holds either the player's or the vulnerable's
	/// transform; the per-kind flags say which one.
	/// </summary>
	protected bool _hasChasedTarget;
	protected Transform _chasedTarget;
	protected bool _hasChasedPlayer;
	protected PlayerNet _chasedPlayer;
	/// <summary>
	/// Candidate vulnerables filled through AddChasedVulnerable and pruned of dead entries in
	/// HasChaseVulnerable.
	/// </summary>
	protected List<Vulnerable> _chasedVulnerables = new List<Vulnerable>();
	protected bool _hasChasedVulnerable;
	protected Vulnerable _chasedVulnerable;

	[Header("Fatigue")]
	[SerializeField] protected float chaseTimeUntilTired = 15f;
	[SerializeField] protected float tiredInactivityTime = 15f;
	/// <summary>
	/// Accumulated in Chase and reset only when it passes chaseTimeUntilTired, so time from a chase
	/// that ends early carries over into the next one.
	/// </summary>
	protected float chaseTime;
	

	[SerializeField] protected Transform digInParticles;

	/// <summary>
	/// Players this creature has called AddDanger on, so RemoveChasedPlayer can release each of
	/// them.
	/// </summary>
	protected List<PlayerNet> _dangerTo = new List<PlayerNet>();

	/// <summary>
	/// Degrees per second passed to RotateTowards while attacking.
	/// </summary>
	[SerializeField] protected float attackRotationSpeed;

	protected override void Awake()
	{
		base.Awake();

		// Only the server subscribes to animation events, so hit damage is applied once, on the
		// server.
		if (!NetworkManager.Singleton.IsServer)
			return;

		GetComponentInChildren<AnimListener>().onAnim += OnAnim;
	}

	protected override void Start()
	{
		base.Start();
		// Example: stoppingDistance 1.5 gives attackDist 1.5 and attackDistMax 2.0; the 0.5 margin
		// keeps the attack loop going while the target moves slightly.
		attackDist = _agent.stoppingDistance;
		attackDistMax = attackDist + 0.5f;

		PlayerManager.Instance.onPlayerDespawn += OnPlayerDespawn;
	}

	protected virtual void Update()
	{
		if (!alive || !IsServer)
			return;

		LookAtTargetOnAttack();
	}

	public override void OnNetworkDespawn()
	{
		base.OnNetworkDespawn();

		// Unsubscribing is skipped unless _started is set.
		if (!_started)
			return;

		GetComponentInChildren<AnimListener>().onAnim -= OnAnim;
		PlayerManager.Instance.onPlayerDespawn -= OnPlayerDespawn;

		// Releases every danger registration so despawned creatures leave no entries on players.
		RemoveChasedPlayer();
	}

	protected override void OnState()
	{
		base.OnState();

		if (_debugLog)
			Debug.Log($"Enemy.OnStateChanged {CurrentState}");

		// Stopping the previous coroutine keeps a single state loop running at a time.
		if (_stateCoroutine != null)
			StopCoroutine(_stateCoroutine);

		switch (CurrentState)
		{
			case State.Idle:
				_stateCoroutine = StartCoroutine(Idle());
				break;
			case State.Walk:
				_stateCoroutine = StartCoroutine(Walk());
				break;
			case State.Chase:
				_stateCoroutine = StartCoroutine(Chase());
				break;
			case State.RunAway:
				_stateCoroutine = StartCoroutine(RunAway());
				break;
			case State.Tired:
				_stateCoroutine = StartCoroutine(Tired());
				break;
			case State.Attack:
				_stateCoroutine = StartCoroutine(Attack());
				break;
			case State.Death:
				_stateCoroutine = StartCoroutine(Death());
				break;
			case State.Disappear:
				_stateCoroutine = StartCoroutine(Disappear());
				break;
			case State.SpecialAttack:
				_stateCoroutine = StartCoroutine(SpecialAttack());
				break;
			case State.WalkToSpecificPoint:
				_stateCoroutine = StartCoroutine(WalkToSpecificPoint());
				break;
			case State.DigIn:
				_stateCoroutine = StartCoroutine(IEDigIn());
				break;
		}
	}

	public void DigIn()
	{
		SetState(State.DigIn);
	}

	/// <summary>
	/// Disables the agent and the vulnerable component, sinks the creature 2 units over 3 seconds
	/// with a punch rotation, then despawns its network object after the same 3 seconds.
	/// </summary>
	protected virtual IEnumerator IEDigIn()
	{
		_stateRunning = true;
		_agent.isStopped = true;
		_agent.enabled = false;
		_vulnerable.enabled = false;
		SetAnimatorMoveSpeed(0);
		_animator.SetTrigger("DigIn");
		// Particles are spawned on each client through the ClientRpc.
		PlayDigInParticlesClientRpc();

		transform.DOMoveY(transform.position.y - 2, 3f);
		transform.DOPunchRotation(new Vector3(0, 25, 0), 3f).SetEase(Ease.InOutBack);

		_animator.applyRootMotion = true;

		yield return new WaitForSeconds(3f);

		_vulnerable.networkObject.Despawn();
		_stateRunning = false;
	}

	[ClientRpc]
	public void PlayDigInParticlesClientRpc()
	{
		// The Unity object bool check skips spawning when no particle prefab is assigned.
		if (digInParticles)
			Instantiate(digInParticles, transform.position, quaternion.identity);
	}

	/// <summary>
	/// Walks at walkSpeed to _specificWalkPoint and ends on arrival, going to Idle, or when a
	/// target is found, going to Chase. Arrival and targets are checked only once the path is no
	/// longer pending.
	/// </summary>
	protected virtual IEnumerator WalkToSpecificPoint()
	{
		_stateRunning = true;

		RemoveChasedPlayer();

		_animator.SetInteger("State", 1);

		destPoint = _specificWalkPoint;
		_agent.isStopped = false;
		_agent.SetDestination(destPoint);
		_agent.speed = walkSpeed;

		var reached = false;
		var hasTarget = false;

		while (alive && !reached && !hasTarget)
		{
			if (!_agent.pathPending)
			{
				if (_agent.isOnNavMesh && _agent.remainingDistance <= _agent.stoppingDistance)
				{
					reached = true;
				}
				else if (!Passive)
				{
					// A vulnerable target is preferred over a player.
					if (HasChaseVulnerable(out var vulnerable))
					{
						SetChasedVulnerable(vulnerable);
						hasTarget = true;
					}
					else if (HasChasePlayer(out var player))
					{
						SetChasedPlayer(player);
						hasTarget = true;
					}
				}

				// Normalised speed, e.g. velocity 5 with chaseSpeed 10 sets 0.5.
				SetAnimatorMoveSpeed(_agent.velocity.magnitude / chaseSpeed);
			}

			// Once a result is known the loop exits without waiting another idle tick.
			if (!reached && !hasTarget)
				yield return waitIdle;
		}

		_stateRunning = false;

		if (alive)
		{
			if (hasTarget)
				SetState(State.Chase);
			else
				SetState(State.Idle);
		}
	}

	/// <summary>
	/// Starts HP regeneration if it isn't running, then stands still for a random time between
	/// idleTime.x and idleTime.y before walking, unless a target turns up first.
	/// </summary>
	protected virtual IEnumerator Idle()
	{
		if (!hpRegen)
			StartCoroutine(HpRegen());

		_stateRunning = true;
		RemoveChasedPlayer();
		_animator.SetInteger("State", 0);

		var startTime = Time.time;
		var randomWaitTime = Random.Range(idleTime.x, idleTime.y);

		var hasTarget = false;
		var walkTime = false;

		while (alive && !hasTarget && !walkTime)
		{
			if (!Passive)
			{
				if (HasChaseVulnerable(out var vulnerable))
				{
					SetChasedVulnerable(vulnerable);
					hasTarget = true;
				}
				else if (HasChasePlayer(out var player))
				{
					SetChasedPlayer(player);
					hasTarget = true;
				}
			}

			// Walking is allowed only when canWalk is set; otherwise Idle keeps waiting for a
			// target.
			if (canWalk && !hasTarget && Time.time - startTime > randomWaitTime)
				walkTime = true;

			SetAnimatorMoveSpeed(_agent.velocity.magnitude / chaseSpeed);

			yield return waitIdle;
		}

		_stateRunning = false;

		if (alive)
		{
			// Only one of hasTarget and walkTime can be true, because walkTime requires that no
			// target was found.
			if (hasTarget)
				SetState(State.Chase);
			if (walkTime)
				SetState(State.Walk);
		}
	}

	/// <summary>
	/// Picks a random reachable point within walkRadius of spawnPoint and walks there. Arrival goes
	/// to Idle, a target goes to Chase, and failing to find a point also goes to Idle.
	/// </summary>
	protected virtual IEnumerator Walk()
	{
		_stateRunning = true;
		RemoveChasedPlayer();

		_agent.ResetPath();
		_agent.isStopped = false;
		_agent.speed = walkSpeed;
		_animator.SetInteger("State", 1);
		
		var foundPath = false;
		var path = new NavMeshPath();
		var iter = 0;

		while (!foundPath)
		{
			var circle = Random.insideUnitCircle * walkRadius;
			// The candidate point is passed through GetTerrainPoint before the path test.
			destPoint = spawnPoint + new Vector3(circle.x, spawnPoint.y, circle.y);
			destPoint = SpawnManager.Instance.GetTerrainPoint(destPoint);

			// A candidate is accepted only if it is more than 2 units away and the agent can build
			// a complete path to it.
			if (Vector3.Distance(transform.position, destPoint) > 2 && _agent.isOnNavMesh &&
			   _agent.CalculatePath(destPoint, path) && path.status == NavMeshPathStatus.PathComplete)
			{
				foundPath = true;
			}

			// One attempt per frame; the check lets iter reach 11, so at most 12 points are tried.
			if (iter++ > 10) // timeout
				break;

			yield return null;
		}

		var reached = false;
		bool moving = false;
		var hasTarget = false;

		if (foundPath)
		{
			_agent.SetPath(path);

			while (alive && !reached && !hasTarget)
			{
				if (!_agent.pathPending)
				{
					if (!moving)
					{
						if (_agent.velocity.magnitude > 0)
							moving = true;
					}

					if (_agent.isOnNavMesh && _agent.remainingDistance <= _agent.stoppingDistance)
					{
						reached = true;
						// Stops the agent on arrival so it doesn't keep nudging toward the point
						// while Idle runs.
						_agent.isStopped = true;
						if (!_agent.hasPath)
							_agent.ResetPath();
					}
					else if (!Passive)
					{
						if (HasChaseVulnerable(out var vulnerable))
						{
							SetChasedVulnerable(vulnerable);
							hasTarget = true;
						}
						else if (HasChasePlayer(out var player))
						{
							SetChasedPlayer(player);
							hasTarget = true;
						}
					}

					SetAnimatorMoveSpeed(_agent.velocity.magnitude / chaseSpeed);
				}

				if (!reached)
					yield return waitIdle;
			}
		}

		_stateRunning = false;

		if (alive)
		{
			if (!foundPath)
			{
				if (_debugLog)
					Debug.Log($"EnemyMelee.Walk Cant find a point");

				SetState(State.Idle);
			}

			if (reached)
				SetState(State.Idle);

			if (hasTarget)
				SetState(State.Chase);
		}
	}

	/// <summary>
	/// Re-targets the agent at the target's position every frame while the target is farther than
	/// attackDist. Getting within range goes to Attack, passing the fatigue limit goes to Tired,
	/// and losing the target walks back to spawnPoint.
	/// </summary>
	protected virtual IEnumerator Chase()
	{
		_stateRunning = true;

		var reached = false;
		var tired = false;

		// Re-enables wandering for Idle after a chase.
		canWalk = true;
		_agent.isStopped = false;
		_agent.speed = chaseSpeed;

		// With no target the first destination is spawnPoint, and the loop below ends at once
		// because it requires _hasChasedTarget.
		destPoint = _hasChasedTarget ? _chasedTarget.position : spawnPoint;
		destPoint = SpawnManager.Instance.GetTerrainPoint(destPoint);
		_agent.SetDestination(destPoint);
		_animator.SetInteger("State", 1);

		while (alive && !reached && !tired && _hasChasedTarget)
		{
			if (!_agent.pathPending)
			{
				SetAnimatorMoveSpeed(_agent.velocity.magnitude / chaseSpeed);

				if (Vector3.Distance(_chasedTarget.position, transform.position) > attackDist)
				{
					destPoint = _chasedTarget.position;
					destPoint = SpawnManager.Instance.GetTerrainPoint(destPoint);
					_agent.SetDestination(destPoint);
					yield return null;
				}
				else
				{
					reached = true;
				}
			}

			chaseTime += Time.deltaTime;

			// Example: with chaseTimeUntilTired 15, the frame where the total first exceeds 15
			// sets tired and resets the counter for the next chase.
			if (chaseTime > chaseTimeUntilTired)
			{
				tired = true;
				chaseTime = 0;
			}

			yield return null;
		}

		_stateRunning = false;

		if (alive)
		{
			if (reached)
			{
				SetState(State.Attack);
			}
			else if (tired)
			{
				SetState(State.Tired);
			}
			else // target lost
			{
				// Target lost: _hasChasedTarget was cleared elsewhere, for example by a player
				// despawn or death.
				_specificWalkPoint = spawnPoint;
				SetState(State.WalkToSpecificPoint);
			}
		}
	}

	/// <summary>
	/// Drops the chase and rests for tiredInactivityTime seconds. A living player closer than
	/// attackDistMax during that time is attacked; otherwise the creature walks home. Passive is
	/// not checked here.
	/// </summary>
	protected virtual IEnumerator Tired()
	{
		_stateRunning = true;
		RemoveChasedPlayer();
		_animator.SetInteger("State", 0);

		var startTime = Time.time;
		var waitTime = tiredInactivityTime;

		var nearPlayer = false;
		var refreshed = false;

		while (alive && !nearPlayer && !refreshed)
		{
			// Uses attackDistMax rather than detectDist, so only a player already in striking
			// range interrupts the rest.
			if (GetNearestPlayer(out var player, out var distToPlayer) && distToPlayer < attackDistMax)
			{
				nearPlayer = true;
				SetChasedPlayer(player);
			}
			else if (Time.time - startTime > waitTime)
				refreshed = true;

			SetAnimatorMoveSpeed(_agent.velocity.magnitude / chaseSpeed);

			yield return waitIdle;
		}

		_stateRunning = false;

		if (alive)
		{
			if (nearPlayer)
			{
				// go attack the player
				SetState(State.Attack);
			}
			else
			{
				// homing
				_specificWalkPoint = spawnPoint;
				SetState(State.WalkToSpecificPoint);
			}
		}
	}

	/// <summary>
	/// Same loop as WalkToSpecificPoint, but it always heads to spawnPoint and does not clear the
	/// stopped flag on the agent.
	/// </summary>
	protected IEnumerator BackToSpawn()
	{
		_stateRunning = true;
		RemoveChasedPlayer();

		_agent.speed = walkSpeed;
		_animator.SetInteger("State", 1);

		destPoint = spawnPoint;
		_agent.SetDestination(spawnPoint);

		var reached = false;
		bool moving = false;
		var hasTarget = false;

		while (alive && !reached && !hasTarget)
		{
			if (!_agent.pathPending)
			{
				if (!moving)
				{
					if (_agent.velocity.magnitude > 0)
						moving = true;
				}

				if (_agent.isOnNavMesh && _agent.remainingDistance <= _agent.stoppingDistance)
				{
					reached = true;
				}
				else if (!Passive)
				{
					if (HasChaseVulnerable(out var vulnerable))
					{
						SetChasedVulnerable(vulnerable);
						hasTarget = true;
					}
					else if (HasChasePlayer(out var player))
					{
						SetChasedPlayer(player);
						hasTarget = true;
					}
				}

				SetAnimatorMoveSpeed(_agent.velocity.magnitude / chaseSpeed);
			}

			if (!reached)
				yield return waitIdle;
		}

		_stateRunning = false;

		if (alive)
		{
			if (hasTarget)
				SetState(State.Chase);
			else
				SetState(State.Idle);
		}
	}

	/// <summary>
	/// Placeholder that yields once; subclasses override it to add behaviour.
	/// </summary>
	protected virtual IEnumerator SpecialAttack()
	{
		yield return null;
	}

	protected virtual IEnumerator RunAway()
	{
		yield return null;
	}

	/// <summary>
	/// Stops the agent and repeats attacks while the target stays within attackDistMax. Each round
	/// checks the target is alive, fires a random attack trigger and sound, waits attackPeriod,
	/// then measures the distance again.
	/// </summary>
	protected virtual IEnumerator Attack()
	{
		_stateRunning = true;
		_animator.SetInteger("State", 0);
		_agent.isStopped = true;

		// The 999 sentinel keeps the loop from running when there is no target.
		float distToTarget = 999;
		if (_hasChasedTarget)
		{
			distToTarget = (_chasedTarget.position - transform.position).magnitude;
		}

		while (alive && distToTarget <= attackDistMax && _hasChasedTarget)
		{
			if (_hasChasedVulnerable)
			{
				_hasChasedVulnerable = _chasedVulnerable != null && _chasedVulnerable.hp.Value > 0;
			}

			if (_hasChasedPlayer)
			{
				_hasChasedPlayer = _chasedPlayer.hp.Value > 0;
			}

			if (_hasChasedVulnerable || _hasChasedPlayer)
			{
				SetAnimatorMoveSpeed(0);

				// Integer Random.Range excludes the maximum, so attackAnimationsAmount 3 picks 1,
				// 2 or 3.
				var randAnim = Random.Range(1, attackAnimationsAmount + 1);
				_networkAnimator.SetTrigger($"Attack {randAnim}");
				SoundManager.Instance.PlayServerRpc(_attackSoundEvent, _soundEmitterTransform.position);
				yield return new WaitForSeconds(attackPeriod);
			}

			if (_hasChasedVulnerable)
			{
                if (_chasedVulnerable.hp.Value > 0)
                {
					distToTarget = Vector3.Distance(_chasedVulnerable.transform.position, transform.position);
				}
				else
				{
					// A dead vulnerable is cleared and removed from the candidate list, which ends
					// the loop through _hasChasedTarget.
					_hasChasedVulnerable = false;
					_hasChasedTarget = false;
					RemoveChasedVulnerable(_chasedVulnerable);
				}
			}
			else if (_hasChasedPlayer)
			{
				if (_chasedPlayer.hp.Value > 0)
				{
					distToTarget = Vector3.Distance(_chasedPlayer.transform.position, transform.position);
				}
				else
				{
					_hasChasedPlayer = false;
					_hasChasedTarget = false;
					// OnPlayerDeath may retarget a living player within detectDist or send the
					// creature home.
					OnPlayerDeath(_chasedPlayer);
				}
			}
		}

		_stateRunning = false;

		if (alive)
		{
			// A live target that moved out of range is chased again; any other outcome walks back
			// to spawnPoint.
			if (_hasChasedTarget && distToTarget > attackDistMax)
			{
				destPoint = _chasedTarget.position;
				SetState(State.Chase);
			}
			else
			{
				_specificWalkPoint = spawnPoint;
				SetState(State.WalkToSpecificPoint);
			}
		}
	}

	/// <summary>
	/// Applies damage when the animation reaches its "Hit" event. The hit lands only if the target
	/// is within attackDistMax and fewer than attackAngle degrees from forward; Vector3.Angle is
	/// unsigned, so 70 covers up to 70 degrees on either side.
	/// </summary>
	protected virtual void OnAnim(string animString)
	{
		if (animString == "Hit" && _hasChasedTarget)
		{
			var dir = _chasedTarget.position - transform.position;
			var dirAngle = Vector3.Angle(dir, transform.forward);

			if (dir.magnitude <= attackDistMax && dirAngle < attackAngle)
			{
				if (_hasChasedVulnerable && _chasedVulnerable.hp.Value > 0)
				{
					_chasedVulnerable.Hit((ushort)attackPower, 0);
				}
				else if (_hasChasedPlayer && _chasedPlayer.hp.Value > 0)
				{
					// Damage to players goes through a ClientRpc with the attacker position and
					// reach.
					_chasedPlayer.HitClientRpc(attackPower, transform.position, attackDistMax);
				}

				if (_debugLog)
					Debug.Log($"Hit {dir.magnitude}, {dirAngle}");
			}
		}
	}

	public void ForceChasePlayer()
	{
		StartCoroutine(ForceChase());
	}

	/// <summary>
	/// After one second, and only if the creature is idling or walking, it chases the nearest
	/// living player at any distance, whether or not Passive is set.
	/// </summary>
	protected IEnumerator ForceChase()
	{
		yield return new WaitForSeconds(1);

		var state = CurrentState;
		if (state == State.Idle || state == State.Walk || state == State.WalkToSpecificPoint)
		{
			if (GetNearestPlayer(out var player, out var dist))
			{
				SetChasedPlayer(player);
				SetState(State.Chase);
			}
		}
	}

	protected override void OnHit()
	{
		base.OnHit();

		var state = CurrentState;
		// Being hit retargets the nearest living player from most states, including switching away
		// from attacking a vulnerable; while attacking a player the current target is kept.
		if (state == State.Idle || state == State.Walk || state == State.WalkToSpecificPoint || state == State.Tired || state == State.Chase || (CurrentState == State.Attack && _hasChasedVulnerable))
		{
			if (GetNearestPlayer(out var player, out var dist))
			{
				SetChasedPlayer(player);
				SetState(State.Chase);
			}
		}

		_animator.SetTrigger("Hit");
	}

	protected override void OnDeath()
	{
		base.OnDeath();
		RemoveChasedPlayer();
	}

	/// <summary>
	/// Runs every server Update and turns toward the target by at most attackRotationSpeed degrees
	/// per second while in Attack.
	/// </summary>
	protected virtual void LookAtTargetOnAttack()
	{
        if (CurrentState == State.Attack && _hasChasedTarget)
		{
			_dir = _chasedTarget.position -transform.position;
			Quaternion rotation = Quaternion.LookRotation(_dir);
			float step = attackRotationSpeed * Time.deltaTime;
			transform.rotation = Quaternion.RotateTowards(transform.rotation,rotation,step);
		}

    }

    #region player aggro

    public void SetAggressive()
    {
		Passive = false;
    }

    /// <summary>
    /// Adds the player to _dangerTo only once but calls AddDanger on every call. Clears the
    /// vulnerable flag so the player becomes the target.
    /// </summary>
    protected void SetChasedPlayer(PlayerNet p)
	{
		_chasedPlayer = p;
		if (!_dangerTo.Contains(_chasedPlayer))
			_dangerTo.Add(_chasedPlayer);

		_chasedPlayer.AddDanger(this);

		_hasChasedPlayer = true;
		_chasedTarget = p.transform;
		_hasChasedTarget = true;

		_hasChasedVulnerable = false;
	}

	/// <summary>
	/// Releases every player in _dangerTo, not just the current one, and clears _hasChasedTarget
	/// even when a vulnerable was the target.
	/// </summary>
	protected void RemoveChasedPlayer()
	{
		foreach (var p in _dangerTo)
			p.RemoveDanger(this);
		_dangerTo.Clear();
	
		_chasedPlayer = null;

		_hasChasedPlayer = false;
		_hasChasedTarget = false;
	}

	/// <summary>
	/// Retargets the nearest living player within detectDist, otherwise walks home.
	/// </summary>
	public virtual void OnPlayerDeath(PlayerNet p)
	{
		RemoveDangerTo(p);

		if (GetNearestPlayer(out var player, out var dist) && dist < detectDist)
		{
			SetChasedPlayer(player);
		}
		else
		{
			_specificWalkPoint = spawnPoint;
			SetState(State.WalkToSpecificPoint);
		}
	}

	/// <summary>
	/// Only removes the list entry; the player's own danger record is not touched here.
	/// </summary>
	public void RemoveDangerTo(PlayerNet p)
	{
		if (_dangerTo.Contains(p))
		{
			_dangerTo.Remove(p);
			if (_chasedPlayer == p)
			{
				_chasedPlayer = null;
				_hasChasedPlayer = false;
				_hasChasedTarget = false;
			}
		}
	}

	/// <summary>
	/// Returns the nearest player with nonzero hp. 999 is the "none" sentinel, so a player 998 or
	/// more units away counts as not found. If the distance throws, check stays 999 and that player
	/// is skipped.
	/// </summary>
	protected virtual bool GetNearestPlayer(out PlayerNet playerNet, out float distToPlayer)
	{
		float dist = 999;
		PlayerNet nearestPlayer = null;
		foreach (var p in PlayerManager.Instance.players.Values)
		{
			float check = 999;

			if (p.hp.Value != 0) // skip dead players
			{
				try
				{
					check = Vector3.Distance(p.transform.position, transform.position);
				}
				catch (System.Exception e)
				{
					Debug.Log($"CreatureHostile.GetNearestPlayer {p == null}, {p.transform == null}, {transform == null}");
					Debug.LogError(e.Message);
				}

				if (check < dist)
				{
					dist = check;
					nearestPlayer = p;
				}
			}
		}

		if (dist < 998)
		{
			playerNet = nearestPlayer;
			distToPlayer = dist;
			return true;
		}
		else
		{
			distToPlayer = 999;
			playerNet = null;
			return false;
		}
	}
	#endregion

	[ClientRpc]
	private void BugWorkAroundClientRpc()
	{
	}

	#region chase 

	/// <summary>
	/// Ignores duplicates.
	/// </summary>
	public void AddChasedVulnerable(Vulnerable v)
	{
		if (!_chasedVulnerables.Contains(v))
			_chasedVulnerables.Add(v);
	}

	public void SetNewState(State newState)
	{
		_stateRunning = false;
		SetState(newState);
	}

	public void RemoveChasedVulnerable(Vulnerable v)
	{
        if (_chasedVulnerables.Contains(v))
        {
			_chasedVulnerables.Remove(v);

			// Clears the target flags only when the removed vulnerable is the current one.
			if (_hasChasedVulnerable && _chasedVulnerable == v)
			{
				_chasedVulnerable = null;
				_hasChasedVulnerable = false;
				_hasChasedTarget = false;
			}
		}
	}

	/// <summary>
	/// Clears _hasChasedTarget even when a player is the current target; the player flag and
	/// reference are left as they are.
	/// </summary>
	public void ClearChasedVulnerables()
	{
		_chasedVulnerable = null;
		_hasChasedVulnerable = false;
		_hasChasedTarget = false;
		_chasedVulnerables.Clear();
	}

	protected void SetChasedVulnerable(Vulnerable v)
	{
		_chasedVulnerable = v;
		_hasChasedVulnerable = true;
		_chasedTarget = v.transform;
		_hasChasedTarget = true;
	}

	/// <summary>
	/// Keeps the current vulnerable while it is alive; otherwise prunes dead candidates and returns
	/// the nearest remaining one. It does not make it the target; callers do that with
	/// SetChasedVulnerable.
	/// </summary>
	protected bool HasChaseVulnerable(out Vulnerable vulnerable)
	{
		if (_hasChasedVulnerable && _chasedVulnerable.hp.Value > 0)
		{
			vulnerable = _chasedVulnerable;
			return true;
		}

		if (_chasedVulnerables.Count > 0)
		{
			float dist = 999;

			Vulnerable nearestVulnerable = null;

			// Dead entries are collected first because removing from a List while enumerating it
			// throws.
			var toRemove = new List<Vulnerable>();
			foreach (var v in _chasedVulnerables)
			{
				if (v.hp.Value <= 0)
					toRemove.Add(v);
			}
			foreach (var v in toRemove)
				RemoveChasedVulnerable(v);

			foreach (var v in _chasedVulnerables)
			{
				var check = Vector3.Distance(transform.position, v.transform.position);
				if (check < dist)
				{
					dist = check;
					nearestVulnerable = v;
				}
			}

			if (dist < 998)
			{
				vulnerable = nearestVulnerable;
				return true;
			}
		}

		_chasedVulnerable = null;
		_hasChasedVulnerable = false;
		vulnerable = null;
		return false;
	}

	protected bool HasChasePlayer(out PlayerNet player)
	{
		// A living chased player is kept at any distance; a new one must be within detectDist.
		if (_hasChasedPlayer) // has priority over any other vulnerable
		{
			// A dead current player releases every danger registration before the search for a new
			// player.
			if (_chasedPlayer.hp.Value <= 0) // is dead player
			{
				// reset 
				RemoveChasedPlayer();
			}
			else
			{
				player = _chasedPlayer;
				return true;
			}
		}

		if (GetNearestPlayer(out var player1, out var dist) && dist < detectDist)
		{
			player = player1;
			return true;
		}

		_chasedPlayer = null;
		_hasChasedPlayer = false;
		player = null;

		return false;
	}

	void OnPlayerDespawn(PlayerNet p)
	{
		// Only the currently chased player causes a release; other despawned players stay in
		// _dangerTo until the next RemoveChasedPlayer.
		if (_hasChasedPlayer && _chasedPlayer == p)
		{
			RemoveChasedPlayer();
		}
	}

	#endregion
}
