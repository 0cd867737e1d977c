/*
 * A ranged hostile creature whose server-run coroutine state machine idles, chases a target, fires
 * projectiles from a standing position, and backs away when a player gets too close. The states
 * hand control to one another through SetState, clearing _stateRunning before each switch. Idle
 * picks a target. Chase closes in until the target is within attack range. SpecialAttack then
 * fires repeatedly, RunAway opens distance again, and Tired pauses after a long chase. A
 * projectile is launched only when the animation event raised by the attack trigger arrives on the
 * server. Death is broadcast to clients, which sink the model.
 */
using System.Collections;
using UnityEngine;
using Unity.Netcode;
using DG.Tweening;

public class CreatureRangedHornet : CreatureHostile
{
    /// <summary>
    /// Child visual that the death tween lowers to a local Y of 0.
    /// </summary>
    [SerializeField]
    private Transform model;

    [Header("Detection")]
    [SerializeField]
    private float runAwayDistance = 7f;
    [SerializeField]
    private float runAwayDetectDistance = 2.5f;
    [SerializeField]
    private float attackDetectDistance = 15f;
    [SerializeField]
    private float chaseDetectDistance = 25f;

    [Header("Projectile")]
    [SerializeField]
    private Transform projectileSpawnPos;
    [SerializeField]
    private Vector3 projectileTargetOffset = new Vector3(0f, 0.3f, 0f);
    [SerializeField]
    private ProjectileBase.Type projectile;

    public override void OnNetworkSpawn()
    {
        base.OnNetworkSpawn();

        // Subscribed so a transition into the Death state triggers the sinking tween.
        onState += OnDeath;
    }

    public override void OnNetworkDespawn()
    {
        base.OnNetworkDespawn();

        if (!IsServer) return;

        onState -= OnDeath;
    }

    protected override void Update()
    {
        if (!alive) return;
        if (!IsServer) return;

        LookAtTargetOnAttack();

        if (_hasChasedPlayer || _hasChasedTarget)
        {
            // Normalises the animator speed against chaseSpeed, so moving at full chase speed
            // gives 1 and standing still gives 0.
            SetAnimatorMoveSpeed(_agent.velocity.magnitude / chaseSpeed);
        }
    }

    protected override void LookAtTargetOnAttack()
    {
        // RunAway turns off agent rotation and SpecialAttack stops the agent, so in these states
        // the facing is turned toward the target here, by attackRotationSpeed degrees per second
        // at most.
        if (CurrentState == State.Attack || CurrentState == State.SpecialAttack || CurrentState == State.RunAway)
        {
            if (_hasChasedTarget)
            {
                _dir = _chasedTarget.transform.position - transform.position;
                Quaternion rot = Quaternion.LookRotation(_dir);
                var step = attackRotationSpeed * Time.deltaTime;
                transform.rotation = Quaternion.RotateTowards(transform.rotation, rot, step);
            }
        }
    }

    protected override IEnumerator Idle()
    {
        // Starts regeneration only if it is not already running, so re-entering Idle does not
        // stack coroutines.
        if (!hpRegen)
            StartCoroutine(HpRegen());

        _stateRunning = true;
        RemoveChasedPlayer();

        _animator.SetInteger("State", 0);
        float startTime = Time.time;
        float randomWaitTime = Random.Range(idleTime.x, idleTime.y);

        bool hasTarget = false;
        bool walkTime = false; // walk around idle timer
        _agent.updateRotation = true;
        SetAnimatorMoveSpeed(0f);
        while (alive && (!hasTarget && !walkTime))
        {
            if (!Passive)
            {
                // A vulnerable target is checked before players, so it wins when both are
                // available; a Passive creature never looks for either.
                if (HasChaseVulnerable(out Vulnerable chaseVulnerable))
                {
                    SetChasedVulnerable(chaseVulnerable);
                    hasTarget = true;
                }
                else if (HasChasePlayer(out PlayerNet chasePlayer))
                {

                    SetChasedPlayer(chasePlayer);
                    hasTarget = true;
                }
            }

            // The wander timer only fires while no target is found, so finding a target always
            // leads to Chase rather than Walk.
            if (!hasTarget && Time.time - startTime > randomWaitTime)
            {
                walkTime = true;
            }
            
            yield return waitIdle;
        }

        _stateRunning = false;
        if (alive)
        {
            if (hasTarget)
                SetState(State.Chase);
            if (walkTime)
                SetState(State.Walk);
        }
    }


    protected override IEnumerator RunAway()
    {
        _stateRunning = true;
        bool canAttack = false;
        _agent.isStopped = false;
        _agent.speed = chaseSpeed;
        _agent.updateRotation = false;

        _animator.SetBool("WalkBackwards", true);
        // The point lies runAwayDistance behind the current facing. Because facing is kept on the
        // target, this moves away from it: with 7, the creature aims 7 units straight back,
        // snapped to the terrain.
        Vector3 runAwayPoint = transform.position - transform.forward * runAwayDistance;
        destPoint = SpawnManager.Instance.GetTerrainPoint(runAwayPoint);
        _agent.SetDestination(destPoint);
        while (!canAttack)
        {
            if (!_agent.pathPending)
            {
                if (_hasChasedPlayer)
                {
                    // While the player stays within runAwayDetectDistance, the retreat is
                    // re-planned from the new position. Once the player is farther away, or no
                    // player is being chased, the creature goes back to shooting.
                    if (Vector3.Distance(_chasedTarget.position, transform.position) <= runAwayDetectDistance)
                    {
                        runAwayPoint = transform.position - transform.forward * runAwayDistance;
                        destPoint = SpawnManager.Instance.GetTerrainPoint(runAwayPoint);
                        _agent.SetDestination(destPoint);
                        yield return null;
                    }
                    else
                    {
                        canAttack = true;
                    }
                }
                else
                {
                    canAttack = true;
                }
            }

            yield return null;
        }

        _animator.SetBool("WalkBackwards", false);
        _stateRunning = false;
        SetState(State.SpecialAttack);
    }

    protected override IEnumerator SpecialAttack()
    {
        _stateRunning = true;
        _agent.isStopped = true;
        bool chase = false, runAway = false;
        _animator.SetInteger("State", 0);
        while (!chase && !runAway && _hasChasedTarget)
        {
            if (_hasChasedPlayer)
            {
                // Drops the player flag once its hp reaches 0, so the loop can end and fall
                // through to Idle.
                _hasChasedPlayer = _chasedPlayer.hp.Value > 0;
            }

            if (_hasChasedVulnerable)
            {
                _hasChasedVulnerable = _chasedVulnerable != null && _chasedVulnerable.hp.Value > 0;
            }

            float distance = Vector3.Distance(_chasedTarget.position, transform.position);

            // Defaults 2.5/15: a player at 2 m triggers RunAway, one at 15 m or more triggers
            // Chase, and anything between gets a shot.
            if (_hasChasedPlayer)
            {
                if (distance >= attackDetectDistance)
                {
                    chase = true;
                }
                else if (distance <= runAwayDetectDistance)
                {
                    runAway = true;
                }
                else
                {
                    // Each shot takes one attackPeriod, split around the trigger: with
                    // attackPeriod 2, it waits 1 s, fires the sound and trigger, then waits
                    // another 1 s. Distances are only checked again after both waits.
                    yield return new WaitForSeconds(attackPeriod / 2f);
                    SoundManager.Instance.PlayServerRpc(_attackSoundEvent, _soundEmitterTransform.position, false);
                    _animator.SetTrigger("SpecialAttack");
                    yield return new WaitForSeconds(attackPeriod / 2f);
                }
            }
            else if (_hasChasedVulnerable)
            {
                // Vulnerable targets never trigger RunAway; only their distance against
                // attackDetectDistance is checked.
                if (distance >= attackDetectDistance)
                {
                    chase = true;
                }
                else
                {
                    yield return new WaitForSeconds(attackPeriod / 2f);
                    SoundManager.Instance.PlayServerRpc(_attackSoundEvent, _soundEmitterTransform.position, false);
                    _animator.SetTrigger("SpecialAttack");
                    yield return new WaitForSeconds(attackPeriod / 2f);
                }
            }
        }

        _stateRunning = false;
        if (chase)
        {
            SetState(State.Chase);
        }
        else if (runAway)
        {
            SetState(State.RunAway);
        }
        else
        {
            SetState(State.Idle);
        }
    }


    protected override IEnumerator Chase()
    {
        _stateRunning = true;

        bool tired = false;
        bool canAttack = false;
        bool outOfRange = false;
        
        float chaseTime = 0f;

        _agent.updateRotation = true;
        _agent.isStopped = false;
        _agent.speed = chaseSpeed;
        // Falls back to spawnPoint when there is no target; that loop then exits at once and the
        // state goes to Idle.
        destPoint = _hasChasedTarget ? _chasedTarget.position : spawnPoint;
        destPoint = SpawnManager.Instance.GetTerrainPoint(destPoint);
        _agent.SetDestination(destPoint);
        _animator.SetInteger("State", 1);

        while (alive && (!canAttack && !tired && !outOfRange && _hasChasedTarget))
        {
            if (!_agent.pathPending)
            {
                float distance = Vector3.Distance(_chasedTarget.position, transform.position);
                // Inside the chase band (attackDetectDistance to chaseDetectDistance), the
                // destination follows the target's current position, projected onto terrain.
                if (distance >= attackDetectDistance && distance <= chaseDetectDistance)
                {
                    destPoint = _chasedTarget.position;
                    destPoint = SpawnManager.Instance.GetTerrainPoint(destPoint);
                    _agent.SetDestination(destPoint);
                    yield return null;
                }
                else if (distance < attackDetectDistance)
                {
                    canAttack = true;
                }
                else if (distance > chaseDetectDistance)
                {
                    outOfRange = true;
                }
            }

            yield return null;
            
            // Counts elapsed chase time; once it passes chaseTimeUntilTired, the loop ends in the
            // Tired state.
            chaseTime += Time.deltaTime;
            if (chaseTime > chaseTimeUntilTired)
            {
                tired = true;
                chaseTime = 0f;
            }
        }

        _stateRunning = false;
        if (alive)
        {
            if (canAttack)
                SetState(State.SpecialAttack);
            else if (tired)
                SetState(State.Tired);
            else if (outOfRange)
                SetState(State.Idle);
            else
                SetState(State.Idle);
        }
    }

    protected override IEnumerator Tired()
    {
        _stateRunning = true;
        // Drops the chased player so that Idle, entered when rested, starts a fresh target search.
        RemoveChasedPlayer();

        _animator.SetInteger("State", 0);
        float startTime = Time.time;
        float waitTime = tiredInactivityTime;
        bool nearPlayer = false;
        bool refreshed = false;
        while (alive && (!nearPlayer && !refreshed))
        {
            // Any player closer than attackDetectDistance cuts the rest short and goes straight to
            // SpecialAttack.
            if (GetNearestPlayer(out PlayerNet player, out float distance) && distance < attackDetectDistance)
            {
                nearPlayer = true;
            }
            else if (Time.time - startTime > waitTime)
            {
                refreshed = true;
            }

            SetAnimatorMoveSpeed(_agent.velocity.magnitude / chaseSpeed);

            yield return waitIdle;
        }

        _stateRunning = false;
        if (alive)
        {
            if (nearPlayer)
                SetState(State.SpecialAttack);
            else if (refreshed)
                SetState(State.Idle);
        }
    }


    protected override void OnAnim(string s)
    {
        base.OnAnim(s);

        if (s == "SpecialAttack")
        {
            // The animation event fires on every instance, but only the server launches the
            // projectile, so each shot is spawned once.
            if (!IsServer) return;
            SpawnProjectile();
        }
    }

    private void SpawnProjectile()
    {
        // Aims from the creature's root, not from projectileSpawnPos, toward the target plus
        // projectileTargetOffset.
        Quaternion rotation = Quaternion.LookRotation(_chasedTarget.transform.position + projectileTargetOffset - transform.position);

        CDEManager.Instance.LaunchProjectile(projectile, projectileSpawnPos.position, rotation);
    }
    
    private void OnDeath(State prvState, State state)
    {
        if (state == State.Death)
            MoveModelDownClientRpc();
    }

    [ClientRpc]
    private void MoveModelDownClientRpc()
    {
        // Sinks the model to local Y 0 over 2.1 s. SetLink ties the tween to this GameObject's
        // lifetime.
        model.DOLocalMoveY(0f, 2.1f).SetLink(gameObject);
    }
}
