using DG.Tweening;
using Unity.Netcode;
using UnityEngine;

#if UNITY_EDITOR
using UnityEditor;

#endif

public class TavernStateTablet : NetworkBehaviour
{
    [SerializeField] Animator animator;
    private Interactive interactive;
    [SerializeField] AnimListener animListener;
    [SerializeField] ParticleSystem hitParticles;
    
    private void Awake()
    {
        interactive = GetComponent<Interactive>();
        interactive.onInteract += Interact;
        animListener.onAnim += PlayParticles;
    }

    private void Start()
    {
        GameStatus.Instance.isTavernOpen.OnValueChanged += OnTabletFlip;
    }

    public override void OnNetworkSpawn()
    {
        base.OnNetworkSpawn();
        OnTabletFlip(GameStatus.Instance.isTavernOpen.Value, GameStatus.Instance.isTavernOpen.Value);
    }

    [ServerRpc(RequireOwnership = false)]
    public void FlipTableServerRpc()
    {
        var newValue = !GameStatus.Instance.isTavernOpen.Value;
        GameStatus.Instance.isTavernOpen.Value = newValue;
        CustomersManager.Instance.canSpawnCutomers = newValue;
        Game.Instance.InvokeGameEvent(GameEvent.TavernStatus, 2u, (newValue ? 1 : 2));
    }

    void OnTabletFlip(bool prevValue, bool newValue)
    {
        var flip = newValue ? 1 : 0;
        animator.SetInteger("State", flip);
        SoundManager.Instance.Play(SoundEvent.OpenCloseSign, transform.position);
    }

    public void PlayParticles(string value)
    {
        hitParticles.Play();
    }

    public void Interact(Interactive.Event e, ushort itemDataId, uint itemId)
    {
        if (e == Interactive.Event.UseUp)
        {
            FlipTableServerRpc();
        }
    }
    
    public override void OnNetworkDespawn()
    {
        base.OnNetworkDespawn();
        interactive.onInteract -= Interact;
        animListener.onAnim -= PlayParticles;
        GameStatus.Instance.isTavernOpen.OnValueChanged -= OnTabletFlip;
    }
}
