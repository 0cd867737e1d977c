/*
 * Spawns customers on the server: Update counts a random delay down, and when it expires a
 * coroutine spawns one customer, sometimes after a burst of several. Each spawn picks a body type,
 * rolls the skin, reserves a localized name, starts navigation to the tavern entrance and stores
 * the customer under a unique ushort id in CustomersList, which other code reads and prunes. Name
 * lists load per locale from a JSON file and reload when settings change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Localization.Settings;
using Random = UnityEngine.Random;

public class CustomersManager : NetworkBehaviour {
	public static CustomersManager Instance;

	public List<Transform> spawnPoints = new List<Transform>();
	public Dictionary<ushort, Customer> CustomersList { get; private set; } = new Dictionary<ushort, Customer>();

	private bool _debugLog;

	public Transform debugSpawnPoint;

	public bool canSpawnCutomers;

	[SerializeField] private Transform tavernEnter;

	[SerializeField] private Customer customerPrefab;

	[Header("Burst Spawn")]
	[SerializeField]               private int maxBurstSpawnedCustomers;
	[Range(0, 100)][SerializeField] private int burstSpawnChance;

	[Header("Spawn Timer")]
	[SerializeField]		private int minDelayBetweenSpawn;
	[SerializeField]		private int maxDelayBetweenSpawn;
	[SerializeField]    private int minFreePlacesForBurst = 2;
	[SerializeField]    private int spawnDecreasePerPlayer = 7;
	
	private ObjectNameManager maleNamesManager;
	private ObjectNameManager femaleNamesManager;

	private float currentTimerValue;

	private void Awake() {
		_debugLog = !DebugLog.Instance.logNothing && (DebugLog.Instance.logAll || DebugLog.Instance.customersManager);
		
		// A second instance logs and stops here, skipping the name load and settings subscription,
		// and Instance keeps pointing at the first.
		if (Instance != null) {
			Debug.LogError("Instance duplicate");
			return;
		}
		Instance = this;

		if (_debugLog) {
			Debug.Log("CustomersManager.Awake");
		}

		ParseCustomerNamesJson();
		AppSettingsManager.Instance.onSettingsChange += OnSettingsChange;
	}

	private void Update() {
		// currentTimerValue starts at 0, so the first spawn happens on the first frame where
		// spawning is allowed.
		if (!IsServer || !canSpawnCutomers) return;
		currentTimerValue -= Time.deltaTime;
		
		if (currentTimerValue <= 0) {
			StartCoroutine(SpawnCustomersByTimer());
			// The next delay is drawn as soon as a spawn starts, so the 0.2 second spacing of a
			// burst does not push the timer back.
			currentTimerValue = GetSpawnDelay();
		}
	}

	private void OnSettingsChange(bool newAppSettings) {
		if (newAppSettings) ParseCustomerNamesJson();
	}

	public Transform GetRandomSpawnPoint() {
		return spawnPoints[Random.Range(0, spawnPoints.Count)];
	}

	public int GetFreePlacesAmount() {
		int busyPlaces = 0;
		foreach(KeyValuePair<ushort, Customer> customerPair in CustomersList) {
			// Customers still on their way in (Idle, no seat yet) count as seats taken.
			if(customerPair.Value.CurrentState.Value == CustomerState.Idle) 
				busyPlaces++;
		}
      
		// Example: 10 feed places and 3 idle customers give 7; the clamp keeps the result in 0 to
		// 100.
		return Mathf.Clamp(FeedPlacesManager.Instance.FeedPlaces.Count - busyPlaces, 0, 100);
	}
	
	private float GetSpawnDelay() {
		// Each player shortens both bounds, e.g. 20 to 40 seconds with 2 players and 7 per player
		// gives 6 to 26; bounds at or below zero make the timer expire again on the next frame.
		float min = minDelayBetweenSpawn - spawnDecreasePerPlayer * PlayerManager.Instance.players.Count;
		float max = maxDelayBetweenSpawn - spawnDecreasePerPlayer * PlayerManager.Instance.players.Count;
		return Random.Range(min, max);
	}

	private ushort _idIterator = 0;

	private ushort GenId() {
		// Ids run from 1 to 65534: the counter wraps from ushort.MaxValue back to 1, and ids still
		// in CustomersList are skipped.
		do {
			_idIterator++;
			if (_idIterator == ushort.MaxValue) _idIterator = 1;
		} while (CustomersList.ContainsKey(_idIterator) || _idIterator == 0);

		return _idIterator;
	}

	public IEnumerator SpawnCustomersByTimer(bool debugPosition = false) {
		// Waits one frame while clients connect, then goes on either way.
		if (Master.Instance.HasConnectingClients()) {
			yield return null;
		}

		//if free places are enough, and a random number fits.
		if (GetFreePlacesAmount() >= minFreePlacesForBurst &&
		    Random.Range(0, 100 + 1) <= burstSpawnChance) {
			// Random.Range(0, 101) gives 0 to 100, so the burst chance is burstSpawnChance + 1 in
			// 101; the burst size runs from 2 to maxBurstSpawnedCustomers capped by free places,
			// e.g. max 5 with 3 free gives 2 or 3.
			int maxClampVal = Mathf.Clamp(maxBurstSpawnedCustomers, 2, GetFreePlacesAmount());
			int amount = Random.Range(2, maxClampVal + 1);

			for (int i = 0; i < amount; i++) {
				SpawnSingleCustomer();
				yield return new WaitForSeconds(0.2f);
			}

			yield return null;
		}
		
		// Also runs after a burst, so a burst spawns one customer more than its rolled amount.
		SpawnSingleCustomer();
	}

	public void SpawnSingleCustomer(bool debugPosition = false) {
		Vector3  pos   = debugPosition ? debugSpawnPoint.position : GetRandomSpawnPoint().position;
		Customer clone = Instantiate(customerPrefab, pos, Quaternion.identity);

		CustomerNavigation customerNavigation = clone.GetComponent<CustomerNavigation>();
		CustomerNameManager customerNameManager = clone.GetComponent<CustomerNameManager>();
		CustomerSkins customerSkins = clone.GetComponent<CustomerSkins>();
		NetworkObject networkObject       = clone.GetComponent<NetworkObject>();
		int           humanTypeIndex      = Random.Range(0, 2);
		
		// Spawned before humanTypeIndex is set, so the OnNetworkSpawn subscriptions of the skin
		// and sound components see the change.
		networkObject.Spawn();
		
		clone.humanTypeIndex.Value = humanTypeIndex;

		// Must follow setting humanTypeIndex, because the skin roll reads it to choose the male or
		// female skin count.
		customerSkins.InitializeSkin(humanTypeIndex);

		// Type 1 takes a female name and any other a male one, which matches CustomerSkins for the
		// values 0 and 1 rolled above.
		int nameIdentifierId = (clone.humanTypeIndex.Value == 1 ? femaleNamesManager : maleNamesManager).GetNameIdentifierId();
		
		customerNameManager.nameIdentifierId.Value = nameIdentifierId;
		customerNavigation.Initialize(tavernEnter);
		customerNavigation.WalkToTavern();

		// The id is assigned last, after the customer has started walking.
		ushort id = GenId();
		clone.id.Value = id;
		CustomersList.Add(id, clone);
	}

	public string GetCustomerNameByIdentifier(int humanTypeIndex, int nameIdentifierId) {
		return (humanTypeIndex == 1 ? femaleNamesManager : maleNamesManager).GetNameIdentifierById(nameIdentifierId);
	}

	public void ReleaseName(int humanTypeIndex, int nameIdentifierId) {
		(humanTypeIndex == 1 ? femaleNamesManager : maleNamesManager).ReleaseNameIdentifier(nameIdentifierId);
	}

	public Customer GetCustomerData(ushort customerId) {
		// CustomersList is filled by spawns on the server; a client gets null and an error.
		if (!NetworkManager.Singleton.IsServer) {
			Debug.LogError(
				$"CustomersManager.GetCustomerData Client calling server only method");
			return null;
		}

		if (CustomersList.ContainsKey(customerId)) {
			return CustomersList[customerId];
		}

		Debug.LogError($"CustomersManager.GetCustomerData No customer with id={customerId}");
		return null;
	}

	public void RemoveCustomerFromList(ushort id) {
		// Removing an absent id does nothing; a removed id becomes available to GenId again.
		CustomersList.Remove(id);
	}

	private void ParseCustomerNamesJson() {
		string json =      File.ReadAllText(Application.dataPath + "/StreamingAssets/customerNames.json");
		JObject customers = JObject.Parse(json);
		
		string lang = LocalizationSettings.SelectedLocale.Identifier.Code;

		// A missing language yields null and the next lookup throws, which switches to the English
		// lists; if those are missing too, the reads below throw.
		try {
			customers[lang]["femaleNames"].ToObject<List<string>>();
			customers[lang]["maleNames"].ToObject<List<string>>();
		} catch (Exception) {
			lang = "en";
		}

		List<string> femaleNames =   customers[lang]["femaleNames"].ToObject<List<string>>();
		List<string> maleNames   = customers[lang]["maleNames"].ToObject<List<string>>();

		// Fresh managers replace those from any earlier load.
		maleNamesManager = new ObjectNameManager(maleNames);
		femaleNamesManager = new ObjectNameManager(femaleNames);
	}

	public int GetSimultaneousCustomerCount(GameEvent e, uint obj) {
		if (e != GameEvent.SimultaneousCustomerCount)
			return 0;
		
		// Counts customers that currently have a feed place.
		return CustomersList.ToList().FindAll(x => x.Value.CurrentFeedPlace != null).Count;
	}

	public override void OnNetworkDespawn() {
		// Undoes the settings subscription made in Awake.
		AppSettingsManager.Instance.onSettingsChange -= OnSettingsChange;
	}
}
