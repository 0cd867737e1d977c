/*
 * Runs food delivery quests: it checks whether one can start, picks one or two distinct menu
 * dishes, packs them with a new customer id into a GenericQuestRaw, and spawns a networked
 * customer at a free spawn point. The raw data vector carries everything: x is the customer id,
 * and y and z are the dish item ids, with z zero for a single dish. GetQuestData turns that vector
 * back into tasks and a reward. Spawn point occupancy lives in customerSpawnPointsState, which
 * RestoreQuest sets and RemoveCustomer clears; RemoveCustomer also completes or fails the quest
 * through QuestManager.
 */
using System;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;


public class FoodDeliveryController : NetworkBehaviour, IGenericQuestController
{
    /// <summary>
    /// Set by the first Awake; later instances log an error and leave it unchanged.
    /// </summary>
    public static FoodDeliveryController Instance;

    /// <summary>
    /// Computed once in Awake from the DebugLog switches, and it gates only the verbose logs.
    /// </summary>
    private bool _debugLog;


    public FoodDeliveryCustomer customerPrefab;
    public Sprite questIcon;

    public GenericQuestType genericQuestType = GenericQuestType.FoodDelivery;
    public ushort questExpireTime = 300;

    public Transform customerSpawnPointsRoot;
    /// <summary>
    /// World positions of the children of customerSpawnPointsRoot, filled in Awake and by the
    /// Prepare button.
    /// </summary>
    [SerializeField] private Vector3[] customerSpawnPoints;
    /// <summary>
    /// Parallel to customerSpawnPoints: zero means the point is free, otherwise it holds the
    /// customer id stored by RestoreQuest.
    /// </summary>
    private uint[] customerSpawnPointsState;

    [InspectorButton("Prepare")] public bool prepare;

    /// <summary>
    /// Rebuilds the positions the same way Awake does, run from the editor through the button
    /// above.
    /// </summary>
    private void Prepare()
    {
        customerSpawnPoints = new Vector3[customerSpawnPointsRoot.childCount];
        for (int i = 0; i < customerSpawnPointsRoot.childCount; i++)
        {
            customerSpawnPoints[i] = customerSpawnPointsRoot.GetChild(i).position;
        }
    }


    private void Awake()
    {
        _debugLog = !DebugLog.Instance.logNothing
                    &&
                    (DebugLog.Instance.logAll || DebugLog.Instance.foodDeliveryController);

        if (_debugLog)
        {
            Debug.Log("FoodDeliveryController.Awake");
        }

        // A duplicate returns before the spawn point setup, so its arrays are never built.
        if (Instance != null)
        {
            Debug.LogError("Instance duplicate");
            return;
        }

        Instance = this;

        customerSpawnPoints = new Vector3[customerSpawnPointsRoot.childCount];
        for (int i = 0; i < customerSpawnPointsRoot.childCount; i++)
        {
            customerSpawnPoints[i] = customerSpawnPointsRoot.GetChild(i).position;
        }

        // The state array is sized to match the spawn points, and RestoreQuest repeats this guard.
        if (customerSpawnPointsState == null)
        {
            customerSpawnPointsState = new uint[customerSpawnPoints.Length];
        }

        var isServer = NetworkManager.Singleton.IsServer;
    }


    void Start()
    {
    }


    public GenericQuestType GetGenericQuestType()
    {
        return genericQuestType;
    }

    public bool CanCreate()
    {
        // A delivery asks for a dish from the menu, so it needs an open recipe shown there.
        if (!RecipeManager.Instance.GetOpenRecipes().Exists(x => RecipeManager.Instance.GetRecipeDataById(x).showInMenu)) return false;

        // Here a point counts as free when the low 16 bits of its state are zero.
        foreach (uint state in customerSpawnPointsState)
        {
            if ((ushort)state == 0)
            {
                return true;
            }
        }

        return false;
    }


    //SERVER METHOD
    public GenericQuestRaw CreateQuest(ushort id)
    {
        if (_debugLog)
        {
            Debug.Log($"FoodDeliveryController.StartQuest {id}");
        }

        // Random.Range with int arguments excludes the upper bound, so this yields 1 or 2.
        int dishCount = UnityEngine.Random.Range(1, 3);

        var menuRecipesIds = new List<ushort>(RecipeManager.Instance.GetOpenRecipes());
        menuRecipesIds = menuRecipesIds
            .FindAll(x => RecipeManager.Instance.GetRecipeDataById(x).showInMenu);
        var menuDishItemDataIds = new HashSet<ushort>();
        foreach (var menuRecipeId in menuRecipesIds)
        {
            menuDishItemDataIds.Add(RecipeManager.Instance.GetRecipeDataById(menuRecipeId).itemData.id);
        }
        // Capping by the number of distinct dish items keeps the retry loop below finite: if two
        // menu recipes make the same item, only one dish is asked for.
        dishCount = Mathf.Min(dishCount, menuDishItemDataIds.Count);

        List<ushort> dishItemDataIds = new List<ushort>();
        for (int i = 0; i < dishCount; i++)
        {
            var recipeId = menuRecipesIds[UnityEngine.Random.Range(0, menuRecipesIds.Count)];
            var dishItemDataId = RecipeManager.Instance.GetRecipeDataById(recipeId).itemData.id;

            // Redraws until a dish not yet chosen comes up, since several recipes may produce the
            // same item.
            while (dishItemDataIds.Contains(dishItemDataId))
            {
                recipeId = menuRecipesIds[UnityEngine.Random.Range(0, menuRecipesIds.Count)];
                dishItemDataId = RecipeManager.Instance.GetRecipeDataById(recipeId).itemData.id;
            }

            dishItemDataIds.Add(dishItemDataId);
        }


        // Stored in data.x and matched by the delivery tasks built in GetQuestData.
        uint remoteCustomerId = InteractiveManager.Instance.GenId();

        var genericQuestRaw = StartFoodDeliveryQuest(id, dishItemDataIds.ToArray(), remoteCustomerId);

        // Spawning goes through RestoreQuest, the same path that rebuilds a quest from its raw
        // data.
        RestoreQuest(genericQuestRaw);

        Game.Instance.InvokeGameEvent(GameEvent.GenericQuestSpawned);

        return genericQuestRaw;
    }

    //SERVER METHOD
    public void RestoreQuest(GenericQuestRaw raw)
    {
        // Picks a random free spawn point, records the customer id there, links the customer to
        // that point, then spawns it on the network.
        if (_debugLog)
        {
            Debug.Log($"FoodDeliveryController.RestoreQuest {raw.type}, questId={raw.id}, {raw.data}");
        }

        if (customerSpawnPointsState == null)
        {
            customerSpawnPointsState = new uint[customerSpawnPoints.Length];
        }

        List<int> freeSpawnPointsIndexes = new List<int>();
        for (int i = 0; i < customerSpawnPoints.Length; i++)
        {
            if (customerSpawnPointsState[i] == 0)
            {
                freeSpawnPointsIndexes.Add(i);
            }
        }

        // At least one free point is needed, otherwise indexing the empty list throws.
        int pointIndex = freeSpawnPointsIndexes[UnityEngine.Random.Range(0, freeSpawnPointsIndexes.Count)];
        var pos = customerSpawnPoints[pointIndex];
        FoodDeliveryCustomer instance = Instantiate(customerPrefab, pos, Quaternion.identity);
        // Storing the customer id marks the point as taken, and RemoveCustomer resets it to zero.
        customerSpawnPointsState[pointIndex] = (uint)raw.data.x;

        instance.SetRaw(raw);
        _foodDeliveryCustomers.Add(instance, pointIndex);

        var netObj = instance.GetComponent<NetworkObject>();
        // While clients are still connecting and the setting is on, the spawn is queued through
        // Game instead of happening at once.
        if (Master.Instance.HasConnectingClients() && AppSettingsManager.Instance.appSettings.system.useSpawnQueue)
        {
            Game.Instance.SpawnEnqueue(netObj);
        }
        else
        {
            netObj.Spawn();
        }
    }

    //SERVER METHOD
    public GenericQuestRaw StartFoodDeliveryQuest(ushort questId, ushort[] dishItemDataIds, uint remoteCustomerId)
    {
        // The first dish is always read, so the array must hold at least one. Example: dishes {12,
        // 40} for customer 7 give data (7, 12, 40), while dishes {12} leave z unset.
        GenericQuestRaw raw = new GenericQuestRaw();
        raw.id = questId;
        raw.type = GenericQuestType.FoodDelivery;
        raw.data.x = (int)remoteCustomerId;
        raw.data.y = dishItemDataIds[0];
        if (dishItemDataIds.Length > 1)
        {
            if (dishItemDataIds[1] > 0)
            {
                raw.data.z = dishItemDataIds[1];
            }
        }

        return raw;
    }

    //SHARED METHOD
    public QuestData GetQuestData(GenericQuestRaw raw)
    {
        if (_debugLog)
        {
            Debug.Log("FoodDeliveryController.GetQuestData");
        }

        QuestData questData = ScriptableObject.CreateInstance<QuestData>();


        // A zero z means a single dish.
        var taskCount = raw.data.z == 0 ? 1 : 2;
        questData.tasks = new QuestTask[taskCount];
        // The condition value and interactive id take only the low 16 bits of data.x.
        ushort remoteCustomerId = (ushort)raw.data.x;
        ushort[] dishItemDataIds = { (ushort)raw.data.y, (ushort)raw.data.z };
        ushort reward = 0;
        for (int i = 0; i < taskCount; i++)
        {
            var dishId = dishItemDataIds[i];

            ItemData itemData;
            // An unknown dish id is logged, leaves its task slot null and adds no reward.
            if (ItemManager.Instance.GetItemData(dishId, out itemData))
            {
                QuestTask questTask = new QuestTask();
                questTask.name = itemData.name;
                questTask.icon = itemData.icon;
                questTask.hideValue = true;
                questTask.condition = new GameEventCondition();
                questTask.condition.gameEvent = GameEvent.DeliverFoodToCustomer;
                questTask.condition.objectType = itemData.id;
                questTask.condition.value = remoteCustomerId;
                questTask.condition.isCounter = false;
                questTask.interactiveType = new List<InteractiveObject.Type>();
                questTask.interactiveType.Add(InteractiveObject.Type.FoodDeliveryCustomer);
                questTask.interactiveId = remoteCustomerId;

                questData.tasks[i] = questTask;

                reward += itemData.price;


                // Each dish adds its price plus 25 before the doubling below.
                reward += 25;


                if (_debugLog)
                {
                    Debug.Log($"- task dishId={dishId}, remoteCustomerId={remoteCustomerId}");
                }
            }
            else
            {
                Debug.Log($"FDC.GetQuestData no itemData with id={dishId}");
            }
        }


        questData.id = raw.id;
        questData.icon = questIcon;
        questData.title = "GQ_FoodDelivery_Title";
        questData.description = "GQ_FoodDelivery_Description";
        // Example: dishes priced 10 and 30 give reward 10+25+30+25 = 90 and a money reward of 180.
        questData.moneyReward = (ushort)(2f * reward);
        questData.expireTime = questExpireTime;
        return questData;
    }


    public bool CanExpire()
    {
        return false;
    }


    public void OnExpired(ushort id)
    {
    }

    public void CompleteQuest(ushort id)
    {
    }

    //SERVER METHOD
    public void FailQuest(ushort id)
    {
        if (_debugLog)
        {
            Debug.Log($"FDController.FailQuest {id}");
        }

        // Only the first customer with this quest id is marked failed and despawned.
        foreach (var item in _foodDeliveryCustomers)
        {
            if (item.Key.questId == id)
            {
                item.Key.failed = true;
                item.Key.Despawn();
                return;
            }
        }
    }

    /// <summary>
    /// Maps each live customer to the index of its spawn point; RestoreQuest adds entries and
    /// RemoveCustomer drops them.
    /// </summary>
    private Dictionary<FoodDeliveryCustomer, int> _foodDeliveryCustomers = new Dictionary<FoodDeliveryCustomer, int>();

    public void RemoveCustomer(FoodDeliveryCustomer customer, bool fail = false)
    {
        if (_debugLog)
        {
            Debug.Log(
                $"FDController.RemoveCustomer questId={customer.questId}, isActive={QuestManager.Instance.activeQuests.Contains(customer.questId)}");
        }

        // The quest is closed only while it is still active, so a customer removed after its quest
        // ended does not complete it a second time.
        if (QuestManager.Instance.activeQuests.Contains(customer.questId))
        {
            QuestManager.Instance.CompleteQuest(customer.questId, fail);
        }


        // The indexer throws for a customer that RestoreQuest never registered; once the entry is
        // removed, the point is free again for CanCreate and RestoreQuest.
        var freeSpawnPointIndex = _foodDeliveryCustomers[customer];
        customerSpawnPointsState[freeSpawnPointIndex] = 0;
        _foodDeliveryCustomers.Remove(customer);
    }
}
