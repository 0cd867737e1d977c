/*
 * Bear variant of the hostile creature. Its Attack coroutine repeats random attack animations
 * while the chased player stays in reach. An animation event named SpecialAttack triggers a ground
 * slam, and on the server the slam damages and stuns every player within a radius.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Unity.Collections;
using Unity.Netcode;
using DG.Tweening;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Localization;

public class CreatureBear : CreatureHostile
{
    [Header("Special attack")]
    [SerializeField] private ParticleSystem specialAttackParticle;
    [SerializeField] private float specialAttackRadius = 2.5f;
    [SerializeField] private float specialAttackStunDuration = 1;
    [Range(0, 100)]
    [SerializeField] private int specialAttackStunPercent = 90;

    [SerializeField] private bool drawSpecialAttackRange = false;
    [SerializeField] private SoundEvent _earthquakeSoundEvent;


    // Атака
    protected override IEnumerator Attack()
    {
        _stateRunning = true;
        _animator.SetInteger("State", 0);

        // Loops while a player is chased and within attackDistMax, with one attack per
        // attackPeriod.
        while (_hasChasedPlayer && Vector3.Distance(_chasedPlayer.transform.position, transform.position) <= attackDistMax)
        {
            SetAnimatorMoveSpeed(0);

            // The integer Range excludes its maximum, hence the +1: with three animations the
            // index is 1, 2 or 3.
            int animIndex = UnityEngine.Random.Range(1, attackAnimationsAmount + 1);
            _networkAnimator.SetTrigger("Attack " + animIndex);

            SoundManager.Instance.PlayServerRpc(_attackSoundEvent, _soundEmitterTransform.position);

            yield return new WaitForSeconds(attackPeriod);
        }

        _stateRunning = false;
        // If the player left the range, the chase restarts, with destPoint taken from the local
        // PlayerMovement instance rather than from the chased player. When no player is chased, no
        // new state is set here.
        if (_hasChasedPlayer && Vector3.Distance(_chasedPlayer.transform.position, transform.position) > attackDistMax)
        {
            destPoint = PlayerMovement.Instance.transform.position;
            SetState(State.Chase);
        }
    }

    protected override void OnAnim(string s)
    {
        base.OnAnim(s);

        if (s == "SpecialAttack")
        {
            // The particle plays on every instance that receives the event; damage and stun are
            // applied only on the server.
            specialAttackParticle.Play();

            if (!IsServer) return;

            foreach (KeyValuePair<ulong, PlayerNet> p in PlayerManager.Instance.players)
            {
                if (Vector3.Distance(p.Value.transform.position, transform.position) <= specialAttackRadius)
                {
                    p.Value.HitClientRpc(attackPower, transform.position, specialAttackRadius, EffectsController.EffectType.Physical);
                    p.Value.GetComponent<EffectsController>().AddEffectServerRpc(EffectsController.EffectType.Stun, specialAttackStunDuration, specialAttackStunPercent);
                }
            }

            // The shake range is twice the damage radius, so 5 units for the default 2.5.
            ShakeManager.Instance.InvokeShake(transform.position, specialAttackRadius * 2);
            SoundManager.Instance.PlayServerRpc(_earthquakeSoundEvent, _soundEmitterTransform.position);
        }
    }

    private void OnDrawGizmosSelected()
    {
        if (!drawSpecialAttackRange) return;

        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(transform.position, specialAttackRadius);
    }
}
