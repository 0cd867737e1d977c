/*
 * Drives a paddock creature's movement coroutines on a NavMeshAgent, overriding the base walk
 * states. WalkToSpecificPoint runs toward a preset point at run speed. MoveToPoint picks a
 * destination, either a random paddock point when the animal is inside the paddock or a random
 * nearby point otherwise, then steers there each frame. Both coroutines set _stateRunning while
 * active and drive the animator's state and move-speed parameters. On finishing, each switches the
 * creature to Idle only if it is still alive, and EnableLink switches on the serialized link
 * mover.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Unity.Netcode;
using UnityEngine.AI;
using DG.Tweening;

public class CreaturePaddockAnimal : CreatureFriendly
{
    [SerializeField]
    private AgentLinkMover agentLinkMover;

    /// <summary>
    /// Loops once per frame until the stop condition below is met or the creature dies; velocity is
    /// divided by runSpeed, so an agent moving at full run speed feeds 1 to the animator.
    /// </summary>
    protected override IEnumerator WalkToSpecificPoint()
    {
        _stateRunning = true;
        _agent.ResetPath();
        _agent.isStopped = false;
        _animator.SetInteger(_apState, 1);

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
                    if (_agent.velocity.magnitude > 0f)
                        moving = true;
                }

                
                // Put animals that are waiting on wall tile to sleep, instead of infinite waiting in chicken coop
                if (Vector3.Distance(transform.position, destPoint) > 2f && _agent.isOnNavMesh && _agent.remainingDistance <= _agent.stoppingDistance)
                {
                    reached = true;
                    _agent.isStopped = true;
                    if (!_agent.hasPath)
                    {
                        _agent.ResetPath();
                    }
                }

                SetAnimatorMoveSpeed(_agent.velocity.magnitude / runSpeed);
            }
            // Yielding only while not reached lets the loop exit in the same frame the agent
            // stops, so Idle is set without an extra frame of delay.
            if (!reached)
                yield return null;
        }
        _stateRunning = false;
        if (alive)
            SetState(State.Idle);
    }

    /// <summary>
    /// The speed argument sets the agent's speed, while the animator's move speed is scaled by
    /// walkSpeed; when no reachable destination is found the coroutine ends without walking and
    /// sets Idle.
    /// </summary>
    protected override IEnumerator MoveToPoint(float speed, float radius)
    {
        _stateRunning = true;
        _agent.ResetPath();
        _agent.isStopped = false;
        _agent.speed = speed;
        canWalk = true;
        _animator.SetInteger(_apState, 1);

        bool foundPath = false;
        NavMeshPath path = new NavMeshPath();
        int attempts = 0;
        // For PaddockAnimals standard searching is not enough, because they search only around themselves, 
        //  using this method animal does not get a chance to get to different zone directly
        if (Paddock.Instance.IsAnimalInPaddock(this))
        {
            // Only one paddock point is tried: if it lies within 0.5 units or has no complete
            // path, foundPath stays false and the creature goes Idle.
            destPoint = Paddock.Instance.GetRandomPaddockWalkPoint();
            destPoint = SpawnManager.Instance.GetTerrainPoint(destPoint);

            if (Vector3.Distance(transform.position, destPoint) > 0.5f && _agent.isOnNavMesh && _agent.CalculatePath(destPoint, path) && path.status == NavMeshPathStatus.PathComplete)
            {
                foundPath = true;
            }
        }
        else
        {
            while (!foundPath)
            {
                Vector2 circle = Random.insideUnitCircle * radius;
                destPoint = transform.position + new Vector3(circle.x, transform.position.y, circle.y);
                destPoint = SpawnManager.Instance.GetTerrainPoint(destPoint);

                if (Vector3.Distance(transform.position, destPoint) > 2f && _agent.isOnNavMesh && _agent.CalculatePath(destPoint, path) && path.status == NavMeshPathStatus.PathComplete)
                {
                    foundPath = true;
                }

                // The check runs before the increment, so the body runs for attempts 0 through 11
                // and at most 12 random points are tried before giving up.
                if (attempts++ > 10)
                    break;
            }
        }

        bool reached = false;
        bool moving = false;
        if (foundPath)
        {
            while (alive && !reached)
            {
                // The path to the same destPoint is recalculated and reassigned on every frame of
                // the walk.
                _agent.CalculatePath(destPoint, path);
                _agent.SetPath(path);

                if (!_agent.pathPending)
                {
                    if (!moving)
                    {
                        if (_agent.velocity.magnitude > 0f)
                            moving = true;
                    }

                    if (_agent.isOnNavMesh && _agent.remainingDistance <= _agent.stoppingDistance) // No reaching into account
                    {
                        reached = true;
                        _agent.isStopped = true;
                        if (!_agent.hasPath) _agent.ResetPath();
                    }

                    SetAnimatorMoveSpeed(_agent.velocity.magnitude / walkSpeed);
                }
                if (!reached)
                    yield return null;
            }
        }
        _stateRunning = false;

        // Check alive as well
        if (alive && !foundPath)
        {
            if (debugLog) Debug.Log($"CreaturePaddockAnimal.Walk Cant find a point");
            SetState(State.Idle);
        }

        if (alive && reached)
        {
            SetState(State.Idle);
        }
    }

    /// <summary>
    /// Turns on the serialized AgentLinkMover, which must be assigned in the inspector.
    /// </summary>
    public void EnableLink()
    {
        agentLinkMover.enabled = true;
    }
}
