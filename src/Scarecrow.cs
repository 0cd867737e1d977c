/*
 * Turns quest giver events into animator triggers. The server subscribes to the quest giver's
 * come, gone and talk events and forwards fixed trigger names through a ClientRpc so every client
 * plays the same animation.
 */
using Unity.Netcode;
using Unity.Netcode.Components;
using UnityEngine;

public class Scarecrow : NetworkBehaviour
{
    public QuestGiver questGiver;
    public Animator animator;
    public NetworkAnimator networkAnimator;

    /// <summary>
    /// True only on the server after subscribing; it lets OnNetworkDespawn skip unsubscribing where
    /// nothing was attached.
    /// </summary>
    private bool _init;
    
    private void Awake()
    {
        if (!NetworkManager.Singleton.IsServer) return;
        
        questGiver.onPlayerCome += OnPlayerCome;
        questGiver.onPlayerGone += OnPlayerGone;
        questGiver.onTalk += OnTalk;
        
        _init = true;
    }

    public override void OnNetworkDespawn()
    {
        base.OnNetworkDespawn();
        
        if (!_init) return;

        questGiver.onPlayerCome -= OnPlayerCome;
        questGiver.onPlayerGone -= OnPlayerGone;
        questGiver.onTalk -= OnTalk;
    }

    private void OnTalk(ulong clientId)
    {
        SetTriggerClientRpc("Talk");
    }
    
    private void OnPlayerCome(ulong clientId)
    {
        SetTriggerClientRpc("PlayerCome");
    }

    private void OnPlayerGone(ulong clientId)
    {
        SetTriggerClientRpc("PlayerGone");
    }

    /// <summary>
    /// Runs on all clients, including a host's local client, so each peer's animator fires the
    /// trigger named by the server.
    /// </summary>
    [ClientRpc]
    private void SetTriggerClientRpc(string s)
    {
        animator.SetTrigger(s);
    }
}
