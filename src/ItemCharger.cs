using Unity.Netcode;
using UnityEngine;
using System.Collections.Generic;

// Для интерактива, который перезаряжает предмет, типа заряжает свечку, наполняет стрелу ядом
// и может требовать "ресурсы" - которые есть в бочке снабжения (Water, Wine, Toxic, Honey)
public class ItemCharger : NetworkBehaviour
{
	private bool _debugLog;

	[System.Serializable]
	public class SupplySourceAmount : UDictionary<SupplySource, ushort> { }

	private bool requiresSupplySources;
	// "вода", "вино", "собранный яд", "собранный мед"
	[UDictionary.Split(80, 20)]
	public SupplySourceAmount ingredientsAmount;


	// стрела, свечка, план...
	public List<ItemData> itemDatas;

	public bool fillNotEmptyContainer;


	// для тримкейра ,положить новый предмет с левой рукой, где "спавним"
	public Transform collectibleSpawn;

	private bool canTake;
	
	// сервер ждет нажатие "Взять Take Item", закончил - экспешает "HandInteract", сервер складывает новый ресурс в сумку
	public Interactive.Event takeEvent;

	// лучше получить его кешированным
	public Interactive interactive;
	private bool hasInteractive;


	private void Awake()
	{
		_debugLog = !DebugLog.Instance.logNothing && (DebugLog.Instance.logAll || DebugLog.Instance.itemCharger);

		// A charger with no ingredient entries needs no supplies and is always takeable.
		requiresSupplySources = ingredientsAmount != null && ingredientsAmount.Count > 0;
		hasInteractive = interactive != null;

		if (hasInteractive)
		{
			interactive.onInteract += Interact;
		}
	}

	public override void OnNetworkSpawn()
	{
		base.OnNetworkSpawn();

		if (requiresSupplySources)
		{
			// подписываемся на источники ресурсов
			foreach (KeyValuePair<SupplySource, ushort> kv in ingredientsAmount)
			{
				kv.Key.value.OnValueChanged += OnSSValueChanged;
				// при первом значении инициализируем интеракт
				OnSSValueChanged(kv.Key.value.Value, kv.Key.value.Value);
			}
		}
		else
		{
			// не нужны никакие ресурсы контролим только интерактив
			canTake = true;
			if(takeEvent != Interactive.Event.None)
			{
				// Here interactive is used without the hasInteractive check, so a charger without
				// supplies needs an interactive assigned.
				interactive.SetInteractParams(takeEvent, canTake);
			}
		}
	}

    private void Start()
    {
		
    }

    public override void OnNetworkDespawn()
	{
		base.OnNetworkDespawn();

		if (hasInteractive)
		{
			interactive.onInteract -= Interact;
		}

		if (requiresSupplySources)
		{
			// отписываемся от источников ресурса
			foreach (KeyValuePair<SupplySource, ushort> kv in ingredientsAmount)
			{
				kv.Key.value.OnValueChanged -= OnSSValueChanged;
			}
		}
	}

    private void OnSSValueChanged(ushort oldValue, ushort newValue)
    {
		CheckTake();

		if (_debugLog) Debug.Log($"ItemCharger.OnChargeChanged {newValue} {interactive.IsPressAvailable} {interactive.IsHoldAvailable}");
	}

    private void CheckTake()
    {
        if (hasInteractive)
        {
			canTake = true;
			if (requiresSupplySources)
			{
				foreach (KeyValuePair<SupplySource, ushort> kv in ingredientsAmount)
				{
					// Every ingredient must have at least its required amount; one short source
					// disables the take.
					if (kv.Key.value.Value < kv.Value)
					{
						canTake = false;
						break;
					}
				}
			}

			if (takeEvent != Interactive.Event.None)
			{
				interactive.SetInteractParams(takeEvent, canTake);
			}
		}
    }

    public void Interact(Interactive.Event e, ushort itemDataId, uint itemId)
	{
		if (e == takeEvent)
		{
			TakeInteract(itemId);
		}
	}

	/// <summary>
	/// This is a client-side precheck; the server repeats the supply check before spending
	/// anything.
	/// </summary>
	public void TakeInteract(uint itemId)
	{
		canTake = true;
		if (requiresSupplySources)
		{
			foreach (KeyValuePair<SupplySource, ushort> kv in ingredientsAmount)
			{
				if (kv.Key.value.Value < kv.Value)
				{
					canTake = false;
					break;
				}
			}
		}

		if (_debugLog) Debug.Log($"ItemCharger.Interact can={canTake}");

		if (canTake)
		{
			InteractServerRpc(itemId);
		}
	}

	// выполянем запрос со всеми контейнерами корректно проверяя condition
	// и уменьшяя ресурс после "take from interactive"
	[ServerRpc(RequireOwnership = false)]
	private void InteractServerRpc(uint itemId, ServerRpcParams serverRpcParams = default)
	{
		// This returns early unless the network session is listening and this peer is the server
		// or host.
		if (!NetworkManager.IsListening) return;	// резонно не выполнять если не сетевая игра
		if (!NetworkManager.IsServer && !NetworkManager.IsHost) return; // вне сервера не выполняем

		//
		// ONLY SERVER
		//

		ulong clientId = serverRpcParams.Receive.SenderClientId;
		ContainerNet senderContainerNet;
		// If the sender has no bag, nothing is spent or created.
		if (!ContainerManager.Instance.GetPlayerContainer(clientId, out senderContainerNet))
		{
			Debug.Log($"ItemCharger.InteractServerRpc GetPlayerContainer clientId={clientId}");
			return;
		}

		if (_debugLog) Debug.Log($"ItemCharger.InteractServerRpc itemId={itemId}");

		Item selectedItem = new Item();
		ItemData selectedItemData = null;
		uint selectedContainerItemId = 0; // вот эта торба - в ней есть "пустой флакон", "старая свечка", "старая бутылка"
		uint selectedItemId = 0; // вот эта стрелка или свечка (в сумке), кандидат на зарядку (если нет selectedContainerItemId)


		// вначале - если в сумке - прямо есть свечка или пустой флакон - проверяем её

		if (itemId > 0)
		{
			// 1. если есть заходим с этим параметром проверяем больше всего
			if (senderContainerNet.GetItemById(itemId, out selectedItem, true))
			{
				ItemData itemData;
				if (ItemManager.Instance.GetItemData(selectedItem.dataId, out itemData))
				{
					foreach (ItemData data in itemDatas)
					{
						if (selectedItem.dataId == data.id)
						{
							if (_debugLog) Debug.Log($"- selectedItem.dataId == data.id {selectedItem.dataId}");

							// жертвуем этим предметом - с полной зарядкой
							if (itemData.maxCharge > 0 && selectedItem.charge < itemData.maxCharge)
							{
								selectedItemId = itemId;
								selectedItemData = itemData;

								if (_debugLog) Debug.Log($"- selectedItemId={selectedItemId}, itemData.name={selectedItemData.name}");
							}
							// жертвуем этим предметом - со всей пачкой - n/10 Стрелы 10-я-полная
							else if (itemData.maxStack > 0 && selectedItem.amount < itemData.maxStack)
							{
								selectedItemId = itemId;
								selectedItemData = itemData;

								if (_debugLog) Debug.Log($"- selectedItemId={selectedItemId}, itemData.name={selectedItemData.name}");
							}
						}
						// груудная догадка поиск контейнера на зареядку
						else if (data.containerClean != null && selectedItem.dataId == data.containerClean.id)
						{
							selectedItemData = data;
							selectedContainerItemId = itemId;

							if (_debugLog) Debug.Log($"- selectedContainerItemId={selectedContainerItemId}, itemData.name={selectedItemData.name}");
						}
					}
				}
			}
		}

		canTake = true;

		// вторым - если в сумке прямо нет - наобум ищем в сумке
		if (selectedItemId == 0 && selectedContainerItemId == 0)
		{
			if (_debugLog) Debug.Log($"- selectedItemId == 0 && selectedContainerItemId == 0");

			// сначало ищем в сумке пустые бутылки - произвеодмя вина
			foreach (ItemData data in itemDatas)
			{
				// Later item datas overwrite earlier matches, because the break exits only the
				// inner loop.
				if (data.containerClean != null && senderContainerNet.GetItemAmount(data.containerClean.id) > 0)
				{
					foreach (Item item in senderContainerNet.items)
					{
						if (item.dataId == data.containerClean.id)
						{
							selectedItemData = data;
							selectedContainerItemId = item.id;

							if (_debugLog) Debug.Log($"- found selectedContainerItemId={selectedContainerItemId}, itemData.name={selectedItemData.name}");
							break;
						}
					}
				}
			}


			if (selectedContainerItemId == 0)
			{
				// ищем в сумке стрелы или свечки
				foreach (Item item in senderContainerNet.items)
				{
					foreach (ItemData data in itemDatas)
					{
						if (item.dataId == data.id && item.charge < data.maxCharge)
						{
							selectedItemData = data;
							selectedItem = item;
							selectedItemId = item.id;

							if (_debugLog) Debug.Log($"- found selectedItemId={selectedItemId}, itemData.name={selectedItemData.name}");
							// The break exits only the inner loop, so the last matching bag item
							// is the one chosen.
							break;
						}
					}
				}
			}

			canTake = selectedContainerItemId > 0 || selectedItemId != 0;
			// возможно что не надо заряжать и не надо контейнера - открытие инвентаря свечкой у алтаря - всегда одна и та же свечка...
			if (!canTake)
			{
				// This path picks an item data without selecting any bag item, so the take below
				// goes to the new-item branch.
				foreach (ItemData data in itemDatas)
				{
					if (data.containerClean == null)
					{
						foreach (Item item in senderContainerNet.items)
						{
							if (item.dataId == data.id && item.charge < data.maxCharge)
							{
								selectedItemData = data;
								canTake = true;
								if (_debugLog) Debug.Log($"- found no need container itemData.name={selectedItemData.name}");
								break;
							}
						}
					}
				}
			}
		}

		if (requiresSupplySources)
		{
			// isFull - и в хранилищих достаточно ресурс
			foreach (KeyValuePair<SupplySource, ushort> kv in ingredientsAmount)
			{
				if (kv.Key.value.Value < kv.Value)
				{
					canTake = false;
					break;
				}
			}
		}

		if (_debugLog) Debug.Log($"ItemCharger.InteractServerRpc can={canTake}, selectedItemId={selectedItemId}, selectedContainerItemId={selectedContainerItemId}");

		//
		//  TAKE
		//
		if (canTake && selectedItemData != null)
		{
			// Запасы контейнеров МИНУСУЕМ уже в момент выполнения действия - НЕ ждем успешного окончания действия
			if (requiresSupplySources)
			{
				foreach (KeyValuePair<SupplySource, ushort> kv in ingredientsAmount)
				{
					kv.Key.RemoveAmount(kv.Value);
				}
			}

			// If removing the empty container fails, the code drops to the next branches;
			// selectedItemId is 0 there, so a new item is added.
			if (selectedContainerItemId > 0 && senderContainerNet.RemoveItemById(selectedContainerItemId))
			{
				// выбива мы ПУСТУЮ бутылку и теперь наполняем её
				// ищем новый стэк ресурса закидываем "заполненную тару"
				senderContainerNet.AddNewItem(new Item(selectedItemData), PlayerManager.Instance.GetPlayerDropPos(clientId), false);
				if (_debugLog) Debug.Log($"- add new item itemData.name={selectedItemData.name}");
			}
			else if (selectedItemId > 0 && selectedItem.dataId > 0)
			{
				// наполняем до полной зарядки
				if (selectedItemData.maxCharge > 0)
				{
					selectedItem.charge = selectedItemData.maxCharge;
				}
				// наполняем до определенного количества (в стэке) - стрелы
				else if (selectedItemData.maxStack > 1)
				{
					// Stackable items are refilled to a full stack, for example 3/10 arrows become
					// 10.
					selectedItem.amount = selectedItemData.maxStack;
				}

				// Item is passed and changed as a value copy, so the write-back is required for
				// the change to reach the bag.
				senderContainerNet.SetItemById(selectedItemId, selectedItem);
				if (_debugLog) Debug.Log($"- edit item selectedItem.id={selectedItem.id} itemData.name={selectedItemData.name}");
			}
			else // NEW (can be craft here? no this recharger?)
			{
				senderContainerNet.AddNewItem(new Item(selectedItemData), PlayerManager.Instance.GetPlayerDropPos(clientId), false);
				if (_debugLog) Debug.Log($"- add new item itemData.name={selectedItemData.name}");
			}

			// This always reports an amount of 1, even when a stack was refilled.
			Game.Instance.InvokeGameEvent(GameEvent.ItemCreated, selectedItemData.id, 1);
		}
	}
}
