/*
 * Runs a cave instance on the server, restocking it with loot, creatures, chests and a boss, and
 * tracking what is left between visits. Entrance counts reach CheckOnEntrance from outside. A
 * first entrant triggers either a full timed restock or a resume of the saved remainder. The last
 * one leaving records the remainder and clears the cave. The timer flag is rearmed when the
 * day/night hour reaches spawnHour, and save data can restore it along with counts, lever states
 * and the boss result. Boss death is replicated through isBossKilled, and each peer reacts by
 * recolouring boss-room torches and raising the slab.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using Unity.Netcode;
using Random = UnityEngine.Random;
using Object = UnityEngine.Object;

public class CaveSpawnManager : NetworkBehaviour
{
    public static CaveSpawnManager Instance;
    
    [SerializeField] private int minLootObjectsPerPlayer = 4;
    [SerializeField] private int maxLootObjectsPerPlayer = 6;
    
    [SerializeField] private int minChestsPerPlayer = 1;
    [SerializeField] private int maxChestsPerPlayer = 2;

    /// <summary>
    /// Upper bound on random items per chest; FillChestWithLoot draws from 0 up to this value
    /// inclusive.
    /// </summary>
    [SerializeField] [Range(0, 16)] private int maxChestItemsAmount = 5;
    
    [SerializeField] private List<Transform> chestSpawnPositions = new List<Transform>();
    [SerializeField] private List<Transform> lootSpawnPositions = new List<Transform>();

    [SerializeField] private List<Lever> levers = new List<Lever>();
    /// <summary>
    /// Kept index-aligned with levers; Awake seeds it from the levers' current states and LoadGame
    /// may replace it from save data.
    /// </summary>
    [HideInInspector] public List<bool> leverStates = new List<bool>();

    [SerializeField] private List<Spawnable.Type> creatureTypes = new List<Spawnable.Type>();
    [SerializeField] private List<Transform> creaturesSpawnPoints = new List<Transform>();

    [SerializeField] private List<Spawnable.Type> bossSummonTypes = new List<Spawnable.Type>();

    [SerializeField] private List<GameObject> portals = new List<GameObject>();
    [SerializeField] private List<WallTorch> caveTorches = new List<WallTorch>();
    [SerializeField] private List<WallTorch> bossRoomTorches = new List<WallTorch>();

    [SerializeField] private int spawnHour;
    
    [SerializeField] private NetworkObject chestPrefab;
    
    [SerializeField] private bool spawnCreatures;
    
    [SerializeField] private NetworkObject bossPrefab;
    [SerializeField] private Transform bossSpawnPoint;
    [SerializeField] private Color bossLightDeathColor;

    [SerializeField] private Animator slabAnimator;
    
    [SerializeField] private BossRoomExit bossRoomExit;

    /// <summary>
    /// Loot, creatures and summons stay in these lists until their onDeath handler removes them, so
    /// list counts are the live remainder.
    /// </summary>
    private List<Vulnerable> spawnedLoot = new List<Vulnerable>();
    private List<Vulnerable> bossSummons = new List<Vulnerable>();

    /// <summary>
    /// Chests persist across cave exits and are only despawned by the next timed restock.
    /// </summary>
    private List<NetworkObject> spawnedChests = new List<NetworkObject>();
    private List<Vulnerable> spawnedCreatures = new List<Vulnerable>();

    /// <summary>
    /// Only the server writes this; its change callback drives the boss-room visuals on every peer.
    /// </summary>
    public NetworkVariable<bool> isBossKilled = new NetworkVariable<bool>(false, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);
    [NonSerialized] public BossCultist boss;

    /// <summary>
    /// Captured in Awake from the first portal's x scale so SetPortals can tween portals back to
    /// it; Awake therefore needs at least one portal.
    /// </summary>
    private float defaultPortalsScale;
    private Coroutine portalsCoroutine;

    public int RemainingLoot { get; private set; }
    public int RemainingCreatures { get; private set; }
    
    /// <summary>
    /// Gate for a full restock: set on server spawn (possibly overridden by a loaded save), rearmed
    /// at spawnHour, and cleared after a restock.
    /// </summary>
    public bool CanSpawnByTimer { get; private set; }

    private void Awake()
    {
        Instance = this;
        foreach (var t in levers)
        {
            leverStates.Add(t.state.Value);
        }
        // Read before any SetPortals tween changes the scale, so it reflects the scene value.
        defaultPortalsScale = portals[0].transform.localScale.x;
    }

    public override void OnNetworkSpawn()
    {
        base.OnNetworkSpawn();
        isBossKilled.OnValueChanged += OnBossKilledChanged;
        if (IsServer)
        {
            // Set before LoadGame so a saved value wins, and a fresh game restocks on the first
            // entry.
            CanSpawnByTimer = true;
            if(SaveManager.Instance.isLoadingGame)
                LoadGame();
            
            // Only the server subscribes, since restocking decisions are server-side.
            DayNight.Instance.hours.OnValueChanged += OnHoursChanged;
        }
        else
        {
            // A client joining after the boss died gets no change callback for the existing value,
            // so the handler is run once by hand to apply torch colours and the slab.
            OnBossKilledChanged(isBossKilled.Value, isBossKilled.Value);
        }
    }
    
    /// <summary>
    /// Runs on server and clients; only a transition to true has an effect, and nothing reverts it
    /// when the value returns to false.
    /// </summary>
    private void OnBossKilledChanged(bool prevValue, bool newValue)
    {
        if (newValue)
        {
            foreach (var t in bossRoomTorches)
            {
                t.SetNewColor(bossLightDeathColor);
            }
            StartCoroutine(RiseSlab());
        }
    }

   

    /// <summary>
    /// Restores cave progress from SaveManager's save data; does nothing when the save has no cave
    /// section.
    /// </summary>
    private void LoadGame()
    {
        var data = SaveManager.Instance.saveData;
        if (data.cave != null)
        {
            RemainingLoot = data.cave.remainingCaveLoot;
            RemainingCreatures = data.cave.remainingCaveCreatures;
            CanSpawnByTimer = data.cave.canSpawnByTimer;
            isBossKilled.Value = data.cave.isBossKilled;
            if (data.cave.levers != null)
            {
                leverStates = data.cave.levers.ToList();
                // Indexes the saved list by levers.Count, so the saved list must hold at least one
                // entry per lever.
                for (var i = 0; i < levers.Count; i++)
                {
                    levers[i].state.Value = leverStates[i];   
                }
            }
        }
    }
        
    private void OnHoursChanged(byte prevValue, byte newValue)
    {
        if(newValue == spawnHour)
            CanSpawnByTimer = true;
    }

    /// <summary>
    /// Reacts to entrance count changes. Only a 0 to 1 transition spawns anything, and any
    /// transition to 0 despawns. Example: with CanSpawnByTimer false and 3 loot, 0 creatures left,
    /// a first entry respawns 3 loot and no chests.
    /// </summary>
    public void CheckOnEntrance(int prevEntrances, int currentEntrances)
    {
        if (currentEntrances == 1 && prevEntrances == 0)
        {
            if (CanSpawnByTimer)
            {
                // Old chests are removed only here, so chests left from an earlier visit stay
                // until the next timed restock.
                DespawnChests();
                SpawnCaveObjects();
                // Syncs the remaining counters to the freshly spawned lists so a later exit or
                // save sees the new totals.
                UpdateRemainingObjects();
                CanSpawnByTimer = false;
            }
            else if (RemainingLoot + RemainingCreatures > 0)
            {
                SpawnCaveObjects(RemainingLoot, RemainingCreatures, false);
            }
        }
        else if (currentEntrances == 0)
        {
            // Skipping the update when nobody was inside avoids overwriting the saved remainder
            // with the empty lists.
            if (prevEntrances > 0)
            {
                UpdateRemainingObjects();
            }
            DespawnCaveObjects();
        }
    }
    
    

    /// <summary>
    /// Subscribed to the boss in SpawnBoss; while the boss is aggroed the quest controller's
    /// lever-close behaviour and battle state are on, and they are turned off when it calms.
    /// </summary>
    private void OnBossIsAgredStateChanged(bool newValue)
    {
        foreach (var t in bossRoomTorches)
        {
            t.LightUpServerRpc();
        }
        if(newValue)
            CaveQuestController.Instance.EnableLeverCloseBehaviour();
        else
            CaveQuestController.Instance.DisableLeverCloseBehaviour();
        CaveQuestController.Instance.SetBattleActive(newValue);
    }

    #region SpawnObjects

    /// <summary>
    /// Copies live lever states into leverStates by index; leverStates must be at least as long as
    /// levers.
    /// </summary>
    public void UpdateLeverStates()
    {
        for (var i = 0; i < levers.Count; i++)
        {
            leverStates[i] = levers[i].state.Value;
        }
    }

    /// <summary>
    /// Remaining counts come straight from the tracked lists, which the death handlers shrink as
    /// objects die.
    /// </summary>
    public void UpdateRemainingObjects()
    {
        RemainingLoot = spawnedLoot.Count;
        RemainingCreatures = spawnedCreatures.Count;
    }
    
    /// <summary>
    /// Set lootItemsCount, creaturesCount to -1 to spawn rantom amount
    /// </summary>
    public void SpawnCaveObjects(int lootItemsCount = -1, int creaturesCount = -1, bool needSpawnChests = true)
    {
        // Loot always spawns; creatures depend on the spawnCreatures setting, and the boss also
        // needs the quest flag and an unkilled boss.
        SpawnLoot(lootItemsCount);
        
        if (spawnCreatures)
        {
            SpawnCreatures(creaturesCount);
        }

        if (needSpawnChests)
        {
            SpawnChests();
        }

        if (CaveQuestController.Instance.canSpawnBossByQuest && !isBossKilled.Value)
        {
            SpawnBoss();
        }

        // When the boss is already dead, torches are relit and the slab raised again, since these
        // scene effects are not restored on their own.
        if (isBossKilled.Value)
        {
            foreach (var t in bossRoomTorches)
            {
                t.LightUpServerRpc();
                StartCoroutine(RiseSlab());
            }
        }
    }

    private void SpawnCreatures(int creaturesCount = -1)
    {
        // Random.Range with ints excludes its upper bound, so with 2 players this picks 2..6 and
        // doubles it to 4..12 creatures.
        var rCreaturesCount = 2 * Random.Range(PlayerManager.Instance.players.Count, PlayerManager.Instance.players.Count * 3 + 1);
        creaturesCount = creaturesCount == -1 ? rCreaturesCount : creaturesCount;
        // Ordering by fresh Guids shuffles the points, and indexing by i gives each creature its
        // own point.
        var shuffledSpawnPoints = creaturesSpawnPoints.OrderBy(n => Guid.NewGuid()).ToList(); 
        for (var i = 0; i < creaturesCount; i++)
        {
            var randIndexCreature = Random.Range(0, creatureTypes.Count);
            Spawnable.Type type = creatureTypes[randIndexCreature];
            // Only creatures that spawn and carry a Vulnerable are tracked; others do not count
            // toward RemainingCreatures.
            if (SpawnManager.Instance.ManualSpawn(type, shuffledSpawnPoints[i].position, Quaternion.identity, out var spawnable)
                && spawnable.TryGetComponent(out Vulnerable vulnerable))
            {
                spawnedCreatures.Add(vulnerable);
                vulnerable.onDeath += OnCreatureDeath;
            }
        }
    }
    
    private void SpawnLoot(int lootItemsCount = -1)
    {
        // With 2 players, min 4 and max 6 per player, Range(8, 13) gives 8..12, doubled to 16..24
        // loot objects.
        var rLootItemsCount = 2 * Random.Range(PlayerManager.Instance.players.Count * minLootObjectsPerPlayer, PlayerManager.Instance.players.Count * maxLootObjectsPerPlayer + 1);
        lootItemsCount = lootItemsCount == -1 ? rLootItemsCount : lootItemsCount;
        var shuffledPositions = lootSpawnPositions.OrderBy(n => Guid.NewGuid()).ToList();
        for (var i = 0; i < lootItemsCount; i++)
        {
            var spawnPos = shuffledPositions[i].position;
            var spawnRot = shuffledPositions[i].rotation;
            // Even odds between the two loot types.
            Spawnable.Type type = Random.value > 0.5 ? Spawnable.Type.Scull : Spawnable.Type.Mask;
            if (SpawnManager.Instance.ManualSpawn(type, spawnPos, spawnRot, out var spawnable))
            {
                if (spawnable.TryGetComponent(out Vulnerable vulnerable))
                {
                    spawnedLoot.Add(vulnerable);
                    vulnerable.onDeath += OnLootDestroy;
                }
            }
        }
    }
    
    private void SpawnChests()
    {
        // Unlike loot and creatures, chest count is not doubled: 2 players with 1..2 each give
        // Range(2, 5), so 2..4 chests.
        var chestAmount = Random.Range(PlayerManager.Instance.players.Count * minChestsPerPlayer, PlayerManager.Instance.players.Count * maxChestsPerPlayer + 1);
        var shuffledPositions = chestSpawnPositions.OrderBy(_ => Guid.NewGuid()).ToList();
        for (var i = 0; i < chestAmount; i++)
        {
            var spawnPos = shuffledPositions[i].position;
            var spawnRot = shuffledPositions[i].rotation;
            var chest = Instantiate(chestPrefab, spawnPos, spawnRot);
            spawnedChests.Add(chest);
            var newObject = chest;
            // While clients are still connecting and the setting is on, spawning goes through the
            // game's queue instead of spawning immediately.
            if (Master.Instance.HasConnectingClients() && AppSettingsManager.Instance.appSettings.system.useSpawnQueue)
            {
                Game.Instance.SpawnEnqueue(newObject);
            }
            else
            {
                newObject.Spawn(false);
            }
            // Filling happens right after the spawn call, so a queued chest is filled before it is
            // actually network-spawned.
            if (chest.TryGetComponent(out ContainerNet container))
            {
                FillChestWithLoot(container);
            }
        }
    }

    private void FillChestWithLoot(ContainerNet container)
    {
        // Random.Range(0, maxChestItemsAmount + 1) includes the configured maximum; each item is
        // placed one unit above the chest.
        for (var i = 0; i < Random.Range(0, maxChestItemsAmount + 1); i++)
        {
            container.AddNewItem(ItemManager.Instance.GetCommonLootItem(), container.transform.position + Vector3.up);
        }
    }

    #endregion

    #region DespawnObjects

    private void DespawnChests()
    {
        if(spawnedChests.Count == 0)
            return;

        // Despawn(true) also destroys each chest; chests already despawned elsewhere are skipped.
        for (var i = spawnedChests.Count - 1; i >= 0; i--)
        {
            var chest = spawnedChests[i];
            if (chest.IsSpawned)
            {
                chest.Despawn(true);
            }
        }
        spawnedChests.Clear();
    }
    
    private void DespawnCaveObjects()
    {
        // Living creatures are killed so their death logic runs, while ones already at zero hp are
        // just network-despawned.
        foreach (var vulnerable in spawnedCreatures.ToList())
        {
            if (vulnerable != null)
            {
                if (vulnerable.hp.Value > 0)
                {
                    vulnerable.Kill();
                }
                else
                {
                    if (vulnerable.TryGetComponent(out NetworkObject networkObject))
                    {
                        if (networkObject.IsSpawned)
                        {
                            networkObject.Despawn();
                        }
                    }
                }
            }
        }
        // Iterates a copy: Kill raises onDeath, whose handler removes the creature from the list.
        spawnedCreatures.Clear();
        
        // Loot is despawned directly without killing, so OnLootDestroy does not fire and its
        // subscription is not removed here.
        foreach (var vulnerable in spawnedLoot)
        {
            if (vulnerable != null)
            {
                if (vulnerable.TryGetComponent(out NetworkObject networkObject))
                {
                    if (networkObject.IsSpawned)
                    {
                        networkObject.Despawn();
                    }
                }
            }
        }
        spawnedLoot.Clear();

        // The boss is despawned on exit but isBossKilled is untouched, so an unkilled boss is
        // respawned on the next restock.
        if (boss != null)
        {
            if (boss.TryGetComponent(out NetworkObject networkObject))
            {
                if (networkObject.IsSpawned)
                {
                    networkObject.Despawn();
                }
            }
        }
    }
    
    #endregion
    
    /// <summary>
    /// Unsubscribes first so a second death event from the same object cannot run this handler
    /// again.
    /// </summary>
    private void OnCreatureDeath(Vulnerable vulnerable)
    {
        vulnerable.onDeath -= OnCreatureDeath;
        if (spawnedCreatures.Contains(vulnerable))
            spawnedCreatures.Remove(vulnerable);
        UpdateRemainingObjects();
    }

    private void OnLootDestroy(Vulnerable vulnerable)
    {
        vulnerable.onDeath -= OnLootDestroy;
        if (spawnedLoot.Contains(vulnerable))
            spawnedLoot.Remove(vulnerable);
        UpdateRemainingObjects();
    }

    /// <summary>
    /// Summons are killed before the flag flips, so the boss-room visuals start after the fight has
    /// ended.
    /// </summary>
    private void OnBossDeath(Vulnerable bossVulnerable)
    {
        KillBossSummons();
        isBossKilled.Value = true;
    }

    /// <summary>
    /// The slab rises three seconds after the boss-death visuals start.
    /// </summary>
    private IEnumerator RiseSlab()
    {
        yield return new WaitForSeconds(3f);
        slabAnimator.SetTrigger("Rise");
    }

    /// <summary>
    /// Server-side boss creation: spawn or enqueue like chests, then scale hp for the current
    /// player count and hook death, aggro and the exit.
    /// </summary>
    public void SpawnBoss()
    {
        var newBoss = Instantiate(bossPrefab, bossSpawnPoint.position, Quaternion.identity);
        boss = newBoss.GetComponent<BossCultist>();
        var newObject = newBoss;
        if (Master.Instance.HasConnectingClients() && AppSettingsManager.Instance.appSettings.system.useSpawnQueue)
        {
            Game.Instance.SpawnEnqueue(newObject);
        }
        else
        {
            newObject.Spawn(false);
        }
        boss.ScaleHpByPlayersCount();
        boss.GetComponent<Vulnerable>().onDeath += OnBossDeath;
        boss.OnBossIsAgredStateChanged += OnBossIsAgredStateChanged;
        // Lets the boss-room exit read the current boss instance.
        bossRoomExit.bossCultist = boss;
    }

    public void SpawnSummons()
    {
        StartCoroutine(IESpawnSummons());
    }

    private IEnumerator IESpawnSummons()
    {
        // Upper bound is exclusive: with 2 players this gives 2 or 3 summons, and with one player
        // always exactly 1.
        var enemiesAmount = Random.Range(PlayerManager.Instance.players.Count, PlayerManager.Instance.players.Count * 2);
        
        // Delay before the first summon; later ones follow every 0.3 seconds.
        yield return new WaitForSeconds(1.8f);

        for (var i = 0; i < enemiesAmount; i++)
        {
            var rNum = Random.Range(0, bossSummonTypes.Count);
            var pNum = Random.Range(0, portals.Count);
            var portal = portals[pNum];
            // Each summon appears at a terrain point near a randomly chosen portal.
            var spawnAroundPoint = SpawnManager.Instance.GetTerrainPoint(portal.transform.position);
            if (SpawnManager.Instance.ManualSpawn(bossSummonTypes[rNum], spawnAroundPoint, Quaternion.identity, out var spawnable))
            {
                var creatureHostile = spawnable.GetComponent<CreatureHostile>();
                creatureHostile.ForceChasePlayer();
                // Integer division halves attack power, rounding down: 15 becomes 7.
                creatureHostile.attackPower = (short)(creatureHostile.attackPower / 2);
                spawnable.transform.DOScale(1f, 1f).From(0f); // Scaling pop effect
                var vulnerable = spawnable.GetComponent<Vulnerable>();
                // Summons start at a third of max hp, for example 90 max gives 30.
                vulnerable.hpInit = (ushort)(vulnerable.hpMax.Value / 3);
                vulnerable.hp.Value = vulnerable.hpInit;
                // Sends the portal index rather than the object, so each client resolves it
                // against its own portals list, which must be in the same order on every peer.
                DoPortalPunchAnimationClientRpc(pNum);
                if (spawnable.TryGetComponent(out Vulnerable monster))
                {
                    bossSummons.Add(monster);
                    monster.onDeath += OnSummonDeath;
                }
            }
            yield return new WaitForSeconds(0.3f);
        }
    }
    
    [ClientRpc]
    public void DoPortalPunchAnimationClientRpc(int portalIndex)
    {
        var portal = portals[portalIndex];
        portal.transform.DOPunchScale(Vector3.one * 1.5f, 0.6f, 10, 5).SetEase(Ease.InOutBack); // Punch effect
    }
    
    [ClientRpc]
    public void SetPortalsClientRpc(bool isEnabled)
    {
        if (portalsCoroutine != null)
            StopCoroutine(portalsCoroutine);
        portalsCoroutine = StartCoroutine(SetPortals(isEnabled));
    }
    
    /// <summary>
    /// Walks portals from last to first with a 0.2 second stagger; disabled portals are only
    /// deactivated after their shrink tween completes.
    /// </summary>
    private IEnumerator SetPortals(bool isEnabled)
    {
        for (var i = portals.Count - 1; i >= 0; i--) // Gradually enabling with effect from top to bottom
        {
            GameObject tempPortal = portals[i];
            if (isEnabled)
            {
                tempPortal.transform.DOScale(defaultPortalsScale, 0.5f).From(0f).SetEase(Ease.OutBack);
                tempPortal.SetActive(true);
            }
            else
            {
                tempPortal.transform.DOScale(0f, 0.5f).SetEase(Ease.InBack).OnComplete(()=>tempPortal.SetActive(false));
            }
            yield return new WaitForSeconds(0.2f);
        }
    }
    
    /// <summary>
    /// Removes summons without killing them, so no death effects run; the list ends empty.
    /// </summary>
    public void DespawnBossSummons()
    {
        for (var i = bossSummons.Count - 1; i >= 0; i--)
        {
            var summon = bossSummons[i];
            bossSummons.Remove(summon);
            summon.GetComponent<NetworkObject>().Despawn();
        }
        bossSummons.Clear();
    }

    /// <summary>
    /// Sends 1000 damage to each summon; their death handlers then remove them from bossSummons.
    /// </summary>
    public void KillBossSummons()
    {
        for (var i = bossSummons.Count - 1; i >= 0; i--)
        {
            bossSummons[i].HitServerRpc(1000);
        }
    }
    
    private void OnSummonDeath(Vulnerable vulnerable)
    {
        vulnerable.onDeath -= OnSummonDeath;
        if (bossSummons.Contains(vulnerable))
            bossSummons.Remove(vulnerable);
    }

    /// <summary>
    /// Fires the all-torches event when the search for an unlit cave torch comes back empty.
    /// </summary>
    public void CheckAllTorchesAchievement()
    {
        if(caveTorches.Find(x => !x.isLightUp.Value) == false)
            Game.Instance.InvokeGameEvent(GameEvent.AllCaveTorchesFired);
    }

    /// <summary>
    /// Mirrors OnNetworkSpawn: clients only subscribed to isBossKilled, so they stop there, while
    /// the server also drops its hour and boss subscriptions.
    /// </summary>
    public override void OnNetworkDespawn()
    {
        base.OnNetworkDespawn();
        isBossKilled.OnValueChanged -= OnBossKilledChanged;
        if (!IsServer)
            return;
        
        DayNight.Instance.hours.OnValueChanged -= OnHoursChanged;

        if (boss != null)
        {
            boss.OnBossIsAgredStateChanged -= OnBossIsAgredStateChanged;
            boss.GetComponent<Vulnerable>().onDeath -= OnBossDeath;
        }
    }
}
