/*
 * Drives a networked lever whose on/off state lives in a server-written network variable. A local
 * use-down press sends a server RPC that can only switch the lever on. The server sound and the
 * cave spawn manager follow each change, and an optional timer later switches it back off. Every
 * peer rotates the lever object whenever the variable changes.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Unity.Netcode;
using UnityEngine;


public class Lever : NetworkBehaviour
{
    bool _debugLog = false;
    public NetworkVariable<bool> state = new NetworkVariable<bool>(writePerm: NetworkVariableWritePermission.Server);
    public bool canChangeState = true;
    [SerializeField] float closeDelay = 5;
    public bool closeAfterDelay = false;
    public bool defaultState;
    
    [SerializeField] Interactive interactive;
    [SerializeField] float disabledRotation;
    [SerializeField] float enabledRotation;
    [SerializeField] Transform leverObject;
    Tween rotateTween;
    Coroutine closeCoroutine;
    /// <summary>
    /// Whether logging is on is settled once here from the shared debug settings, so later changes
    /// to those settings do not reach this lever.
    /// </summary>
    void Awake() {
        _debugLog = !DebugLog.Instance.logNothing && (DebugLog.Instance.logAll || DebugLog.Instance.caveLever);
    }

    public override void OnNetworkSpawn() {
        base.OnNetworkSpawn();
        if (IsServer) state.Value = defaultState;
        interactive.onInteract += Interact;
        state.OnValueChanged += OnLeverChanged;
        // OnValueChanged does not fire for the value already present at spawn, so the animation is
        // started once by hand to match the current state.
        OnLeverChanged(defaultState, state.Value);
    }
    public override void OnNetworkDespawn() {
        base.OnNetworkDespawn();
        interactive.onInteract -= Interact;
        state.OnValueChanged -= OnLeverChanged;
    }

    public void Interact(Interactive.Event e, ushort itemDataId, uint itemId) {
        if (_debugLog) Debug.Log($"Lever.Interact {e == Interactive.Event.UseDown},{canChangeState},{!state.Value}");
        // This check runs on the client and may use a stale value, so the server checks again
        // before it toggles.
        if (e == Interactive.Event.UseDown && canChangeState && !state.Value) {
            ToggleLeverServerRpc();
        }
    }
    [ServerRpc(RequireOwnership = false)]
    public void ToggleLeverServerRpc() {
        // Only off-to-on is accepted here; turning the lever off goes through SetLeverServerRpc.
        if (!canChangeState) return; 
        if (state.Value) return; 
        if (_debugLog) Debug.Log($"Lever.ToggleLeverServerRpc");
        state.Value = !state.Value;
        // The spawn manager is called only after the new value has been written.
        CaveSpawnManager.Instance.UpdateLeverStates();
        if (closeAfterDelay && state.Value) {
            CloseAfterDelay();
        }
        SoundManager.Instance.PlayServerRpc(SoundEvent.RockButton, transform.position);
    }
    [ServerRpc(RequireOwnership = false)]
    public void SetLeverServerRpc(bool newState, bool newCanChangeState, bool newCloseAfterDelay) {
        if (_debugLog) Debug.Log($"Lever.SetLeverServerRpc");
        if (newState != state.Value) {
            state.Value = newState;
            SoundManager.Instance.PlayServerRpc(SoundEvent.RockButton, transform.position);
        }
        canChangeState = newCanChangeState;
        closeAfterDelay = newCloseAfterDelay;
        if (closeAfterDelay) {
            CloseAfterDelay();
        } else {
            if (closeCoroutine != null) StopCoroutine(closeCoroutine);
        }
        CaveSpawnManager.Instance.UpdateLeverStates();
    }
    public void CloseAfterDelay() {
        // Restarting resets the countdown: with closeDelay 5, a second call at 3 s closes the
        // lever at 8 s, not 5 s.
        if (closeCoroutine != null) StopCoroutine(closeCoroutine);
        closeCoroutine = StartCoroutine(IECloseAfterDelay());

    }
    public IEnumerator IECloseAfterDelay() {

        yield return new WaitForSeconds(closeDelay);
        SetLeverServerRpc(false, true, true);
    }

    private void OnLeverChanged(bool prevValue, bool newValue) {
        PlayLeverAnimation();
    }

    private void PlayLeverAnimation() {
        rotateTween.Kill();
        // The target angle comes from the current synced value, not from the callback arguments.
        float r = state.Value ? enabledRotation : disabledRotation;
        rotateTween = leverObject.DOLocalRotate(new Vector3(r, 0, 0), 0.5f).SetEase(Ease.InOutBack);
    }

}
