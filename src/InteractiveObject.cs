/*
 * Registers an object with InteractiveManager under its replicated id, and switches its
 * interaction colliders on or off through a replicated active flag. At Awake it caches every
 * GameObject in its own hierarchy that sits on the Interactive layer. Later isActive changes move
 * those objects between that layer and layer 0. Registration happens at spawn, on id changes, or
 * through Register when manualRegister is set; despawn removes the entry.
 */
using System;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

public class InteractiveObject : NetworkBehaviour
{
    /// <summary>
    /// Implicit members count up from the last explicit value, e.g. Stove = 10 makes Grill 34.
    /// Inserting a member mid-group shifts every value after it, which changes what any already
    /// serialized field means.
    /// </summary>
    public enum Type : byte
    {
        None,

        // Items and Containers 1 - 8
        Container = 1,
        Collecible,
        CollecibleMoney,
        CollecibleRecipe,
        Shop,
        Well,
        Merchant,
        MainCandle,

        // Kitchen 10 - 34
        Stove = 10,

        Brew,
        Fermenter,
        BarrelDispencer,
        Dishwasher,

        ItemTransformer,
        ItemCombiner,
        ItemPlace,

        // garden, paddock
        CompostBin,
        GardenBed,

        ShelfCup,
        ShelfPlate,
        ShelfDeepPlate,
        Paddock,
        PaddockFP, // paddock first person (human telefono)
        GardenBedFP, // garden bed first person (human telefono)

        WineCrushBasket,
        Alembic,
        Oven,
        FeederFood,
        FeederWater,
        Press,
        Jukebox,
        AlchemyLab,
        Grill,

        // Interface 50 - 55
        OpenCloseBoard = 50,
        FoodMenuBoard,
        QuestBoard,
        RecipeBoard,
        StatusBoard,
        LogBoard,

        BigTable = 60,
        SmallTable,

        // Destructible 100
        Destructible = 100,
        BrokenCrate,
        BrokenBarrel,
        Stump,
        LootCrate,

        // Mess 110
        DirtPuddle = 110,
        DirtWeb,
        DirtFootstep,
        DirtHay,
        DirtDecal,

        // Fire 115
        Fire = 115,

        // Customers
        Customer = 120,
        FoodDeliveryCustomer,

        // Enemy 200
        EvilNest = 200,
        HornetNest,        
        WildCorn,

        // Decor or RiddleQuest - 250
        DecorPainting = 250,
        DecorStatue,
        DecorTrophy,
    }

    [SerializeField] private bool debugLog = false;
    private bool _debugLog;
    public Type type; 
	// typeId - for CallInteractiveEventServerRpc
	public NetworkVariable<ushort> typeId = new(0, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);
    // id - for CallInteractiveEventServerRpc
    public NetworkVariable<uint> id = new ();

    // по умолчанию - спавнится NetworkObject - после чего - локально спавнится - трансформа, материал... данные
    // данный параметр позволяет спавнить - сначало - локальные данные - а то следом - сетевой объект
    public bool manualRegister = false;

    public bool isActiveInit = true;
    public NetworkVariable<bool> isActive = new(true, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);

	private List<GameObject> _interactiveLayerGOs = new List<GameObject>();

    private void Awake()
    {
		_debugLog = !DebugLog.Instance.logNothing && (DebugLog.Instance.logAll || DebugLog.Instance.interactiveObject);
		_debugLog = _debugLog || debugLog;

		// init array of object on Layer Interactive
		int intLayer = LayerMask.NameToLayer("Interactive");
		// Breadth-first walk over the whole hierarchy, root included, so children at any depth are
		// checked.
		Queue<GameObject> recursionQueue = new Queue<GameObject>();
		recursionQueue.Enqueue(gameObject);

		GameObject current;
		while (recursionQueue.TryDequeue(out current))
		{
			if (current.transform.childCount > 0)
			{
				foreach (Transform child in current.transform)
				{
					recursionQueue.Enqueue(child.gameObject);
				}
			}

			// This compares the layer index directly.
			if (current.layer == intLayer)
            {
				// The list is built only here. A child later moved to layer 0 by OnActiveChanged
				// would no longer pass a layer check, so this cached list is what lets it be
				// restored.
				_interactiveLayerGOs.Add(current);
			}
		}
	}

    public override void OnNetworkSpawn()
    {
        base.OnNetworkSpawn();

        id.OnValueChanged += OnIdChanged;

		if (!manualRegister)
		{
			// The server registers even with id 0. A client registers only if the id has already
			// arrived; otherwise OnIdChanged registers it when the id replicates.
			if (IsServer || id.Value > 0)
			{
				InteractiveManager.Instance.AddInteractive(this, id.Value);
			}
		}

        if (IsServer)
        {
            isActive.Value = isActiveInit;
        }
        isActive.OnValueChanged += OnActiveChanged;
        // Passing true as the previous value makes this a no-op for active objects, which keep
        // their prefab layers. An inactive one has its cached objects moved to layer 0 at once.
        OnActiveChanged(true, isActive.Value);
	}
    public override void OnNetworkDespawn()
    {
        base.OnNetworkDespawn();

        id.OnValueChanged -= OnIdChanged;
        isActive.OnValueChanged -= OnActiveChanged;

		if (id.Value > 0)
        {
	        InteractiveManager.Instance.RemoveInteractive(id.Value);
        }

		if (_debugLog) Debug.Log($"InteractiveObject.OnNetworkDespawn {id.Value}, {name}");
    }

    public void Register(uint id)
    {
		// The id variable has server write permission, so Register runs on the server. When the
		// old id is 0, OnIdChanged adds only on clients, so the explicit add below covers the
		// server.
		this.id.Value = id;
		InteractiveManager.Instance.AddInteractive(this, id);

		if (_debugLog) Debug.Log($"InteractiveObject.Register {id}", this);
	}

    private void OnIdChanged(uint previousValue, uint newValue)
    {
        // A change from one non-zero id to another re-keys the entry on every peer; a change to 0
        // only removes it.
        if (previousValue > 0)
        {
            InteractiveManager.Instance.RemoveInteractive(previousValue);
            if (newValue > 0)
            {
                InteractiveManager.Instance.AddInteractive(this, newValue);
            }
        }
		else if (newValue > 0)
        {
            if (!IsServer)
                InteractiveManager.Instance.AddInteractive(this, newValue);
        }
	}

    private void OnActiveChanged(bool previousvalue, bool newvalue)
    {
        if (previousvalue == newvalue)
        {
            return;
        }

        int interactiveLayer = LayerMask.NameToLayer("Interactive");
        foreach(GameObject go in _interactiveLayerGOs)
        {
            // Layer 0 is Unity's Default layer, which takes the cached objects off the Interactive
            // layer.
            go.layer = newvalue ? interactiveLayer : 0;
        }
    }
}
