/*
 * Controls a hostile creature on the server: while it attacks it turns toward the chased player,
 * and each frame it scales the move animation by chase speed. Only on the server, entering Death
 * tells clients to lower the model with a tween.
 */
using System.Linq.Expressions;
using DG.Tweening;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.AI;
public class CreatureHornet : CreatureHostile
{
    [SerializeField]
    private Transform model;
    public override void OnNetworkSpawn()
    {
        base.OnNetworkSpawn();
        if (!IsServer)
            return;
        // The same server check removes this handler in OnNetworkDespawn, so it is added once per
        // spawn.
        onState += OnDeath;
    }

    public override void OnNetworkDespawn()
    {
        base.OnNetworkDespawn();
        if (!IsServer)
            return;
        onState -= OnDeath;
    }

    protected override void Update()
    {
        if (!alive || !IsServer)
            return;
        LookAtTargetOnAttack();
        if (_hasChasedPlayer)
            SetAnimatorMoveSpeed(_agent.velocity.magnitude / chaseSpeed);
    }

    protected override void LookAtTargetOnAttack()
    {
        if (CurrentState == State.Attack || CurrentState == State.SpecialAttack)
        {
            if (_hasChasedPlayer)
            {
                _dir = _chasedPlayer.transform.position - transform.position;
                Quaternion rotation = Quaternion.LookRotation(_dir);
                // RotateTowards limits turning to attackRotationSpeed degrees per second; for
                // example, 180 with a deltaTime of 0.02 gives 3.6 degrees per frame.
                float step = attackRotationSpeed * Time.deltaTime;
                transform.rotation = Quaternion.RotateTowards(transform.rotation, rotation, step);
            }
        }
    }
    void OnDeath(State prvState, State state)
    {
        if (state == State.Death)
        {
            MoveModelDownClientRpc();
        }
    }
    [ClientRpc]
    private void MoveModelDownClientRpc()
    {
        // The model's local Y eases to 0 over 2.1 seconds, and SetLink kills the tween when
        // gameObject is destroyed.
        model.DOLocalMoveY(0, 2.1f).SetLink(gameObject);
    }
}
