/*
 * Keeps the networked state of one placed piece of furniture: its id, wear, breakage, and whether
 * it may be picked back up. On spawn it registers with FurnitureManager, and on the server it
 * listens to the contents of its cooking devices, item places, shelves, supply sources, container
 * and lab device. Through those listeners isRemoveAvailable stays true only while the piece is
 * unbroken and all of those parts are empty. A RemoveHold interaction sends CollectServerRpc,
 * which turns the furniture back into an item in the player's container and despawns it. Use wears
 * reliability down, CheckBreak may break the piece by activating break points, and fixing every
 * active point repairs it, while GetSavedDevice and SetSavedDevice move this state and its parts'
 * state to and from a SavedDevice.
 */
using System;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

public class Furniture : NetworkBehaviour {
    /// <summary>
    /// Set once in Awake from the DebugLog flags; logNothing wins over both logAll and the per-area
    /// furniture flag.
    /// </summary>
    private bool _debugLog;
    public ItemData itemData;
    [SerializeField] private Interactive interactive;
    private bool _hasInteractive;
    /// <summary>
    /// Save id for this piece, written only by the server (for example from SetSavedDevice);
    /// OnNetworkDespawn uses it as the key to remove the piece from FurnitureManager.
    /// </summary>
    [NonSerialized] public NetworkVariable<ushort> id = new (0, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);
    /// <summary>
    /// Plain field, not synced; it is only recorded into and restored from the save here.
    /// </summary>
    public ushort placeId;
    /// <summary>
    /// Server-computed flag that decides whether the RemoveHold action is offered and whether
    /// CollectServerRpc goes ahead; CheckRemoveAvailability refreshes it.
    /// </summary>
    [NonSerialized] public NetworkVariable<bool> isRemoveAvailable = new (default, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);
    /// <summary>
    /// When set, the server neither subscribes to the parts' changes nor runs
    /// CheckRemoveAvailability itself, so isRemoveAvailable keeps whatever value is written from
    /// outside this class.
    /// </summary>
    [SerializeField] private bool _manualRemoveAvailabilityCheck;
    /// <summary>
    /// True only when itemData.durability is above zero; every wear, break, fix and repair method
    /// returns at once while it is false.
    /// </summary>
    [NonSerialized] public bool canBeBroken;
    [NonSerialized] public NetworkVariable<bool> isBroken = new (default, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);
    /// <summary>
    /// Current wear level, from 0 up to reliabilityMax; starts at 100, but loaded data and DmgByUse
    /// change it.
    /// </summary>
    [NonSerialized] public NetworkVariable<ushort> reliability = new (100, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);
    /// <summary>
    /// Replaced by itemData.durability on spawn for breakable items, so the 100 default remains
    /// only on items that cannot break.
    /// </summary>
    [NonSerialized] public ushort reliabilityMax = 100;
    /// <summary>
    /// Amount DmgByUse removes per call; overwritten from itemData.durabilityPerHit for breakable
    /// items.
    /// </summary>
    private ushort _reliabilityRemovePerUse = 1;
    /// <summary>
    /// How much the repaired reliability target drops per repair; overwritten from
    /// itemData.durabilityDecreasePerRepair for breakable items.
    /// </summary>
    [SerializeField] private ushort _reliabilityDecreasePerRepair = 5;
    /// <summary>
    /// Number of repairs so far; it deepens the drop in Repair and is carried onto the item when
    /// the piece is collected.
    /// </summary>
    public byte repairCount;
    [SerializeField] private BreakPoint[] _breakPoints;
    /// <summary>
    /// Upper bound on how many break points one Break call activates; the effective bound is the
    /// smaller of this and the number of break points.
    /// </summary>
    [SerializeField] private byte _activeBreakPointMaxCount = 3;
    /// <summary>
    /// Break points still waiting to be fixed: Break sets it and OnBpFix counts it down. It is
    /// neither synced nor saved.
    /// </summary>
    private int _activeBreakPointCount;
    public Action onRemove;
    /// <summary>
    /// Invoked near the end of Break, after the break points and isBroken have been set.
    /// </summary>
    public Action onBreak;

    public bool manualRegister;

    /// <summary>
    /// Raised in Awake and cleared only as the last step of OnNetworkSpawn, so it is true for the
    /// whole spawn setup.
    /// </summary>
    [NonSerialized] public bool isSpawning;

    [Header("To serialize")]
    public CookingDevice[] cookingDevices;
    /// <summary>
    /// The part arrays are walked by index in saving, loading, resetting and the availability
    /// check. GetSavedDevice writes its arrays in this order and SetSavedDevice reads them back in
    /// it, so reordering parts in the prefab would pair saved data with the wrong part.
    /// </summary>
    public ItemPlace[] itemPlaces;
    public ItemShelf[] itemShelves;
    public SupplySource[] supplySources;

    /// <summary>
    /// Optional single parts; a null reference makes every method skip that part.
    /// </summary>
    public ContainerNet container;
    public Jukebox jukebox;
    public LabDevice labDevice;
    public Dishwasher Dishwasher;

    /// <summary>
    /// Hooks the interaction and break point events before spawn, so they are live as soon as the
    /// object exists; OnNetworkDespawn removes them.
    /// </summary>
    private void Awake () {
        _debugLog = !DebugLog.Instance.logNothing && (DebugLog.Instance.logAll || DebugLog.Instance.furniture);
        isSpawning = true;
        _hasInteractive = interactive != null;
        if (_hasInteractive) {
            interactive.onInteract += Interact;
        }
        foreach (var bp in _breakPoints) {
            bp.onFix += OnBpFix;
        }
    }

    /// <summary>
    /// Order matters here: the manager learns of the piece first, breakable values are read from
    /// itemData before any server-side Break uses them, and the availability check runs only after
    /// every listener is attached.
    /// </summary>
    public override void OnNetworkSpawn () {
        base.OnNetworkSpawn();
        
        isRemoveAvailable.OnValueChanged += OnRemoveAvailableChange;
        FurnitureManager.Instance.Add(this);
        FurnitureManager.Instance.forbidClientsRemoveFurniture.OnValueChanged += OnForbidClientsRemoveFurnitureChanged;

        canBeBroken = itemData.durability > 0;
        if (canBeBroken) {
            reliabilityMax = itemData.durability;
            _reliabilityDecreasePerRepair = itemData.durabilityDecreasePerRepair;
            _reliabilityRemovePerUse = itemData.durabilityPerHit;
            if (IsServer) {
                // isBroken may already be true from loaded data. Active break points are not part
                // of the save, so Break picks a fresh set.
                if (isBroken.Value) {
                    Break();
                }
            }
        }

        // Only the server watches the parts, because only it may write isRemoveAvailable; clients
        // receive the result through the NetworkVariable.
        if (!_manualRemoveAvailabilityCheck && IsServer) {
            if (cookingDevices.Length > 0) {
                for (int i = 0; i < cookingDevices.Length; i++) {
                    cookingDevices[i].state.OnValueChanged += OnCookingDeviceState;
                    cookingDevices[i].items.OnListChanged += OnCookingDeviceItems;
                }
            }
            if (itemPlaces.Length > 0) {
                for (int i = 0; i < itemPlaces.Length; i++) {
                    itemPlaces[i].item.OnValueChanged += OnItemPlaceItem;
                }
            }
            if (itemShelves.Length > 0) {
                for (int i = 0; i < itemShelves.Length; i++) {
                    itemShelves[i].currentCount.OnValueChanged += OnItemShelveCount;
                }
            }
            if (supplySources.Length > 0) {
                for (int i = 0; i < supplySources.Length; i++) {
                    supplySources[i].value.OnValueChanged += OnSupplySourceValue; 
                }
            }
            if (container != null) {
                container.items.OnListChanged += OnContainerItems;
            }
            if (labDevice != null) {
                labDevice.ingredientDataIds.OnListChanged += OnLabItems;
            }
            
            CheckRemoveAvailability();
        }

        // The value a peer already has at spawn does not raise OnValueChanged, so it is pushed to
        // the Interactive by hand; the handler ignores its first argument.
        OnRemoveAvailableChange(false, isRemoveAvailable.Value);

        isSpawning = false;
    }

    /// <summary>
    /// Mirrors OnNetworkSpawn, including the server-only part listeners, and removes the manager
    /// entry by id.
    /// </summary>
    public override void OnNetworkDespawn () {
        base.OnNetworkDespawn();
        
        FurnitureManager.Instance.Remove(id.Value);
        FurnitureManager.Instance.forbidClientsRemoveFurniture.OnValueChanged -= OnForbidClientsRemoveFurnitureChanged;
        if (_hasInteractive) {
            interactive.onInteract -= Interact;
        }
        foreach (var bp in _breakPoints) {
            bp.onFix -= OnBpFix;
        }
        
        isRemoveAvailable.OnValueChanged -= OnRemoveAvailableChange;
        if (!_manualRemoveAvailabilityCheck && IsServer) {
            if (cookingDevices.Length > 0) {
                for (int i = 0; i < cookingDevices.Length; i++) {
                    cookingDevices[i].state.OnValueChanged -= OnCookingDeviceState;
                    cookingDevices[i].items.OnListChanged -= OnCookingDeviceItems;
                }
            }
            if (itemPlaces.Length > 0) {
                for (int i = 0; i < itemPlaces.Length; i++) {
                    itemPlaces[i].item.OnValueChanged -= OnItemPlaceItem;
                }
            }
            if (itemShelves.Length > 0) {
                for (int i = 0; i < itemShelves.Length; i++) {
                    itemShelves[i].currentCount.OnValueChanged -= OnItemShelveCount;
                }
            }
            if (supplySources.Length > 0) {
                for (int i = 0; i < supplySources.Length; i++) {
                    supplySources[i].value.OnValueChanged -= OnSupplySourceValue; 
                }
            }
            if (container != null) {
                container.items.OnListChanged -= OnContainerItems;
            }
            if (labDevice != null) {
                labDevice.ingredientDataIds.OnListChanged -= OnLabItems;
            }
        }
    }

    /// <summary>
    /// Reports whether the piece has part state worth saving: a cooking device with a non-zero
    /// state, an item place holding an item id above zero, a supply source above zero, or merely
    /// having any shelf, a container, a jukebox or a lab device. Furniture with none of these
    /// returns false.
    /// </summary>
    public bool HaveSavedDevice () {
        if (_debugLog) Debug.Log($"Furniture.HaveSavedDevice {id.Value}", this);
        
        if (cookingDevices.Length > 0) {
            for (int i = 0; i < cookingDevices.Length; i++) {
                if (cookingDevices[i].state.Value > 0) {
                    return true;
                }
            }
        }
        if (itemPlaces.Length > 0) {
            for (int i = 0; i < itemPlaces.Length; i++) {
                if (itemPlaces[i].item.Value.id > 0) {
                    return true;
                }
            }
        }
        if (itemShelves.Length > 0) {
            return true;
        }
        if (supplySources.Length > 0) {
            for (int i = 0; i < supplySources.Length; i++) {
                if (supplySources[i].value.Value > 0) {
                    return true;
                }
            }
        }
        if (container != null) {
            return true;
        }
        if (jukebox != null) {
            return true;
        }
        if (labDevice != null) {
            return true;
        }

        return false;
    }
    
    /// <summary>
    /// Builds a snapshot for saving: identity, transform, wear, and one entry per part in the same
    /// index order as the part arrays. A part array in the result stays null when the furniture has
    /// no part of that kind.
    /// </summary>
    public SavedDevice GetSavedDevice () {
        var savedDevice = new SavedDevice();
        if (_debugLog) Debug.Log($"Furniture.GetSavedDevice {id.Value}", this);
        
        savedDevice.id = id.Value;
        savedDevice.itemDataId = itemData.id;
        savedDevice.placeId = placeId;
        savedDevice.position = transform.position;
        savedDevice.rotation = transform.rotation;
        savedDevice.reliability = reliability.Value;
        savedDevice.isBroken = isBroken.Value;
        savedDevice.repairCount = repairCount;
        
        if (cookingDevices.Length > 0) {
            savedDevice.cookingDevices = new SavedDevice.CookingDevice[cookingDevices.Length];
            for (int i = 0; i < cookingDevices.Length; i++) {
                var d = cookingDevices[i];
                var savedCookingDevice = new SavedDevice.CookingDevice {
                    currentRecipeId = d.currentRecipeId.Value,
                    itemAmount = d.itemAmount.Value,
                    progress = d.progress.Value,
                    items = d.items.ToList().ToArray(),
                    state = d.state.Value,
                    cookingStage = d.cookingStage.Value
                };
                savedDevice.cookingDevices[i] = savedCookingDevice;
                if (_debugLog) {
                    Debug.Log($"- CookingDevice currentRecipeId={savedCookingDevice.currentRecipeId}, itemAmount={savedCookingDevice.itemAmount}, progress={savedCookingDevice.progress}, state={savedCookingDevice.state}");
                    foreach (var item in d.items) {
                        Debug.Log($"-- Item {item}");
                    }
                }
            }
        }
        if (itemPlaces.Length > 0) {
            savedDevice.itemPlaces = new SavedDevice.ItemPlace[itemPlaces.Length];
            for (int i = 0; i < itemPlaces.Length; i++) {
                var d = itemPlaces[i];
                var savedItemPlace = new SavedDevice.ItemPlace {
                    item = d.item.Value
                };
                savedDevice.itemPlaces[i] = savedItemPlace;
                if (_debugLog) {
                    Debug.Log($"- ItemPlace item={savedItemPlace.item}");
                }
            }
        }
        if (itemShelves.Length > 0) {
            savedDevice.itemShelves = new SavedDevice.ItemShelf[itemShelves.Length];
            for (int i = 0; i < itemShelves.Length; i++) {
                var d = itemShelves[i];
                var savedItemShelf = new SavedDevice.ItemShelf {
                    count = d.currentCount.Value
                };
                savedDevice.itemShelves[i] = savedItemShelf;
                if (_debugLog) {
                    Debug.Log($"- ItemShelf count={savedItemShelf.count}");
                }
            }
        }
        if (supplySources.Length > 0) {
            savedDevice.supplySources = new SavedDevice.SupplySource[supplySources.Length];
            for (int i = 0; i < supplySources.Length; i++) {
                var d = supplySources[i];
                var savedSupplySource = new SavedDevice.SupplySource {
                    value = d.value.Value
                };
                savedDevice.supplySources[i] = savedSupplySource;
                if (_debugLog) {
                    Debug.Log($"- SupplySource value={savedSupplySource.value}");
                }
            }
        }
        if (container != null) {
            savedDevice.container = new SavedDevice.Container {
                id = container.id.Value,
                size = container.size.Value,
                items = container.items.ToList().ToArray()
            };
            if (_debugLog) {
                Debug.Log($"- Container id={container.id.Value}, size={container.size.Value}");
            }
        }
        if (jukebox != null) {
            savedDevice.jukebox = new SavedDevice.Jukebox {
                checkedMusicTracks = jukebox.checkedMusicTracks.ToList().ToArray(),
                loop = jukebox.loop.Value,
                volume = jukebox.volume.Value
            };
            if (_debugLog) {
                Debug.Log($"- Jukebox");
            }
        }
        if (labDevice != null) {
            savedDevice.labDevice = new SavedDevice.LabDevice {
                itemDataIds = labDevice.ingredientDataIds.ToList().ToArray(),
            };
            if (_debugLog) {
                Debug.Log($"- LabDevice");
            }
        }

        return savedDevice;
    }
    
    /// <summary>
    /// Restores saved values. The NetworkVariable writes need server permission, so this runs on
    /// the server. Each part's data is handed to that part's saved field. Position, rotation and
    /// itemDataId in the save are not applied here.
    /// </summary>
    public void SetSavedDevice (SavedDevice s) {
        if (_debugLog) Debug.Log($"Furniture.SetSavedDevice {id.Value}", this);
        
        id.Value = s.id;
        placeId = s.placeId;
        reliability.Value = s.reliability;
        isBroken.Value = s.isBroken;
        repairCount = s.repairCount;
        
        if (s.cookingDevices != null && s.cookingDevices.Length > 0) {
            // Copying stops at the shorter array: with 3 saved entries and 2 cooking devices,
            // indexes 0 and 1 are filled and the third entry is dropped.
            for (int i = 0; i < s.cookingDevices.Length && i < cookingDevices.Length; i++) {
                cookingDevices[i].savedCookingDevice = s.cookingDevices[i];
            }
        }
        if (s.itemPlaces != null && s.itemPlaces.Length > 0) {
            for (int i = 0; i < s.itemPlaces.Length && i < itemPlaces.Length; i++) {
                itemPlaces[i].savedItemPlace = s.itemPlaces[i];
            }
        }
        if (s.itemShelves != null && s.itemShelves.Length > 0) {
            for (int i = 0; i < s.itemShelves.Length && i < itemShelves.Length; i++) {
                itemShelves[i].savedItemShelf = s.itemShelves[i];
            }
        }
        if (s.supplySources != null && s.supplySources.Length > 0) {
            for (int i = 0; i < s.supplySources.Length && i < supplySources.Length; i++) {
                supplySources[i].savedSupplySource = s.supplySources[i];
            }
        }
        
        if (s.container != null && container != null) {
            container.savedContainer = s.container;
        }
        if (s.jukebox != null && jukebox != null) {
            jukebox.savedJukebox = s.jukebox;
        }
        if (s.labDevice != null && labDevice != null) {
            labDevice.savedLabDevice = s.labDevice;
        }
    }
    
    /// <summary>
    /// Prints the current part state to the Unity console whatever the debug flag says, except item
    /// places, which print only when debug logging is on.
    /// </summary>
    public void LogFurniture () {
        Debug.Log($"Furniture.Log {id.Value}, {id.Value}", this);
        if (cookingDevices.Length > 0) {
            Debug.Log($"- cookingDevices {cookingDevices.Length}");
            for (int i = 0; i < cookingDevices.Length; i++) {
                var d = cookingDevices[i];
                Debug.Log($"-- currentRecipeId={d.currentRecipeId.Value}, itemAmount={d.itemAmount.Value}, progress={d.progress.Value}, state={d.state.Value}, items={d.items.ToList().ToArray()}");
            }
        }
        if (itemPlaces.Length > 0) {
            Debug.Log($"- itemPlaces {itemPlaces.Length}");
            for (int i = 0; i < itemPlaces.Length; i++) {
                var d = itemPlaces[i];
                if (_debugLog) Debug.Log($"-- item={d.item.Value}");
            }
        }
        if (itemShelves.Length > 0) {
            Debug.Log($"- itemShelves {itemShelves.Length}");
            for (int i = 0; i < itemShelves.Length; i++) {
                var d = itemShelves[i];
                Debug.Log($"- ItemShelf count={d.currentCount.Value}");
            }
        }
        if (supplySources.Length > 0) {
            Debug.Log($"- supplySources {supplySources.Length}");
            for (int i = 0; i < supplySources.Length; i++) {
                var d = supplySources[i];
                Debug.Log($"- SupplySource value={d.value.Value}");
            }
        }
    }
    
    /// <summary>
    /// Calls Reset on every cooking device, item place, shelf and supply source and on the lab
    /// device; the container and jukebox are left as they are.
    /// </summary>
    public void ResetFurniture () {
        Debug.Log($"Furniture.Reset {id.Value}", this);
        
        if (cookingDevices.Length > 0) {
            for (int i = 0; i < cookingDevices.Length; i++) {
                cookingDevices[i].Reset();
            }
        }
        if (itemPlaces.Length > 0) {
            for (int i = 0; i < itemPlaces.Length; i++) {
                itemPlaces[i].Reset();
            }
        }
        if (itemShelves.Length > 0) {
            for (int i = 0; i < itemShelves.Length; i++) {
                itemShelves[i].Reset();
            }
        }
        if (supplySources.Length > 0) {
            for (int i = 0; i < supplySources.Length; i++) {
                supplySources[i].Reset();
            }
        }
        if (labDevice != null) {
            labDevice.Reset();
        }
    }

    /// <summary>
    /// Only the RemoveHold event is acted on; the item arguments are ignored.
    /// </summary>
    public void Interact (Interactive.Event e, ushort itemDataId, uint itemId) {
        if (e == Interactive.Event.RemoveHold) {
            CollectServerRpc();
        }
    }

    /// <summary>
    /// Any client may call this because ownership is not required, so the server repeats every
    /// check itself instead of relying on what the client saw.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    public void CollectServerRpc (ServerRpcParams serverRpcParams = default) {
        if (!isRemoveAvailable.Value) {
            return;
        }
        var clientId = serverRpcParams.Receive.SenderClientId;
        // While the manager forbids client removal, only the host's own client id gets through.
        if (FurnitureManager.Instance.forbidClientsRemoveFurniture.Value && clientId != Unity.Netcode.NetworkManager.ServerClientId) {
            return;
        }
        if (!ContainerManager.Instance.GetPlayerContainer(clientId, out var container)) {
            Debug.Log($"Furniture.CollectServerRpc GetPlayerContainer clientId={clientId}");
            return;
        }

        // Breakable furniture keeps its wear on the item: current reliability becomes the item's
        // durability, and repairCount carries over.
        var item = new Item(itemData);
        if (canBeBroken) {
            item.durability = reliability.Value;
            item.repairCount = repairCount;
        }
        
        container.AddNewItem(item, PlayerManager.Instance.GetPlayerDropPos(clientId));
        
        // Despawn comes last, after the item has been handed over, and leads to OnNetworkDespawn,
        // which unregisters the piece.
        GetComponent<NetworkObject>().Despawn();
    }

    /// <summary>
    /// Shows or hides the hold-to-remove action. The server shows it whenever the flag is true;
    /// clients show it only while the manager allows client removal. For example, with
    /// isRemoveAvailable true and removal forbidden, the host can pick the piece up but clients
    /// cannot.
    /// </summary>
    private void OnRemoveAvailableChange (bool prevValue, bool newValue) {
        var isAvailable = newValue && (IsServer || !FurnitureManager.Instance.forbidClientsRemoveFurniture.Value);
        if (_hasInteractive) {
            interactive.SetInteractParams(Interactive.Event.RemoveHold, isAvailable);
        }
    }
    
    /// <summary>
    /// Recomputes isRemoveAvailable on the server. It starts from the piece being unbroken and
    /// stops at the first part that still holds something, so unbroken furniture with no parts at
    /// all is removable.
    /// </summary>
    private void CheckRemoveAvailability () {
        bool available = !isBroken.Value;
        if (available) {
            var devices = cookingDevices;
            var count = devices.Length;
            for (int i = 0; i < count; i++) {
                // State 0 counts as empty; state 1 counts as empty only when every item in the
                // device has amount zero; any other state blocks removal. For example, state 1
                // with item amounts 0 and 2 blocks it.
                bool deviceEmpty = devices[i].state.Value == 0;
                if (!deviceEmpty && devices[i].state.Value == 1) {
                    deviceEmpty = true;
                    foreach (var deviceItem in devices[i].items) {
                        if (deviceItem.amount > 0) {
                            deviceEmpty = false;
                            break;
                        }
                    }
                }
                if (!deviceEmpty) {
                    available = false;
                    break;
                }
            }
        }
        if (available) {
            var places = itemPlaces;
            for (int i = 0; i < places.Length; i++) {
                // An item id of zero means the place is empty.
                if (places[i].item.Value.id != 0U) {
                    available = false;
                    break;
                }
            }
        }
        if (available) {
            var shelves = itemShelves;
            for (int i = 0; i < shelves.Length; i++) {
                if (shelves[i].currentCount.Value != 0) {
                    available = false;
                    break;
                }
            }
        }
        if (available) {
            var sources = supplySources;
            for (int i = 0; i < sources.Length; i++) {
                if (sources[i].value.Value != 0) {
                    available = false;
                    break;
                }
            }
        }
        if (available && container != null && container.items.Count > 0) {
            available = false;
        }
        if (available && labDevice != null && labDevice.ingredientDataIds.Count > 0) {
            available = false;
        }
        isRemoveAvailable.Value = available;
    }

    /// <summary>
    /// Each of these handlers ignores what changed and reruns the full check, because any change in
    /// any part can flip the result.
    /// </summary>
    private void OnCookingDeviceState (byte previousvalue, byte newvalue) {
        CheckRemoveAvailability();
    }

    private void OnCookingDeviceItems (NetworkListEvent<Item> changeevent) {
        CheckRemoveAvailability();
    }

    private void OnItemPlaceItem (Item previousvalue, Item newvalue) {
        CheckRemoveAvailability();
    }

    private void OnItemShelveCount (byte previousvalue, byte newvalue) {
        CheckRemoveAvailability();
    }

    private void OnSupplySourceValue (ushort previousvalue, ushort newvalue) {
        CheckRemoveAvailability();
    }

    private void OnContainerItems (NetworkListEvent<Item> changeevent) {
        CheckRemoveAvailability();
    }

    private void OnLabItems (NetworkListEvent<ushort> changeevent) {
        CheckRemoveAvailability();
    }

    /// <summary>
    /// The flag changes who may remove the piece, so the server recomputes availability and every
    /// peer updates its Interactive from the current value.
    /// </summary>
    private void OnForbidClientsRemoveFurnitureChanged (bool previousvalue, bool newvalue) {
        if (IsServer) {
            CheckRemoveAvailability();
        }
        OnRemoveAvailableChange(false, isRemoveAvailable.Value);
    }

    /// <summary>
    /// Removes one use's worth of wear. The guard keeps the ushort from wrapping below zero: with
    /// reliability 3 and 5 per use the result is 0, not a huge number. Breaking is decided
    /// separately in CheckBreak.
    /// </summary>
    public void DmgByUse () {
        if (!canBeBroken) {
            return;
        }

        if (_debugLog) Debug.Log($"Furniture.DmgByUse {itemData.name}({id.Value}), reliability={reliability.Value}", this);
        
        if (reliability.Value >= _reliabilityRemovePerUse) {
            reliability.Value -= _reliabilityRemovePerUse;
        } else {
            reliability.Value = 0;
        }

        if (_debugLog) Debug.Log($"- reliability={reliability.Value}", this);
    }

    public void CheckBreak () {
        if (!canBeBroken) {
            return;
        }

        // The chance of breaking grows with wear: with reliabilityMax 100 and reliability 70, p is
        // 30 / 100 = 0.3, so about three in ten calls break the piece; at full reliability p is 0
        // and it never breaks. The 1f forces float division.
        var p = 1f * (reliabilityMax - reliability.Value) / reliabilityMax;
        var rnd = UnityEngine.Random.value; 
        if (_debugLog) Debug.Log($"Furniture.CheckBreak {itemData.name}({id.Value}), rnd={rnd} < pos={p}", this);

        if (rnd < p) {
            Break();
        }
    }
    
    /// <summary>
    /// Writes server-only NetworkVariables, so it must run on the server. Picks a random number of
    /// distinct break points to activate, marks the piece broken and recomputes availability, so a
    /// broken piece cannot be picked up.
    /// </summary>
    public void Break () {
        if (!canBeBroken) {
            return;
        }

        if (_debugLog) Debug.Log($"Furniture.Break {itemData.name}({id.Value})", this);

        var maxBp = Mathf.Min(_breakPoints.Length, _activeBreakPointMaxCount);
        // Random.Range with ints excludes its upper bound, so bpCount runs from 1 to maxBp; with 5
        // points and a maximum of 3, it is 1, 2 or 3.
        var bpCount = UnityEngine.Random.Range(0, maxBp) + 1;
        _activeBreakPointCount = 0;
        
        // All points are cleared first so that points left over from an earlier break do not count
        // toward the new total.
        foreach (var bp in _breakPoints) {
            bp.isActive.Value = false;
        }
        // A random index that lands on an already active point is skipped without counting, so the
        // loop ends with exactly bpCount different active points.
        do {
            var bpIndex = UnityEngine.Random.Range(0, _breakPoints.Length);
            if (!_breakPoints[bpIndex].isActive.Value) {
                _breakPoints[bpIndex].SetActive(true);
                _activeBreakPointCount++;
            }
        } while (_activeBreakPointCount < bpCount);
        
        isBroken.Value = true;
        CheckRemoveAvailability();
        
        onBreak?.Invoke();
        Game.Instance.InvokeGameEvent(GameEvent.FurnitureGotBroken, itemData.id, 1);
    }
    
    /// <summary>
    /// Each fixed point lowers the count, and when the last one is fixed the piece is repaired.
    /// Resetting the count to zero keeps extra fix events from driving it negative.
    /// </summary>
    private void OnBpFix () {
        if (!canBeBroken) {
            return;
        }

        _activeBreakPointCount--;
        if (_activeBreakPointCount <= 0) {
            Repair();
            _activeBreakPointCount = 0;
        }
    }
    
    /// <summary>
    /// The repaired reliability target shrinks with each repair but has a floor. With
    /// reliabilityMax 100, 5 per repair and repairCount now 3, the target is 85. If reliability is
    /// already 90, it stays at 90.
    /// </summary>
    private void Repair () {
        if (!canBeBroken || !isBroken.Value) {
            return;
        }
        
        repairCount++;

        // The product is computed as an int, so newRel may fall below zero before the floor
        // applies; after 12 repairs the target of 40 is raised to 50.
        var newRel = reliabilityMax - _reliabilityDecreasePerRepair * repairCount; 
        if (reliability.Value > newRel) {
            newRel = reliability.Value;
        }
        if (newRel < 50) {
            newRel = 50;
        }
        
        reliability.Value = (ushort)newRel;
        isBroken.Value = false;
        // Being mended lifts the block that the break put on pickup.
        CheckRemoveAvailability();
        
        Game.Instance.InvokeGameEvent(GameEvent.FurnitureFix, itemData.id, 1);
        if (_debugLog) Debug.Log($"Furniture.Repair {itemData.name}({id.Value}) repairCount={repairCount}, reliability={reliability.Value}", this);
    }
}
