/*
 * Lights a wall torch over the network when a player uses it with the torch item, either as the
 * held item or as a tool. Both paths compare the item id with torchItemData and end in
 * LightUpServerRpc, which sets the networked isLightUp flag and asks CaveSpawnManager to check the
 * all-torches achievement. Each peer reacts to the flag through OnLightUp, which plays particles
 * and tweens the light.
 */
using DG.Tweening;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Serialization;

public class WallTorch : NetworkBehaviour
{
    private bool _debugLog = false;
    public NetworkVariable<bool> isLightUp;

    [SerializeField] private Interactive interactive;
    [SerializeField] Light pointLight;
    [SerializeField] float lightIntensity;
    [SerializeField] ParticleSystem particle;
    [SerializeField] private ParticleSystem burstParticle;
    [SerializeField] private NetworkVariable<Color> lightColor;
    [SerializeField] private ItemData torchItemData;

    private void Awake()
    {
        _debugLog = !DebugLog.Instance.logNothing && (DebugLog.Instance.logAll || DebugLog.Instance.wallTorch);
        if (interactive != null)
        {
            interactive.onInteract += Interact;
            interactive.onInteractTool += OnInteractTool;
        }


        // Both network variables are created here, before spawn, because OnNetworkSpawn subscribes
        // to isLightUp.
        isLightUp = new NetworkVariable<bool>(false);
        lightColor = new NetworkVariable<Color>();
    }

    public override void OnNetworkSpawn()
    {
        base.OnNetworkSpawn();

        isLightUp.OnValueChanged += OnLightUp;

        // OnValueChanged fires only on later changes, so the current value is applied once by
        // hand; a peer joining after the torch was lit sees it lit.
        OnLightUp(false, isLightUp.Value);
    }

    public override void OnNetworkDespawn()
    {
        base.OnNetworkDespawn();
        isLightUp.OnValueChanged -= OnLightUp;
        if (interactive != null)
        {
            interactive.onInteract -= Interact;
            interactive.onInteractTool -= OnInteractTool;
        }
    }

    /// <summary>
    /// The colour is tweened over one second on this peer only.
    /// </summary>
    void SetNewLightColor(Color newValue) => pointLight.DOColor(newValue, 1f);

    private void OnLightUp(bool prevValue, bool newValue)
    {
        LightUp(newValue);
    }

    private void OnInteractTool(ushort toolId)
    {
        if (_debugLog)
        {
            Debug.Log($"WallTorch.OnInteractTool {toolId}=={torchItemData.id}");   
        }
        // Any other tool id is dropped locally and never reaches the server.
        if (toolId == torchItemData.id)
        {
            OnInteractToolServerRpc(toolId);
        }
    }
    
    [ServerRpc(RequireOwnership = false)]
    private void OnInteractToolServerRpc(ushort toolId, ServerRpcParams serverRpcParams = default)
    {
        if (_debugLog)
        {
            Debug.Log($"WallTorch.OnInteractToolServerRpc {isLightUp}=={isLightUp.Value}");   
        }
        // The server rechecks the flag, so lighting an already lit torch with the tool does
        // nothing.
        if (!isLightUp.Value)
        {
            LightUpServerRpc();
        }
    }

    public void Interact(Interactive.Event e, ushort itemDataId, uint itemId)
    {
        if (e == Interactive.Event.UseDown && !isLightUp.Value && itemDataId == torchItemData.id)
        {
            LightUpServerRpc();
        }
    }

    [ServerRpc(RequireOwnership = false)]
    public void LightUpServerRpc()
    {
        if (_debugLog)
        {
            Debug.Log($"WallTorch.LightUpServerRpc isLightUp={isLightUp.Value}");   
        }
        isLightUp.Value = true;
        CaveSpawnManager.Instance.CheckAllTorchesAchievement();
    }

    public void SetNewColor(Color newColor)
    {
        SetNewLightColor(newColor);
    }

    public void LightUp(bool v)
    {
        if (v) //on
        {
            if (particle != null) particle.Play();
            if (burstParticle != null) burstParticle.Play();
            // From(0) restarts the intensity at zero, then tweens it to lightIntensity over 0.5
            // seconds, with OutBack briefly overshooting.
            DOTween.To(() => pointLight.intensity, x => pointLight.intensity = x, lightIntensity, 0.5f).From(0)
                .SetEase(Ease.OutBack);
            pointLight.gameObject.SetActive(true);
        }
        else //off
        {
            if (particle != null) particle.Stop();
            DOTween.To(() => pointLight.intensity, x => pointLight.intensity = x, 0, 0.5f).SetEase(Ease.OutBack);
            pointLight.gameObject.SetActive(false);
        }
    }
}
