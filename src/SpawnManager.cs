/*
 * Runs creature spawning on the server: a coroutine checks every quarter second how far each
 * player has moved, and after enough movement it tries a spawn point ahead of that player inside
 * the nearest spawn area. Each spawned object gets a fresh ushort id and is tracked in
 * _spawnables, and per-type counts are rebuilt from that dictionary after every add or removal.
 * Each pass despawns creatures with no player within despawnDist, and hostile creatures flagged
 * for sunrise dig in when the hour reaches nightCreaturesDespawnHour. Manually spawned ids are
 * exempt from both despawn paths until they are released or removed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Unity.Netcode;

public class SpawnManager : NetworkBehaviour
{
	public static SpawnManager Instance;

	/// <summary>
	/// Set once in Awake from the DebugLog switches, and gates all logging here.
	/// </summary>
	private bool _debugLog;

	[SerializeField]
	private float checkDist = 25f;
	[SerializeField]
	private float spawnDist = 99f;
	[SerializeField]
	private float despawnDist = 101f;
	[SerializeField]
	private float spawnAngleHalf = 45f;
	[SerializeField]
	private float raycastHeight = 50f;
	private WaitForSeconds _waitTime = new WaitForSeconds(0.25f);
	private bool _runUpd = true;
	[SerializeField]
	private LayerMask groundLM;
	[SerializeField]
	private LayerMask terrainLM;
	[SerializeField]
	private Terrain terrain;
	/// <summary>
	/// Last position per player at which a spawn check ran, indexed by PlayerManager's player
	/// index; Awake sizes it for four players.
	/// </summary>
	private Vector3[] _playerCheckPoint;
	[SerializeField]
	private int nightCreaturesDespawnHour;

	private Coroutine _updCoroutine;
	public bool running;
	private ushort _idIterator;

	[System.Serializable]
	public class SpawnableTypeMaxCount : UDictionary<Spawnable.Type, byte> {}

	[SerializeField]
	private Spawnable[] spawnablePrefabs;
	private Dictionary<Spawnable.Type, Spawnable> _spawnablePrefabs;
	[SerializeField]
	private SpawnableTypeMaxCount _spawnableTypeMaxCount;
	/// <summary>
	/// Every tracked object by id, automatic and manual alike; counts and caps are read from it.
	/// </summary>
	private Dictionary<ushort, Spawnable> _spawnables = new Dictionary<ushort, Spawnable>();
	[SerializeField]
	private byte _defaultSpawnableTypeMaxCount = 10;
	[SerializeField]
	private ushort _allSpawnableMaxCount = 100;

	/// <summary>
	/// Per-type totals, rebuilt from _spawnables by RecalcTypeCount rather than updated
	/// incrementally.
	/// </summary>
	private Dictionary<Spawnable.Type, byte> _spawnableTypeCount = new Dictionary<Spawnable.Type, byte>();
	/// <summary>
	/// Ids created through ManualSpawn, which DespawnFar and DespawnBySunrise skip.
	/// </summary>
	private List<ushort> _manualSpawn = new List<ushort>();

	/// <summary>
	/// No automatic spawn happens within _tavernRadius of this point, and players inside it do not
	/// count in GetPlayerCount.
	/// </summary>
	private Vector3 _tavernCenter = new Vector3(17.5f, 0f, -6.5f);
	private float _tavernRadius = 70f;

	private SpawnArea[] _spawnAreas;
	public bool drawGizmo;
	public bool showStats;

	private void Awake()
	{
		_debugLog = !DebugLog.Instance.logNothing &&
			(DebugLog.Instance.logAll || DebugLog.Instance.spawnManager);

		// A second instance logs an error and skips all setup, so its prefab map and area list
		// stay unset.
		if (Instance != null)
		{
			Debug.LogError("Instance duplicate");
			return;
		}
		Instance = this;

		_playerCheckPoint = new Vector3[4];

		_spawnablePrefabs = new Dictionary<Spawnable.Type, Spawnable>();
		foreach (var entry in spawnablePrefabs)
		{
			// Only the first prefab of each type is kept, and later duplicates are ignored.
			if (!_spawnablePrefabs.ContainsKey(entry.type))
			{
				_spawnablePrefabs.Add(entry.type, entry);
			}
		}

		_spawnAreas = GetComponentsInChildren<SpawnArea>();
	}

	private void Start()
	{
		if (!IsServer)
		{
			return;
		}
		_updCoroutine = StartCoroutine(UpdC());
	}

	public override void OnNetworkSpawn()
	{
		base.OnNetworkSpawn();

		if (!IsServer)
		{
			return;
		}

		DayNight.Instance.hours.OnValueChanged += OnHoursChanged;
	}

	public override void OnNetworkDespawn()
	{
		base.OnNetworkDespawn();

		// Ends the UpdC loop after its current wait, and running then turns false.
		_runUpd = false;

		// DayNight.Instance may already be null here, in which case the handler is not detached.
		if (!IsServer || DayNight.Instance == null)
		{
			return;
		}

		DayNight.Instance.hours.OnValueChanged -= OnHoursChanged;
	}

	private void OnGUI()
	{
		if (!showStats || !NetworkManager.Singleton.IsServer)
		{
			return;
		}

		var y = 100f;
		var line = 1;
		GUI.Label(new Rect(10, y + 0, 400, 20), $"SpawnManager count={_spawnables.Count} / {_allSpawnableMaxCount} ({_manualSpawn.Count})");

		foreach (Spawnable.Type type in System.Enum.GetValues(typeof(Spawnable.Type)))
		{
			var count = _spawnableTypeCount.Count <= 0 || !_spawnableTypeCount.ContainsKey(type) ? 0 : _spawnableTypeCount[type];
			var manualCount = 0;
			var maxCount = _spawnableTypeMaxCount.ContainsKey(type) ? _spawnableTypeMaxCount[type] : _defaultSpawnableTypeMaxCount;

			foreach (var entry in _manualSpawn)
			{
				if (_spawnables[entry].type == type)
				{
					manualCount++;
				}
			}

			// Types with no tracked objects are not listed.
			if (count > 0)
			{
				GUI.Label(new Rect(10, y + 20 * line++, 300, 20), $"{type.ToString()}: {count} / {maxCount} ({manualCount})");
			}
		}
	}

	private void OnHoursChanged(byte prevValue, byte newValue)
	{
		// Fires on each hour change, so the sunrise sweep runs when the hour becomes the
		// configured one.
		if (newValue == nightCreaturesDespawnHour)
			StartCoroutine(DespawnBySunrise());
	}

	private ushort GenId()
	{
		// Ids run from 1 to 65534: reaching 65535 wraps to 1, and 0 and ids still in use are
		// skipped, so after 65534 the next id is 1 if 1 is free.
		do
		{
			_idIterator++;
			if (_idIterator == ushort.MaxValue) _idIterator = 1;
		} while (_spawnables.ContainsKey(_idIterator) || _idIterator == 0);

		return _idIterator;
	}

	private IEnumerator UpdC()
	{
		running = true;
		// Seeds each checkpoint with the current position so that the first check needs real
		// movement.
		foreach (var item in PlayerManager.Instance.players)
		{
			var index = PlayerManager.Instance.playerIndex[item.Key];
			_playerCheckPoint[index] = item.Value.transform.position;
		}

		while (_runUpd)
		{
			// The threshold grows with the number of players outside the tavern: with checkDist 25
			// and two such players, a player must move 50 units from its checkpoint before a spawn
			// attempt.
			var distAdd = checkDist * GetPlayerCount();

			foreach (var item in PlayerManager.Instance.players)
			{
				var index = PlayerManager.Instance.playerIndex[item.Key];
				var playerPos = item.Value.transform.position;
				// dir is the movement since the last checkpoint and steers where the spawn point
				// goes.
				var dir = playerPos - _playerCheckPoint[index];
				if (Vector3.Distance(playerPos, _playerCheckPoint[index]) > distAdd)
				{
					CheckDist(playerPos, dir);
					_playerCheckPoint[index] = playerPos;
				}
			}

			// The despawn check runs every tick, not only after movement.
			DespawnFar();

			yield return _waitTime;
		}

		running = false;
	}

	private void CheckDist(Vector3 playerPos, Vector3 dir)
	{
		if (_debugLog) Debug.Log($"SpawnManager.CheckDist playerPos={playerPos}, dir={dir}");

		// Flattened so the spawn point is computed in the horizontal plane.
		playerPos.y = 0;
		dir.y = 0;

		// The point lies spawnDist ahead along the movement direction, turned by a random yaw of
		// up to spawnAngleHalf each way; with the defaults that is 99 units away within a 90
		// degree cone.
		Vector3 newPoint = Quaternion.AngleAxis(Random.Range(-spawnAngleHalf, spawnAngleHalf), Vector3.up) * dir.normalized * spawnDist;
		Vector3 newPos = playerPos + newPoint;

		// Rejects points that end up closer than spawnDist - 1 to any player, so creatures do
		// not appear near another player.
		if (PlayerManager.Instance.GetMinDistanceToPlayers(newPos) > spawnDist - 1f)
		{
			CheckPoint(newPos);
		}
	}

	private void CheckPoint(Vector3 pos)
	{
		if (_debugLog) Debug.Log($"SpawnManager.CheckPoint pos={pos}, {_spawnables.Count}<{_allSpawnableMaxCount}");

		pos.y = 0f;

		if (Vector3.Distance(pos, _tavernCenter) < _tavernRadius)
		{
			return; // do not spawn near the tavern
		}

		bool inArea = false;
		SpawnArea spawnArea = null;
		float minDist = 999f;

		// Among the areas that contain the point, the one with the nearest center wins, and
		// minDist starting at 999 rules out distances of 999 or more.
		foreach (var area in _spawnAreas)
		{
			var dist = Vector3.Distance(pos, area.transform.position);
			if (dist < area.radius && dist < minDist)
			{
				minDist = dist;
				spawnArea = area;
				inArea = true;
			}
		}

		if (inArea && _spawnables.Count < _allSpawnableMaxCount)
		{
			if (_debugLog) Debug.Log("- inArea");

			var enemyType = spawnArea.GetEnemyType();
			byte attempts = 0;
			byte maxCount = _spawnableTypeMaxCount.ContainsKey(enemyType) ? _spawnableTypeMaxCount[enemyType] : _defaultSpawnableTypeMaxCount;
			// A type already above its cap triggers up to five rerolls from the same area, and
			// once five rerolls have run the spawn is abandoned.
			while (_spawnableTypeCount.ContainsKey(enemyType) && _spawnableTypeCount[enemyType] > maxCount && attempts < 5)
			{
				enemyType = spawnArea.GetEnemyType();
				maxCount = _spawnableTypeMaxCount.ContainsKey(enemyType) ? _spawnableTypeMaxCount[enemyType] : _defaultSpawnableTypeMaxCount;
				attempts++;
			}

			if (attempts >= 5)
			{
				if (_debugLog) Debug.Log("- Too populated");
				return;
			}

			// Height comes from terrain sampling, and the raycast starts raycastHeight above it
			// and reaches the same distance below.
			pos = GetTerrainPoint3(pos);
			if (Physics.Raycast(new Ray(pos + Vector3.up * raycastHeight, Vector3.down), out RaycastHit hit, raycastHeight * 2, groundLM))
			{
				if (_debugLog) Debug.Log("- Raycast");

				// A sphere overlap check just above the ground detects anything already occupying
				// the spot; any hit cancels the spawn.
				if (!Physics.CheckSphere(pos + Vector3.up * 0.6f, 0.5f, ~terrainLM.value))
				{
					// Spawns only when the ground hit belongs to a terrain layer, testing the hit
					// object's layer bit against the mask.
					if ((1 << hit.transform.gameObject.layer & terrainLM.value) != 0)
					{
						Spawn(enemyType, pos, Quaternion.identity);
					}
				}
				else
				{
					if (_debugLog) Debug.Log("- CheckSphere");
				}
			}
		}
	}

	/// <summary>
	/// Picks a random point within a random area's sphere, with the radius applied on all three
	/// axes, and snaps it through GetTerrainPoint; this needs at least one child SpawnArea.
	/// </summary>
	public Vector3 GetRandomWalkableNavMeshPoint()
	{
		var spawnArea = _spawnAreas[Random.Range(0, _spawnAreas.Length)];
		var randomPos = spawnArea.transform.position + Random.insideUnitSphere * spawnArea.radius;
		return GetTerrainPoint(randomPos);
	}

	private void Spawn(Spawnable.Type type, Vector3 pos, Quaternion rot)
	{
		// No automatic spawn happens while clients are still connecting.
		if (Master.Instance.HasConnectingClients())
		{
			return;
		}

		if (_debugLog) Debug.Log($"SpawnManager.Spawn {type}, {pos}");

		var spawnable = Instantiate(_spawnablePrefabs[type], pos, Quaternion.identity);

		ushort id = GenId();
		
		spawnable.id.Value = id;
		spawnable.gameObject.name = $"{_spawnablePrefabs[type].name}({id})";

		// Registered before the network spawn so that counts include it at once.
		_spawnables.Add(id, spawnable);
		RecalcTypeCount();

		var networkObject = spawnable.networkObject;

		// With connecting clients and the spawn queue enabled, the network spawn goes to Game's
		// queue instead of happening now.
		if (Master.Instance.HasConnectingClients() && AppSettingsManager.Instance.appSettings.system.useSpawnQueue)
		{
			Game.Instance.SpawnEnqueue(networkObject);
		}
		else
		{
			networkObject.Spawn();
		}
	}

	private void DespawnFar()
	{
		// Ids are collected first because RemoveById edits _spawnables, which cannot change while
		// it is being enumerated.
		var list = new List<ushort>();

		foreach (var item in _spawnables)
		{
			// despawnDist above spawnDist leaves a margin, so a freshly spawned creature is not
			// removed until players move further away.
			if (!_manualSpawn.Contains(item.Key) && PlayerManager.Instance.GetMinDistanceToPlayers(item.Value.transform.position) > despawnDist)
			{
				list.Add(item.Key);
			}
		}

		if (_debugLog && list.Count > 0) Debug.Log($"SpawnManager.DespawnFar count={list.Count}");

		foreach (var id in list)
		{
			RemoveById(id);
		}
	}

	private IEnumerator DespawnBySunrise()
	{
		var list = new List<ushort>();

		foreach (var item in _spawnables)
		{
			if (!_manualSpawn.Contains(item.Key))
			{
				// Only CreatureHostile objects in the listed states with despawnBySunrise set are
				// swept; creatures in any other state stay.
				if (item.Value.TryGetComponent<CreatureHostile>(out var creature))
				{
					switch (creature.CurrentState)
					{
						case CreatureBase.State.Idle:
						case CreatureBase.State.Walk:
						case CreatureBase.State.WalkToSpecificPoint:
						case CreatureBase.State.Chase:
						case CreatureBase.State.Tired:
						case CreatureBase.State.RunAway:
							{
								if (creature.despawnBySunrise)
								{
									creature.DigIn();
									list.Add(item.Key);
								}
							}
							break;
					}
				}
			}
		}

		foreach (var id in list)
		{
			// needDespawn is false, so these are only removed from tracking, and no Despawn call
			// is made here after DigIn.
			RemoveById(id, false);
		}

		// A single yield; the whole sweep finishes synchronously before it.
		yield return null;
	}

    public void RemoveById(ushort id, bool needDespawn = true)
	{
		if (_debugLog) Debug.Log($"SpawnManager.RemoveById {id}");

		// Unknown ids are ignored, but the manual list is still cleaned and the counts rebuilt.
		if (_spawnables.ContainsKey(id))
		{
			if (needDespawn)
			{
				_spawnables[id].networkObject.Despawn();
			}
			_spawnables.Remove(id);
		}

		if (_manualSpawn.Contains(id))
		{
			_manualSpawn.Remove(id);
		}

		RecalcTypeCount();
    }

	private void OnDrawGizmos()
	{
		if (!drawGizmo || !running)
		{
			return;
		}

		foreach (var item in _spawnables)
		{
			Gizmos.DrawRay(item.Value.transform.position, Vector3.up * 10f);
		}
	}
	
	/// <summary>
	/// Unless forcePosition is set, pos is snapped to the ground found by a downward ray, and the
	/// call fails with a null spawnable when the ray hits nothing; with forcePosition, pos is used
	/// as given.
	/// </summary>
	public bool ManualSpawn(Spawnable.Type type, Vector3 pos, Quaternion rot, out Spawnable spawnable, bool forcePosition = false)
	{
		if (_debugLog) Debug.Log($"SpawnManager.ManualSpawn {type}");

		if (!forcePosition)
		{
			spawnable = null;

			if (Physics.Raycast(new Ray(pos + Vector3.up * raycastHeight, Vector3.down), out RaycastHit hit, raycastHeight * 2, groundLM))
			{
				if (_debugLog) Debug.Log($"- Raycast");

				// Sets y to the hit height: the ray starts at pos.y + raycastHeight, so pos.y 10,
				// raycastHeight 50 and hit distance 45 give y 15.
				pos.y = (pos.y + raycastHeight) - hit.distance;
			}
			else
			{
				return false;
			}
		}

		// Unlike Spawn, this ignores caps, the tavern zone and connecting clients, and it uses the
		// given rotation.
		spawnable = Instantiate(_spawnablePrefabs[type], pos, rot);

		ushort id = GenId();
		
		spawnable.id.Value = id;
		spawnable.gameObject.name = $"{_spawnablePrefabs[type].name}({id})M";//m - manual

		_spawnables.Add(id, spawnable);

		// Marked manual so that automatic despawns skip it until ReleaseManuallySpawned or
		// RemoveById runs.
		_manualSpawn.Add(id);
		RecalcTypeCount();

		var networkObject = spawnable.networkObject;

		if (Master.Instance.HasConnectingClients() && AppSettingsManager.Instance.appSettings.system.useSpawnQueue)
		{
			Game.Instance.SpawnEnqueue(networkObject);
		}
		else
		{
			networkObject.Spawn();
		}

		if (_debugLog) Debug.Log($"- ok id={id}");

		return true;
	}

	public void ReleaseManuallySpawned(ushort id)
	{
		if (_debugLog) Debug.Log($"SpawnManager.ReleaseManuallySpawned {id}");

		if (_manualSpawn.Contains(id))
		{
			_manualSpawn.Remove(id);
		}
	}

	/// <summary>
	/// Casts down from raycastHeight above y 0, so the result takes the ground height of the hit,
	/// and on a miss y stays 0.
	/// </summary>
	public Vector3 GetTerrainPoint2(Vector3 pos)
	{
		pos.y = 0f;

		if (Physics.Raycast(new Ray(pos + Vector3.up * raycastHeight, Vector3.down), out RaycastHit hit, raycastHeight * 2, groundLM))
		{
			if (_debugLog) Debug.Log("- Raycast");

			pos.y = raycastHeight - hit.distance;
		}

		return pos;
	}

	public Vector3 GetTerrainPoint3(Vector3 pos)
	{
		// SampleHeight is relative to the terrain, so the terrain's world y is added.
		var h = terrain.SampleHeight(pos) + terrain.transform.position.y;
		return new Vector3(pos.x, h, pos.z);
	}

	/// <summary>
	/// Tries a NavMesh point within 1 unit of pos first. Next come downward rays from pos raised by
	/// 0 to 58 units in steps of 2, sampling the NavMesh at each hit, and then the sampled terrain
	/// height. The last resort is GetTerrainPoint2, whose result is not checked against the
	/// NavMesh.
	/// </summary>
	public Vector3 GetTerrainPoint(Vector3 pos)
	{
		if (UnityEngine.AI.NavMesh.SamplePosition(pos, out UnityEngine.AI.NavMeshHit hit, 1f, -1))
		{
			return hit.position;
		}
		else
		{
			for (int i = 0; i < 30; i++)
			{
				Vector3 t = pos + new Vector3(0, i * 2, 0);
				Ray ray = new(t, Vector3.down);
				if (Physics.Raycast(ray, out RaycastHit groundHit, raycastHeight * 2, groundLM))
				{
					if (UnityEngine.AI.NavMesh.SamplePosition(groundHit.point, out hit, 1f, -1))
					{
						return hit.position;
					}
				}
			}

			if (UnityEngine.AI.NavMesh.SamplePosition(GetTerrainPoint3(pos), out hit, 1f, -1))
			{
				return hit.position;
			}
		}

		return GetTerrainPoint2(pos);
	}

	/// <summary>
	/// Players inside the tavern radius are not counted, and the result is at least 1, so with
	/// everyone in the tavern the threshold stays at checkDist.
	/// </summary>
	private int GetPlayerCount()
	{
		int playerCount = PlayerManager.Instance.players.Count;

		foreach (var item in PlayerManager.Instance.players.Values)
		{
			if (Vector3.Distance(_tavernCenter, item.transform.position) < _tavernRadius)
			{
				playerCount--;
			}
		}

		if (playerCount < 1)
		{
			playerCount = 1;
		}

		return playerCount;
	}

	/// <summary>
	/// The full recount covers manual spawns too, so they count toward the type caps.
	/// </summary>
	private void RecalcTypeCount()
	{
		_spawnableTypeCount.Clear();

		foreach (var spawnable in _spawnables.Values)
		{
			if (_spawnableTypeCount.ContainsKey(spawnable.type))
			{
				_spawnableTypeCount[spawnable.type]++;
			}
			else
			{
				_spawnableTypeCount.Add(spawnable.type, 1);
			}
		}
	}
}
