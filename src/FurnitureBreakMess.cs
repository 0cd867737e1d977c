/*
 * On the server, spawns mess of one configured type at a random subset of the child points under a
 * root transform when the attached Furniture breaks. Each point holds at most one Mess at a time.
 * Spawned Mess objects are kept in a dictionary keyed by point index, and each is removed when its
 * onCleared fires, which frees that point for the next break.
 */
using System.Collections.Generic;
using UnityEngine;

// Создаем муссор на сломанной мебели
public class FurnitureBreakMess : MonoBehaviour
{
	private bool _debugLog;
	private bool _isInitialized;
	// где спауняем муссор
	[SerializeField] private Transform _messPointsRoot;
	// какой спауним
	[SerializeField] private Mess.Type _messType;
	[SerializeField] private byte _minTavernLevel;
	// навешанный на предмет компонент Furniture
	private Furniture _furniture;
	// текущий активный муссор 
	// доп. related контроль.Dictionary <spawnpoint index, Mess>
	private Dictionary<int, Mess> _activeMess;

	private void Awake()
	{
		_debugLog = !DebugLog.Instance.logNothing && (DebugLog.Instance.logAll || DebugLog.Instance.furnitureBreakMess);

		// Clients return before subscribing, so _isInitialized stays false and OnDestroy skips
		// unsubscribing.
		if (!Unity.Netcode.NetworkManager.Singleton.IsServer) return;

		_furniture = GetComponent<Furniture>();
		_furniture.onBreak += OnBreak;
		_activeMess = new Dictionary<int, Mess>();

		_isInitialized = true;
	}

	private void OnDestroy()
	{
		if (!_isInitialized) return;

		_furniture.onBreak -= OnBreak;
		foreach (var kv in _activeMess)
		{
			kv.Value.onCleared -= OnMessCleared;
		}
	}
	
	private void OnBreak()
	{
		if (_furniture.isSpawning || GameStatus.Instance.level.Value < _minTavernLevel) return;

		AddMess();
	}

	// добавляем на сломаную мебельку мусор
	private void AddMess()
	{
		// The int overload of Random.Range excludes its upper bound, so with 3 points count is
		// anywhere from 0 to 3 inclusive.
		int count = Random.Range(0, _messPointsRoot.transform.childCount+1);
		if(_debugLog) Debug.Log($"FurnitureBreakMess.AddMess count={count}", this);

		if (count == 0) return;

		int[] spawnPointsIndexes = Utils.GetUniqueRandomIntsFromRange(0, _messPointsRoot.transform.childCount, count);
		foreach(var i in spawnPointsIndexes)
		{
			// A point that still holds uncleared mess is skipped, so a break may spawn fewer items
			// than count.
			if (_activeMess.ContainsKey(i))
			{
				continue;
			}

			Transform t = _messPointsRoot.GetChild(i);

			Mess mess = MessManager.Instance.SpawnJunkItem(_messType, t.position);
			_activeMess.Add(i, mess);

			mess.onCleared += OnMessCleared;
		}
	}

	// муссор убрали - обнуляем локальный массив
	private void OnMessCleared(Mess mess)
	{
		mess.onCleared -= OnMessCleared;

		// remove from active mess
		foreach (var kv in _activeMess)
		{
			if (kv.Value == mess)
			{
				// The loop breaks right after Remove because changing a dictionary while
				// enumerating it throws on the next step.
				_activeMess.Remove(kv.Key);
				break;
			}
		}
	}
}
