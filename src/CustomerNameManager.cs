/*
 * Syncs a customer's display name. The server owns an identifier, with -1 meaning none, and each
 * peer turns it into a name through CustomersManager using the customer's human type. The name is
 * then set as the Interactive's title.
 */
using Unity.Netcode;
using UnityEngine;

public class CustomerNameManager : NetworkBehaviour
{
	[SerializeField] private Customer customer;
	[SerializeField] private Interactive interactive;

	public NetworkVariable<int> nameIdentifierId = new(writePerm: NetworkVariableWritePermission.Server);

	private void Awake()
	{
		nameIdentifierId.OnValueChanged += OnNameIdentifierChanged;
	}

    public override void OnNetworkSpawn()
	{
		base.OnNetworkSpawn();
		if (!IsServer)
		{
			// A client applies the value received with the spawn, since no change event fires for
			// it.
			OnNameIdentifierChanged(nameIdentifierId.Value, nameIdentifierId.Value);
		}
        else
		{
            nameIdentifierId.Value = -1;
		}
	}

	public override void OnNetworkDespawn()
	{
		base.OnNetworkDespawn();
		nameIdentifierId.OnValueChanged -= OnNameIdentifierChanged;
	}

	private void OnNameIdentifierChanged(int prevValue, int newValue)
	{
		if (newValue == -1)
		{
			return;
		}
		string name = CustomersManager.Instance.GetCustomerNameByIdentifier(customer.humanTypeIndex.Value, nameIdentifierId.Value);
		interactive.ObjectTitle = name;
	}
}
