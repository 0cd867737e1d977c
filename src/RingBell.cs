/*
 * Networked bell: a local UseDown interaction asks the server to ring it, and the server raises
 * the BellRing game event and tells every client to play the sound, the animation and a short
 * rotation punch on the metal core.
 */
using DG.Tweening;
using Unity.Netcode;
using UnityEngine;

public class RingBell : NetworkBehaviour {

    private Interactive interactive;
    private Animation anim;
    [SerializeField] private Transform metalCore; // object that we should punch rotation
    private Tween ringTween;

    private void Awake() {
        interactive = GetComponent<Interactive>();
        anim = GetComponentInChildren<Animation>();
    }

    public override void OnNetworkSpawn() {
        base.OnNetworkSpawn();
        // Subscribed on spawn and removed on despawn, so interaction sends RPCs only while the
        // object is networked.
        interactive.onInteract += Interact;
    }

    public override void OnNetworkDespawn() {
        base.OnNetworkDespawn();
        interactive.onInteract -= Interact;
    }

    [ServerRpc(RequireOwnership = false)]
    private void RingBellServerRpc() {
        Game.Instance.InvokeGameEvent(GameEvent.BellRing, 0, 1);
        RingBellClientRpc();
    }

    [ClientRpc]
    private void RingBellClientRpc() {
        SoundManager.Instance.Play(SoundEvent.RingBell, transform.position);
        anim.Play();
        // Finishing the previous punch first resets the core's rotation so rapid rings don't
        // stack; SetLink kills the tween when the object is destroyed.
        ringTween.Complete();
        ringTween = metalCore.DOPunchRotation(new Vector3(Random.Range(-10f, 10f), 0, Random.Range(-10f, 10f)), 0.15f, 10, 1).SetEase(Ease.InOutBack).SetLink(gameObject);
    }

    public void Interact(Interactive.Event e, ushort itemDataId, uint itemId) {
        if (e == Interactive.Event.UseDown) {
            RingBellServerRpc();
        }
    }

}
