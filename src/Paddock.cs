/*
 * Server-side animal pen: a box collider defines the area, and physics box casts over it recount
 * which animals are inside whenever counts are needed. A coroutine started in Start waits until no
 * clients are connecting, then calls IncreasePopulation again and again after random delays. Each
 * cycle recounts, checks both feeders, takes food, spawns one offspring per type with two or more
 * animals, and reports totals through game events. Awake builds the prefab lookup on every peer
 * but creates the count collections only on the server, and OnNetworkSpawn restores feeder levels
 * from save data.
 */
using Unity.Netcode;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;


public class Paddock : NetworkBehaviour {
    /// <summary>
    /// Set by the first Paddock to wake; any later one logs an error and leaves it unchanged.
    /// </summary>
    public static Paddock Instance;


    /// <summary>
    /// Bounds in seconds for the random wait between population cycles;
    /// IncreasePopulationAfterDelay shortens the wait when the pen is crowded.
    /// </summary>
    [SerializeField] private float minIncreasePopulationTime;
    [SerializeField] private float maxIncreasePopulationTime;
    [SerializeField] private int maxAnimalAmount = 10;
    [SerializeField] private LayerMask animalsLayerMask;
    [SerializeField] private BoxCollider castCollider;
    [SerializeField] private PaddockAnimal[] animalPrefabs;

    /// <summary>
    /// Built in Awake from animalPrefabs and keyed by each prefab's AnimalType; SpawnAnimal looks
    /// prefabs up here.
    /// </summary>
    private Dictionary<PaddockAnimal.Type, PaddockAnimal> _animalPrefabs;
    public TavernAnimalsRaidEvent tavernAnimalsRaidEvent;

    public Feeder feederBarley;
    public Feeder feederWater;

    public List<PaddockAnimal.Type> animals;
    /// <summary>
    /// Per-type counts from the last recount; type values also serve as the object id of
    /// AnimalCountInPaddock events, where 0 means the total.
    /// </summary>
    public Dictionary<PaddockAnimal.Type, byte> animalCount;
    private byte currentAnimalCount;

    private bool _debugLog;

    private void Awake() {
        _debugLog = !DebugLog.Instance.logNothing && (DebugLog.Instance.logAll || DebugLog.Instance.paddock);

        if (_debugLog)
            Debug.Log("Paddock.Awake");

        if (Instance != null) {
            Debug.LogError("Instance duplicate");
            return;
        }

        Instance = this;

        // init animal prefabs dictionary
        _animalPrefabs = new Dictionary<PaddockAnimal.Type, PaddockAnimal>();
        foreach (var animal in animalPrefabs) {
            // Dictionary.Add throws on a repeated key, so each prefab in animalPrefabs needs a
            // distinct AnimalType.
            _animalPrefabs.Add(animal.AnimalType, animal);
        }

        // server only from here
        if (!NetworkManager.Singleton.IsServer)
            return;

        // Only the server gets these collections, so UpdInfo, IncreasePopulation and
        // GetAnimalCount need the server-side instance.
        animals = new List<PaddockAnimal.Type>();
        animalCount = new Dictionary<PaddockAnimal.Type, byte>();
    }

    public override void OnNetworkSpawn() {
        base.OnNetworkSpawn();

        if (!IsServer)
            return;

        LoadGame();
    }

    private void LoadGame() {
        if (SaveManager.Instance.saveData.paddock == null)
            return;

        // A spawned supply source takes the saved level through its network variable; an unspawned
        // one gets it stored in savedSupplySource instead.
        if (feederBarley.supplySource.IsSpawned) {
            feederBarley.supplySource.value.Value = SaveManager.Instance.saveData.paddock.barleyFeeder;
        } else {
            feederBarley.supplySource.savedSupplySource = new SavedDevice.SupplySource {
                value = SaveManager.Instance.saveData.paddock.barleyFeeder
            };
        }

        if (feederWater.supplySource.IsSpawned) {
            feederWater.supplySource.value.Value = SaveManager.Instance.saveData.paddock.waterFeeder;
        } else {
            feederWater.supplySource.savedSupplySource = new SavedDevice.SupplySource {
                value = SaveManager.Instance.saveData.paddock.waterFeeder
            };
        }
    }

    private void Start() {
        if (IsServer) {
            StartCoroutine(IncreasePopulationAfterDelay());
        }
    }

    private void OnTriggerEnter(Collider other) {
        // Only colliders on the animal layers count; this test runs before the server check, so
        // clients return early either way.
        if (!animalsLayerMask.Includes(other.gameObject.layer))
            return;

        if (!IsServer)
            return;

        // Reports one arrival, then recounts so the following events carry fresh totals: object 0
        // for all animals, then chicken and pig counts, with 0 for a type missing from the
        // dictionary.
        Game.Instance.InvokeGameEvent(GameEvent.AddAnimalInPaddock, 1, 1);
        UpdInfo();

        Game.Instance.InvokeGameEvent(GameEvent.AnimalCountInPaddock, 0, currentAnimalCount);
        Game.Instance.InvokeGameEvent(GameEvent.AnimalCountInPaddock, (byte) PaddockAnimal.Type.Chicken, animalCount.ContainsKey(PaddockAnimal.Type.Chicken) ? animalCount[PaddockAnimal.Type.Chicken] : 0);
        Game.Instance.InvokeGameEvent(GameEvent.AnimalCountInPaddock, (byte) PaddockAnimal.Type.Pig, animalCount.ContainsKey(PaddockAnimal.Type.Pig) ? animalCount[PaddockAnimal.Type.Pig] : 0);
    }

    public void SpawnAnimal(PaddockAnimal.Type at) {
        // Picks x and z uniformly across the collider's size, centred on this transform's position
        // rather than the bounds centre, and lifts the animal 0.5 above the paddock's y.
        float x = Random.Range(transform.position.x - castCollider.bounds.size.x / 2, transform.position.x + castCollider.bounds.size.x / 2);
        float z = Random.Range(transform.position.z - castCollider.bounds.size.z / 2, transform.position.z + castCollider.bounds.size.z / 2);
        Vector3 location = new Vector3(x, transform.position.y + 0.5f, z);

        // Throws KeyNotFoundException if no prefab has this type; while clients are still
        // connecting and the app setting allows it, spawning goes through the game's queue instead
        // of happening at once.
        NetworkObject animalNetworkObject = Instantiate(_animalPrefabs[at], location, Quaternion.Euler(0, Random.Range(0, 360), 0)).GetComponent<NetworkObject>();
        if (Master.Instance.HasConnectingClients() && AppSettingsManager.Instance.appSettings.system.useSpawnQueue) {
            Game.Instance.SpawnEnqueue(animalNetworkObject);
        } else {
            animalNetworkObject.Spawn();
        }

        // Counters are not touched here; IncreasePopulation updates them itself.
        Game.Instance.InvokeGameEvent(GameEvent.AnimalBorn, (byte) at, 1);
    }

    public void UpdInfo() {
        Vector3 halfExtents = new Vector3(castCollider.bounds.size.x / 2, castCollider.bounds.size.y / 2, castCollider.bounds.size.z / 2);

        // A zero-distance box cast with identity rotation returns the colliders overlapping the
        // collider's axis-aligned bounds, so it works as an overlap test.
        RaycastHit[] animalsHit = Physics.BoxCastAll(castCollider.bounds.center, halfExtents, transform.forward, Quaternion.identity, 0, animalsLayerMask);

        // Counts are rebuilt from scratch on each call and reflect only what this cast found;
        // counters are bytes.
        animals.Clear();
        animalCount.Clear();
        currentAnimalCount = 0;
        foreach (RaycastHit hit in animalsHit) {
            if (hit.transform.TryGetComponent(out PaddockAnimal animal)) {
                if (!animalCount.ContainsKey(animal.AnimalType))
                    animalCount.Add(animal.AnimalType, 1);
                else
                    animalCount[animal.AnimalType]++;
                animals.Add(animal.AnimalType);
                currentAnimalCount++;
            }
        }
    }

    public Vector3 GetRandomPaddockWalkPoint() {
        // Keeps 0.5 away from the x and z edges, while y is drawn over the full height of the
        // bounds.
        return new Vector3(Random.Range(castCollider.bounds.min.x + 0.5f, castCollider.bounds.max.x - 0.5f),
            Random.Range(castCollider.bounds.min.y, castCollider.bounds.max.y),
            Random.Range(castCollider.bounds.min.z + 0.5f, castCollider.bounds.max.z - 0.5f));
    }

    public bool IsAnimalInPaddock(CreaturePaddockAnimal paddockAnimal) {
        Vector3 halfExtents = new Vector3(castCollider.bounds.size.x / 2, castCollider.bounds.size.y / 2, castCollider.bounds.size.z / 2);

        RaycastHit[] animalsHit = Physics.BoxCastAll(castCollider.bounds.center, halfExtents, transform.forward, Quaternion.identity, 0, animalsLayerMask);

        foreach (RaycastHit hit in animalsHit) {
            // Compared by reference, so only the exact component passed in matches.
            if (hit.transform.TryGetComponent(out CreaturePaddockAnimal creaturePaddockAnimal) && creaturePaddockAnimal == paddockAnimal) {
                return true;
            }
        }

        return false;
    }

    public List<CreaturePaddockAnimal> GetPaddockAnimals() {
        Vector3 halfExtents = new Vector3(castCollider.bounds.size.x / 2, castCollider.bounds.size.y / 2, castCollider.bounds.size.z / 2);

        RaycastHit[] animalsHit = Physics.BoxCastAll(castCollider.bounds.center, halfExtents, transform.forward, Quaternion.identity, 0, animalsLayerMask);

        List<CreaturePaddockAnimal> creaturePaddockAnimals = new List<CreaturePaddockAnimal>();
        foreach (RaycastHit hit in animalsHit) {
            if (hit.transform.TryGetComponent(out CreaturePaddockAnimal creaturePaddockAnimal)) {
                creaturePaddockAnimals.Add(creaturePaddockAnimal);
            }
        }

        return creaturePaddockAnimals;
    }

    private System.Collections.IEnumerator IncreasePopulationAfterDelay() {

        // should be loaded first
        while (Master.Instance.HasConnectingClients())
            yield return null;

        // Integer division: with maxAnimalAmount 10, counts 0 to 9 give a coefficient of 1 and
        // counts 10 to 19 give 2, halving the delay; a maxAnimalAmount of zero throws here. The
        // count is whatever the last recount or breeding left.
        float overPopulationCoefficient = 1 + currentAnimalCount / maxAnimalAmount;
        float delay = Random.Range(minIncreasePopulationTime, maxIncreasePopulationTime) / overPopulationCoefficient;
        yield return new WaitForSeconds(delay);
        IncreasePopulation();
        // Runs itself again as a nested coroutine, so the cycle repeats for as long as the
        // coroutine keeps running.
        yield return IncreasePopulationAfterDelay();
    }

    private void IncreasePopulation() {
        UpdInfo();

        // not enough food
        if (!feederBarley.IsCanBreed() || !feederWater.IsCanBreed()) {
            // A shortage in either feeder starts the raid event and skips breeding, and this check
            // comes before the overpopulation check.
            tavernAnimalsRaidEvent.StartRaidEvent(true);
            return;
        }

        // too much animals
        if (currentAnimalCount >= maxAnimalAmount)
            return;

        // Food is taken once per cycle, even when no type qualifies to breed.
        feederBarley.DecreaseFoodAmount();
        feederWater.DecreaseFoodAmount();

        List<PaddockAnimal.Type> typesOfAnimalsAbleToBreed = new List<PaddockAnimal.Type>();
        foreach (var pair in animalCount) {
            // A type needs at least two animals: three chickens and one pig produce one chicken
            // and no pig.
            if (pair.Value > 1) {
                typesOfAnimalsAbleToBreed.Add(pair.Key);
            }
        }

        // The cap is checked only before this loop, so 9 animals with two breeding types end at
        // 11. New animals are missing from the last cast, so the counts are raised here before the
        // events report them.
        for (int i = 0; i < typesOfAnimalsAbleToBreed.Count; i++) {
            SpawnAnimal(typesOfAnimalsAbleToBreed[i]);
            currentAnimalCount++;
            animalCount[typesOfAnimalsAbleToBreed[i]]++;
            Game.Instance.InvokeGameEvent(GameEvent.AnimalCountInPaddock, 0, currentAnimalCount);
            Game.Instance.InvokeGameEvent(GameEvent.AnimalCountInPaddock, (byte) typesOfAnimalsAbleToBreed[i], animalCount[typesOfAnimalsAbleToBreed[i]]);
        }
    }

    public int GetAnimalCount(GameEvent e, uint obj) {
        if (e != GameEvent.AnimalCountInPaddock)
            return 0;

        UpdInfo();

        // Object 0 asks for the total; any other value is read as a PaddockAnimal.Type, and a type
        // with no animals gives 0.
        if (obj == 0) {
            return currentAnimalCount;
        }

        var at = (PaddockAnimal.Type) obj;

        if (!animalCount.ContainsKey(at))
            return 0;

        return animalCount[at];
    }
}
