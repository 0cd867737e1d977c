/*
 * Lets players harvest fruit from a plant by holding interact, after which the fruit regrows after
 * a fixed delay. The server owns the isGrown network variable and sets it on spawn, clears it on
 * harvest and restores it from a coroutine. Every peer reacts to isGrown by showing or hiding the
 * fruit object and enabling hold interaction. The harvest gives the sender a random amount split
 * into stacks no larger than the item's maxStack.
 */
using System.Collections;
using Unity.Netcode;
using UnityEngine;

public class FruitHarvest : NetworkBehaviour
{
    bool _debugLog;
    Interactive _interactive;
    [SerializeField] float _growTime = 300;
    [SerializeField] GameObject _fruitsGO;
    public NetworkVariable<bool> isGrown;
    [SerializeField] ItemData _fruitItemData;
    [SerializeField] byte _minHarvestAmountOverride = 2;
    [SerializeField] byte _maxHarvestAmountOverride = 5;
    [SerializeField] SoundEvent _collectSoundEvent;


    void Awake()
    {
        // logNothing overrides everything else, and logAll or the component's own flag turns
        // logging on.
        _debugLog = !DebugLog.Instance.logNothing && (DebugLog.Instance.logAll || DebugLog.Instance.fruitHarvest);
        _interactive = GetComponent<Interactive>();
    }

    public override void OnNetworkSpawn()
    {
        _interactive.onInteract += OnInteract;
        isGrown.OnValueChanged += OnIsGrownValueChanged;
        if (IsServer)
        {
            isGrown.Value = true;
        }
        // Called by hand so the visuals match the current value on spawn, including for clients
        // that join after a harvest.
        OnIsGrownValueChanged(false, isGrown.Value);
    }

    public override void OnNetworkDespawn()
    {
        _interactive.onInteract -= OnInteract;
        isGrown.OnValueChanged -= OnIsGrownValueChanged;
    }

    void OnInteract(Interactive.Event e, ushort dataId, uint itemId)
    {
        if (isGrown.Value)
        {
            if (e == Interactive.Event.UseHold)
            {
                InteractServerRpc();
            }
        }
    }

    [ServerRpc(RequireOwnership = false)]
    void InteractServerRpc(ServerRpcParams serverRpcParams = default)
    {
        if (_debugLog)
            Debug.Log($"FruitHarvest.InteractServerRpc isGrown={isGrown}");
        // Checked again on the server, because a client may send the request from an outdated
        // isGrown value.
        if (!isGrown.Value)
            return;

        ulong clientId = serverRpcParams.Receive.SenderClientId;
        if (!ContainerManager.Instance.GetPlayerContainer(clientId, out var playerContainer))
        {
            Debug.Log($"FruitHarvest.InteractServerRpc GetPlayerContainer clientId={clientId}");
            return;
        }

        // The integer Random.Range excludes its upper bound, so the +1 makes the range inclusive,
        // for example 2 to 5.
        int randomHarvestAmount = Random.Range(_minHarvestAmountOverride, _maxHarvestAmountOverride + 1);
        while (randomHarvestAmount > 0)
        {
            var item = new Item(_fruitItemData);
            // Splits the harvest into full stacks. With 5 fruit and maxStack 3, this adds a stack
            // of 3 and then a stack of 2.
            ushort amount = randomHarvestAmount <= _fruitItemData.maxStack ? (ushort)randomHarvestAmount : _fruitItemData.maxStack;
            item.amount = amount;
            randomHarvestAmount -= amount;
            playerContainer.AddNewItem(item, PlayerManager.Instance.GetPlayerDropPos(clientId));
        }

        SoundManager.Instance.PlayServerRpc(_collectSoundEvent, transform.position);

        isGrown.Value = false;
        // The coroutine runs only on the server, because only the ServerRpc starts it. It ends by
        // setting isGrown back to true.
        StartCoroutine(GrowC());
    }

    IEnumerator GrowC()
    {
        yield return new WaitForSeconds(_growTime);
        isGrown.Value = true;
        if (_debugLog)
            Debug.Log($"FruitHarvest.GrowC isGrown={isGrown}");
    }

    void OnIsGrownValueChanged(bool previousvalue, bool newvalue)
    {
        // The fruit mesh and hold interaction follow isGrown on every peer, so harvested plants
        // cannot be held again until they regrow.
        _fruitsGO.SetActive(newvalue);
        _interactive.IsHoldAvailable = newvalue;
    }
}
