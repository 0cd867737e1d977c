/*
 * Drives a passive creature through a state machine: OnState stops the running state coroutine and
 * starts the one matching CurrentState, and each coroutine calls SetState when it ends to hand off
 * to the next state. Idle waits a random time and then switches to Walk. Walk and RunAway both
 * pick a random reachable NavMesh point within a radius and move there, at walk or run speed. A
 * hit triggers RunAway, and WalkToSpecificPoint sends the agent to a given point at run speed.
 * _stateRunning records whether a state coroutine is active, so the next state change knows to
 * stop it.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.AI;
public class CreatureFriendly : CreatureBase
{
    [SerializeField]
    protected float runSpeed = 7f;
    [SerializeField]
    protected float runRadius = 7f;

    protected readonly int _apState = Animator.StringToHash("State");
    protected readonly int _apHit = Animator.StringToHash("Hit");

    protected override void OnHit()
    {
        base.OnHit();
        _animator.SetTrigger(_apHit);
        // A hit always restarts movement toward a fresh random point within runRadius at runSpeed.
        SetState(State.RunAway);
    }

    protected override void OnState()
    {
        base.OnState();
        if (debugLog)
            Debug.Log($"EnemyMelee.OnStateChanged {CurrentState}");
        // The previous coroutine is stopped only while it is still marked running, because
        // finished coroutines have already cleared _stateRunning.
        if (_stateRunning && _stateCoroutine != null)
            StopCoroutine(_stateCoroutine);
        switch (CurrentState)
        {
            case State.Idle:
                _stateCoroutine = StartCoroutine(Idle());
                break;
            case State.Walk:
                {
                    _stateCoroutine = StartCoroutine(MoveToPoint(walkSpeed, walkRadius));
                    break;
                }
            case State.RunAway:
                {
                    _stateCoroutine = StartCoroutine(MoveToPoint(runSpeed, runRadius));
                    break;
                }
            case State.WalkToSpecificPoint:
                {
                    _stateCoroutine = StartCoroutine(WalkToSpecificPoint());
                    break;
                }
            case State.Death:
                _stateCoroutine = StartCoroutine(Death());
                break;
            case State.Disappear:
                _stateCoroutine = StartCoroutine(Disappear());
                break;
        }
    }

    /// <summary>
    /// The canWalk value set here decides whether the Idle state that follows arrival will later
    /// move on to Walk.
    /// </summary>
    public override void WalkToSpecificPoint(Vector3 newSpecificPoint, bool canWalkAfterReachPoint = true)
    {
        canWalk = canWalkAfterReachPoint;
        _specificWalkPoint = newSpecificPoint;
        SetState(State.WalkToSpecificPoint);
    }

    protected virtual IEnumerator WalkToSpecificPoint()
    {
        _stateRunning = true;
        _agent.ResetPath();
        _agent.isStopped = false;
        // The literal "State" is the same parameter as _apState, and 1 is the moving value that
        // MoveToPoint also uses.
        _animator.SetInteger("State", 1);
        destPoint = _specificWalkPoint;
        _agent.SetDestination(destPoint);
        _agent.speed = runSpeed;
        bool reached = false;
        bool moving = false;
        while (alive && !reached)
        {
            if (!_agent.pathPending)
            {
                if (!moving)
                {
                    if (_agent.velocity.magnitude > 0)
                        moving = true;
                }
                // Arrival means the remaining distance is within stopping distance; the agent is
                // then stopped so it does not keep drifting.
                if (_agent.isOnNavMesh && _agent.remainingDistance <= _agent.stoppingDistance)
                {
                    reached = true; // need reached on movement stop
                    _agent.isStopped = true;
                    if (_agent.hasPath == false)
                        _agent.ResetPath();
                }
                // This gives a normalised speed: a velocity of 3.5 with a runSpeed of 7 sends 0.5
                // to the animator.
                SetAnimatorMoveSpeed(_agent.velocity.magnitude / runSpeed);
            }
            // On arrival the loop exits without yielding, so Idle is set in the same frame.
            if (!reached)
                yield return null;
        }
        _stateRunning = false;
        if (alive)
            SetState(State.Idle);
    }

    IEnumerator Idle()
    {
        if (hpRegen == false)
            StartCoroutine(HpRegen());
        _stateRunning = true;
        _animator.SetInteger(_apState, 0);
        var startTime = Time.time;
        // For example, an idleTime of (2, 5) gives a wait somewhere between 2 and 5 seconds.
        var randomWaitTime = Random.Range(idleTime.x, idleTime.y);
        bool walkTime = false;
        while (alive && !walkTime)
        {
            // With canWalk false, Idle loops until the creature dies or another state change stops
            // it.
            if (canWalk && Time.time - startTime > randomWaitTime)
            {
                walkTime = true;
            }
            SetAnimatorMoveSpeed(_agent.velocity.magnitude / walkSpeed);
            yield return waitIdle;
        }
        _stateRunning = false;
        if (alive && walkTime)
            SetState(State.Walk);
    }

    protected virtual IEnumerator MoveToPoint(float speed, float radius)
    {
        _stateRunning = true;
        _agent.ResetPath();
        _agent.isStopped = false;
        _agent.speed = speed;
        canWalk = true;
        _animator.SetInteger(_apState, 1);
        bool foundPath = false;
        NavMeshPath path = new();
        int breakCheck = 0;
        while (foundPath == false)
        {
            Vector2 rnd = Random.insideUnitCircle * radius;
            destPoint = transform.position + new Vector3(rnd.x, transform.position.y, rnd.y);
            // The random offset is replaced by the terrain point that SpawnManager returns for it.
            destPoint = SpawnManager.Instance.GetTerrainPoint(destPoint);
            // Candidates within 2 units of the creature are rejected, and so are paths that do not
            // reach the point completely.
            if (Vector3.Distance(transform.position, destPoint) > 2 && _agent.isOnNavMesh && _agent.CalculatePath(destPoint, path))
                if (path.status == NavMeshPathStatus.PathComplete)
                {
                    foundPath = true;
                }
            // At most 12 candidate points are tried; the check runs after each attempt, so a path
            // found on the last try is still kept.
            if (breakCheck++ > 10)
                break;
        }
        bool reached = false;
        bool moving = false;
        if (foundPath)
        {
            _agent.SetPath(path);
            while (alive && !reached)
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
                        reached = true; // need reached on movement stop
                        _agent.isStopped = true;
                        if (_agent.hasPath == false)
                            _agent.ResetPath();
                    }
                    // The speed is divided by walkSpeed even in RunAway, so the value exceeds 1
                    // when moving faster than walkSpeed.
                    SetAnimatorMoveSpeed(_agent.velocity.magnitude / walkSpeed);
                }
                if (!reached)
                    yield return null;
            }
        }
        _stateRunning = false;
        // If no path was found, the creature falls back to Idle, which can retry Walk later.
        if (alive && !foundPath)
        {
            if (debugLog)
                Debug.Log($"EnemyMelee.Walk Cant find a point");
            SetState(State.Idle);
        }
        if (alive & reached)
            SetState(State.Idle);
    }
}
