/*
 * Links a networked object to a container through a synchronized id. When the id is known or
 * changes, the matching ContainerNet is fetched from ContainerManager and cached. Pressing use on
 * the attached Interactive hands that cached container to the player's inventory as its external
 * container. Subscriptions made in Awake and OnNetworkSpawn are removed on despawn.
 */
using Unity.Netcode;
using UnityEngine;

public class ContainerRef : NetworkBehaviour

{
	[SerializeField]
	private Interactive _interactive;

	private bool _hasInteractive;

	public NetworkVariable<ushort> containerId = new NetworkVariable<ushort>();

	private ContainerNet _containerNet;

	/// <summary>
	/// Set only after the spawn subscription, so a despawn without a prior spawn skips the
	/// unsubscribe.
	/// </summary>
	private bool _initialized;

	private void Awake()
	{
		_hasInteractive = _interactive != null;
		if (_hasInteractive)
		{
			_interactive.onInteract += Interact;
			_interactive.IsPressAvailable = true;
		}
	}

	public override void OnNetworkSpawn()
	{
		base.OnNetworkSpawn();
		// OnValueChanged fires only on later changes, so an id already set at spawn is resolved
		// here.
		containerId.OnValueChanged += OnContainerIdChanged;
		OnContainerIdChanged(containerId.Value, containerId.Value);
		_initialized = true;
	}

	public override void OnNetworkDespawn()
	{
		base.OnNetworkDespawn();
		if (_hasInteractive)
		{
			_interactive.onInteract -= Interact;
		}
		if (_initialized)
		{
			containerId.OnValueChanged -= OnContainerIdChanged;
		}
	}

	private void OnContainerIdChanged(ushort previousvalue, ushort id)
	{
		ContainerNet container;
		if (ContainerManager.Instance.GetContainer(id, out container))
		{
			_containerNet = container;
			// On a failed lookup the previous cached container is kept rather than cleared.
			return;
		}
		Debug.LogError($"ContainerRef.OnContainerIdChanged No cont with id={id}");
	}

	public void Interact(Interactive.Event e, ushort itemDataId, uint itemId)
	{
		if (e == Interactive.Event.UseDown)
		{
			// Passes null if no id has resolved yet.
			PlayerInventory.Instance.SetExtContainer(_containerNet);
		}
	}

	protected override void __initializeVariables()
	{
		if (containerId == null)
		{
			throw new System.Exception("ContainerRef.containerId cannot be null. All NetworkVariableBase instances must be initialized.");
		}
		containerId.Initialize(this);
		__nameNetworkVariable(containerId, "containerId");
		// Registering the variable here is what lets netcode synchronize its value.
		NetworkVariableFields.Add(containerId);
		base.__initializeVariables();
	}

	protected override void __initializeRpcs()
	{
		base.__initializeRpcs();
	}

	protected internal override string __getTypeName()
	{
		return "ContainerRef";
	}
}
