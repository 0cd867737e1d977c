/*
 * Runs a networked dish-washing station. Three supply sources hold the water level and the counts
 * of stacked dirty mugs and plates, and their change callbacks drive the water mesh height, the
 * visible dish stack and whether the station can be used. Using it while water remains picks a
 * dish id, takes over the local player's camera and movement, and starts the minigame; MGCancel
 * undoes those steps. Washing happens on the server in WashDishServerRpc, which spends one unit of
 * water to give the sender one clean item. Handlers are hooked in Awake and OnNetworkSpawn and
 * unhooked in OnNetworkDespawn.
 */
using System;
using DG.Tweening;
using FMODUnity;
using Unity.Mathematics;
using Unity.Netcode;
using UnityEngine;

public class Dishwasher : NetworkBehaviour {
    private bool _debugLog;

    [SerializeField] private float waterMinPos = -1;
    [SerializeField] private float waterMaxPos;
    [SerializeField] private Transform waterMesh;
    [SerializeField] private Transform camTransform;

    [SerializeField] private SupplySource _ssWater;
    [SerializeField] private SupplySource _ssDirtyMugs;
    [SerializeField] private SupplySource _ssDirtyPlates;

    [SerializeField] private GameObject[] _dirtyMugs;
    [SerializeField] private GameObject[] _dirtyPlates;

    [SerializeField] private ItemData waterBucketItemData;
    [SerializeField] private ItemData dirtyMugItemData;
    [SerializeField] private ItemData dirtyPlateItemData;

    [SerializeField] private Interactive dishwasherInteractive;
    [SerializeField] private Interactive dirtyDishesStackInteractive;

    /// <summary>
    /// Cached local position of the water mesh. Only its y is rewritten on each level change, so x
    /// and z keep their starting values.
    /// </summary>
    private Vector3 _waterPos;

    private Furniture _furniture;

    private DishwasherMG _minigame;

    /// <summary>
    /// Set at the end of OnNetworkSpawn so that despawn only unhooks supply callbacks that were
    /// actually hooked.
    /// </summary>
    private bool _initialized;

    private void Awake() {
        this._debugLog = DebugLog.Instance.dishwasher;

        this._minigame = GetComponent<DishwasherMG>();
        this._furniture = GetComponent<Furniture>();

        this.dishwasherInteractive.onInteract += this.DishwasherInteract;

        this._waterPos = this.waterMesh.localPosition;
    }

    public override void OnNetworkSpawn() {
        base.OnNetworkSpawn();

        // Each handler is also called once with a previous value of 0 so the visuals match the
        // current value at spawn. For water, a nonzero level therefore also plays the fill sound
        // and, on the server, raises the fill event.
        this._ssWater.value.OnValueChanged += this.OnWaterValueChanged;
        this.OnWaterValueChanged(0, this._ssWater.value.Value);

        this._ssDirtyMugs.value.OnValueChanged += this.OnDirtyMugsValueChanged;
        this.OnDirtyMugsValueChanged(0, this._ssDirtyMugs.value.Value);

        this._ssDirtyPlates.value.OnValueChanged += this.OnDirtyPlatesValueChanged;
        this.OnDirtyPlatesValueChanged(0, this._ssDirtyPlates.value.Value);

        this._initialized = true;
    }

    public override void OnNetworkDespawn() {
        base.OnNetworkDespawn();

        this.dishwasherInteractive.onInteract -= this.DishwasherInteract;

        if (!this._initialized)
            return;
        
        this._ssWater.value.OnValueChanged -= this.OnWaterValueChanged;
        this._ssDirtyMugs.value.OnValueChanged -= this.OnDirtyMugsValueChanged;
        this._ssDirtyPlates.value.OnValueChanged -= this.OnDirtyPlatesValueChanged;
    }

    private void OnWaterValueChanged(ushort previousValue, ushort newValue) {
        // UseUp interaction stays enabled only while the tank holds water.
        var isInteractive = this._ssWater.value.Value > 0;
        this.dishwasherInteractive.SetInteractParams(Interactive.Event.UseUp, isInteractive);

        if (newValue > previousValue) {
            SoundManager.Instance.Play(SoundEvent.DishwasherFill, transform.position);
        }

        // Maps the level onto the mesh height. For example, with min -1, max 0, a maxValue of 10
        // and a level of 5, t is 0.5 and y becomes -0.5. The 1f forces float division.
        this._waterPos.y = Mathf.Lerp(this.waterMinPos, this.waterMaxPos, newValue * 1f / this._ssWater.maxValue);

        this.waterMesh.DOLocalMove(this._waterPos, 0.3f).SetLink(this.gameObject);

        // Only the server raises the fill game event, and only when the level rose.
        if (!this.IsServer || !(newValue > previousValue))
            return;
        Game.Instance.InvokeGameEvent(GameEvent.DishwasherFill, 1, 1);
    }
    
    private void OnDirtyMugsValueChanged(ushort previousvalue, ushort newvalue) {
        // Shows the first N mug objects, where N is the stacked count. With a count of 2 and four
        // objects, indices 0 and 1 are active; a count above the array length shows them all.
        for (var i = 0; i < this._dirtyMugs.Length; i++) {
            this._dirtyMugs[i].SetActive(i < this._ssDirtyMugs.value.Value);
        }
    }
    
    private void OnDirtyPlatesValueChanged(ushort previousvalue, ushort newvalue) {
        for (var i = 0; i < this._dirtyPlates.Length; i++) {
            this._dirtyPlates[i].SetActive(i < this._ssDirtyPlates.value.Value);
        }
    }

    public void DishwasherInteract(Interactive.Event e, ushort itemDataId, uint itemId) {
        if (this._debugLog)
            Debug.Log("Dishwasher.DishwasherInteract " + e + ", itemDataId=" + itemDataId + ", itemId=" + itemId);

        if (e != Interactive.Event.UseUp || this._ssWater.value.Value <= 0)
            return;
        
        this.MGStart();
    }

    /// <summary>
    /// Returns the data id of the first inventory item that is a container with a clean form and a
    /// positive amount. Otherwise it falls back to the mug stack, then the plate stack, and returns
    /// 0 when nothing can be washed.
    /// </summary>
    public ushort GetFirstDirtyDishItemDataId() {

        ushort itemDataId = 0;
        var playerInventory = PlayerInventory.Instance.inventory;

        foreach (var item in playerInventory.items) {

            if (!ItemManager.Instance.GetItemData(item.dataId, out var itemData)) {
                Debug.Log("Dishwasher.GetFirstDirtyDishItemId no itemData with id=" + item.dataId);
                continue;
            }

            var containerClean = itemData.type == ItemData.Type.Container && itemData.containerClean != null;

            if (!containerClean)
                continue;

            if (playerInventory.GetItemAmount(itemData.id) < 1)
                continue;

            var temp = new Item(itemData.containerClean);

            itemDataId = itemData.id;

            break;
        }

        if (itemDataId == 0) {
            if (this._ssDirtyMugs.value.Value > 0)
                itemDataId = this.dirtyMugItemData.id;
            else if (this._ssDirtyPlates.value.Value > 0)
                itemDataId = this.dirtyPlateItemData.id;
        }

        return itemDataId;
    }

    private void MGStart() {

        var itemDataId = GetFirstDirtyDishItemDataId();

        // With no dish to wash, nothing is taken over and the player keeps control.
        if (itemDataId == 0)
            return;

        // Registers MGCancel as the inventory's exit callback, then moves the camera to the
        // dishwasher view and freezes movement.
        PlayerInventory.Instance.SetMinigame(this.MGCancel);

        PlayerCamera.Instance.SetTransform(this.camTransform);
        PlayerCamera.Instance.enabled = false;

        PlayerMovement.Instance.canMove = false;

        this._minigame.OnMinigameStart(itemDataId);
    }

    public void MGCancel() {
        if (this._debugLog)
            Debug.Log("Dishwasher.MGCancel");

        PlayerCamera.Instance.UnsetTransform();
        PlayerCamera.Instance.enabled = true;

        PlayerMovement.Instance.canMove = true;
        PlayerInventory.Instance.SetState(PlayerInventory.State.Play);

        this._minigame.OnMinigameEnd();
    }

    [ServerRpc(RequireOwnership = false)]
    public void WashDishServerRpc(ushort itemDataId = 0, ServerRpcParams serverRpcParams = new()) {

        var clientId = serverRpcParams.Receive.SenderClientId;

        if (!ContainerManager.Instance.GetPlayerContainer(clientId, out var _container)) {

            Debug.Log("Dishwasher.WashDishServerRpc GetPlayerContainer clientId=" + clientId);

            return;
        }

        if (this._ssWater.value.Value == 0)
            return;

        // Zero means no dish was chosen. Ids without a clean form are rejected too.
        if (itemDataId == 0)
            return;

        if (!ItemManager.Instance.GetItemData(itemDataId, out var itemData))
            return;

        if (itemData.containerClean == null)
            return;

        foreach (var item in _container.items) {

            if (item.dataId != itemDataId)
                continue;

            var success = _container.RemoveItemAmount(item.id, 1);

            if (!success)
                continue;
            
            this._ssWater.value.Value--;

            var item2 = new Item(itemData.containerClean);
            item2.amount = 1;

            _container.AddNewItem(item2, PlayerManager.Instance.GetPlayerDropPos(clientId));

            Game.Instance.InvokeGameEvent(GameEvent.ItemTransformed, item2.dataId, 1);
            Game.Instance.InvokeGameEvent(GameEvent.DishwasherWash, item2.dataId, 1);

            return;
        }

        // If the container held no matching item, one dish comes from the stacks instead, whatever
        // itemDataId named. Mugs are used while any remain, otherwise plates, and each costs one
        // water.
        if (this._ssDirtyMugs.value.Value > 0) {
            if (this._ssWater.value.Value > 0) {

                this._ssWater.value.Value--;
                this._ssDirtyMugs.value.Value--;

                var item3 = new Item(this.dirtyMugItemData.containerClean);
                item3.amount = 1;

                _container.AddNewItem(item3, PlayerManager.Instance.GetPlayerDropPos(clientId));

                Game.Instance.InvokeGameEvent(GameEvent.ItemTransformed, item3.dataId, 1);
                Game.Instance.InvokeGameEvent(GameEvent.DishwasherWash, item3.dataId, 1);
            }
        }
        else {
            if (this._ssDirtyPlates.value.Value > 0) {
                if (this._ssWater.value.Value > 0) {

                    this._ssWater.value.Value--;
                    this._ssDirtyPlates.value.Value--;

                    var item4 = new Item(this.dirtyPlateItemData.containerClean);
                    item4.amount = 1;

                    _container.AddNewItem(item4, PlayerManager.Instance.GetPlayerDropPos(clientId));

                    Game.Instance.InvokeGameEvent(GameEvent.ItemTransformed, item4.dataId, 1);
                    Game.Instance.InvokeGameEvent(GameEvent.DishwasherWash, item4.dataId, 1);
                }
            }
        }
    }

    public ushort GetWaterLevel() {
        return this._ssWater.value.Value;
    }
}
