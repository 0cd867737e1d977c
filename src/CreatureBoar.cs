/*
 * Boar variant of the hostile creature that adds a charge. A chase that lasts too long against a
 * distant player becomes a dash through the player's position, at raised speed and acceleration,
 * with a visual effect toggled on clients by RPC. Every frame, Update checks whether the dashing
 * boar is close and fast enough to hit the player, at most once per dash. After the dash the boar
 * attacks if the player is in reach and otherwise chases again, which also switches the effect
 * off.
 */
using System.Collections;
using System.Collections.Generic;
using Unity.Collections;
using Unity.Netcode;
using DG.Tweening;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Localization;

public class CreatureBoar : CreatureHostile
{
    [Header("Special attack")]
    [SerializeField] private GameObject specialAttackParticles;
    [SerializeField] private float chaseTimeUntilSpecialAttack;
    [SerializeField] private float distanceToSpecialAttack = 5;
    [SerializeField] private float distanceDetectToSpecialAttackDamage = 2;
    [SerializeField] private float speedToSpecialAttackDamage = 7;
    [SerializeField] private float specialAttackAcceleration = 20;
    [SerializeField] private float specialAttackSpeedMultiplyer = 3;
    [SerializeField] private float maxSpecialAttackDistance = 3;
    private bool canTakeDamageFromSpecialAttack = false;


    private void Update()
    {
        // Keeps the base per-frame logic and adds the dash hit check.
        base.Update();
        CheckOnSpecialAttackDamage();
    }

    // Бег
    protected override IEnumerator Chase()
    {
        _stateRunning = true;
        bool reached = false;
        bool specialAttack = false;
        float chaseTime = 0;
        _agent.isStopped = false;
        _agent.speed = chaseSpeed;
        destPoint = _chasedTarget.position;
        destPoint = SpawnManager.Instance.GetTerrainPoint(destPoint);
        _agent.SetDestination(destPoint);

        // A dash effect still active from an earlier dash is switched off when a chase begins.
        if (specialAttackParticles.activeSelf) DisableSpecialAttackParticleClientRpc();

        _animator.SetInteger("State", 1);
        while (alive && !reached && !specialAttack && _hasChasedTarget)
        {
            // Nothing updates while the path is computing. Animator speed is the agent speed as a
            // fraction of chaseSpeed. The target is re-projected on each pass while it is farther
            // than attackDist; inside that range the chase ends as reached.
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

            // A dash is chosen once the chase has lasted longer than chaseTimeUntilSpecialAttack
            // and the chased player is still more than distanceToSpecialAttack away.
            if (_hasChasedPlayer && chaseTime > chaseTimeUntilSpecialAttack && Vector3.Distance(_chasedPlayer.transform.position, transform.position) > distanceToSpecialAttack)
            {
                specialAttack = true;
            }

            yield return null;
        }

        _stateRunning = false;

        if (alive)
        {
            if (reached) SetState(State.Attack);
            if (specialAttack && _hasChasedPlayer)
            {
                // The dash point mirrors the boar across the player, overshooting by the same
                // distance: a boar at (0,0,0) and a player at (4,0,4) give (8,0,8). If the
                // terrain-projected point is farther than maxSpecialAttackDistance, the boar turns
                // Tired instead of dashing.
                Vector3 newDestPoint = 2 * _chasedPlayer.transform.position - transform.position;
                destPoint = SpawnManager.Instance.GetTerrainPoint(newDestPoint);

                if(Vector3.Distance(destPoint, transform.position) > maxSpecialAttackDistance)
                {
                    SetState(State.Tired);
                }

                else SetState(State.SpecialAttack);
            }
        }
    }

    protected override IEnumerator SpecialAttack()
    {
        _stateRunning = true;
        // Arms the single hit this dash may deal; CheckOnSpecialAttackDamage clears it.
        canTakeDamageFromSpecialAttack = true;
        bool reached = false;

        // Звук атаки и vfx
        SoundManager.Instance.PlayServerRpc(_attackSoundEvent, _soundEmitterTransform.position);
        EnableSpecialAttackParticleClientRpc();

        // Установка анимации и скорости
        _animator.SetInteger("State", 1);
        // Dash speed is chaseSpeed times the multiplier, so 18 for a chaseSpeed of 6 with the
        // default 3. Acceleration is also raised and is not restored inside this coroutine.
        _agent.speed = chaseSpeed * specialAttackSpeedMultiplyer;
        _agent.acceleration = specialAttackAcceleration;

        // Определение точки куда будет дешить кабан
        Vector3 newDestPoint = 2 * _chasedPlayer.transform.position - transform.position;
        // Same mirrored point as in Chase, recomputed from the player's current position.
        destPoint = SpawnManager.Instance.GetTerrainPoint(newDestPoint);
        _agent.SetDestination(destPoint);

        // This loop ends when the agent comes within attackDist of destPoint, when the point
        // cannot be fully reached, or when the boar loses the chased player.
        while (!reached && _hasChasedPlayer)
        {
            if (!_agent.pathPending && _hasChasedPlayer)
            {
                // Dividing by chaseSpeed rather than the dash speed lets this value exceed 1
                // during the dash.
                SetAnimatorMoveSpeed(_agent.velocity.magnitude / chaseSpeed);
                if(Vector3.Distance(destPoint, transform.position) < attackDist || _agent.pathStatus != NavMeshPathStatus.PathComplete)
                {
                    reached = true;
                }
            }
            // The pass that sets reached does not yield, so the loop exits in the same frame.
            if (!reached) yield return null;
        }

        _stateRunning = false;

        // A player within attackDistMax after the dash is attacked. Otherwise the chase restarts,
        // and its start switches off the dash effect.
        if (_hasChasedPlayer && Vector3.Distance(_chasedPlayer.transform.position, transform.position) <= attackDistMax)
        {
            SetState(State.Attack);
        }

        else
        {
            SetState(State.Chase);
        }
    }

    [ClientRpc]
    private void EnableSpecialAttackParticleClientRpc()
    {
        specialAttackParticles.SetActive(true);
    }

    [ClientRpc]
    private void DisableSpecialAttackParticleClientRpc()
    {
        specialAttackParticles.SetActive(false);
    }

    private void CheckOnSpecialAttackDamage()
    {
        // Hits only during a dash, within distanceDetectToSpecialAttackDamage of the chased
        // player.
        if (CurrentState == State.SpecialAttack && _hasChasedPlayer && Vector3.Distance(_chasedPlayer.transform.position, transform.position) <= distanceDetectToSpecialAttackDamage)
        {
            // Speed is tested per axis, not as magnitude: a velocity of (5,0,5) is about 7.07 in
            // total, but no axis reaches the default 7, so there is no hit.
            if (Mathf.Abs(_agent.velocity.x) >= speedToSpecialAttackDamage || Mathf.Abs(_agent.velocity.z) >= speedToSpecialAttackDamage)
            {
                // The flag limits damage to one hit per dash.
                if (!canTakeDamageFromSpecialAttack) return;
                // Отнимаем хп у игрока + эффект сбивания с ног
                _chasedPlayer.HitClientRpc(attackPower, transform.position, attackDistMax, EffectsController.EffectType.Physical);

                // After the hit the effect is switched off for all clients.
                DisableSpecialAttackParticleClientRpc();
                canTakeDamageFromSpecialAttack = false;
            }
        }
    }
}
