/*
 * Networked registry of recipe definitions plus the shared recipe state: which recipes are in the
 * menu, which secret recipes have been found, and how often each dish has been served recently.
 * Awake indexes the hub's recipes by recipe id, product item id and collectible item id. It also
 * builds the three NetworkLists, either empty or from SaveManager's loaded data, and records the
 * positions of the scene's secret collectibles before removing them. On spawn the server
 * re-creates collectibles only for recipes still closed and listens to game events: served dishes
 * raise their counts and time events lower them. The counts drive variety, which scales experience
 * and, through it, money.
 */
using Unity.Netcode;
using UnityEngine;
using System.Collections.Generic;

public class RecipeManager : NetworkBehaviour
{
    /// <summary>
    /// Singleton set in Awake; a second instance logs an error and returns early, leaving its maps
    /// and lists unbuilt.
    /// </summary>
    public static RecipeManager Instance;
    private bool _debugLog;

    public RecipeDataHub recipeDataHub;
    /// <summary>
    /// Recipe id to definition; the first entry with a given id wins and later duplicates are only
    /// logged.
    /// </summary>
    private Dictionary<ushort, RecipeData> _recipeData;
    /// <summary>
    /// Collectible recipe item id to recipe id, filled only for recipes that have a
    /// recipeCollectibleItemData.
    /// </summary>
    private Dictionary<ushort, ushort> _recipeIdByRecipeItemDataId;
    /// <summary>
    /// Product item id to recipe id; Dictionary.Add throws if two recipes share a product item id.
    /// </summary>
    private Dictionary<ushort, ushort> _recipeIdByProductItemDataId;

    /// <summary>
    /// Pairs of product item id (x) and repetition count (y), synced to clients and written to the
    /// save; an entry whose count reaches 0 can stay in the list until DecreaseAllDishCount removes
    /// it.
    /// </summary>
    public NetworkList<V2Ushort> dishCount;
    //ид рецептов, которые попали в меню
    public NetworkList<ushort> menuRecipes;
    public CollectibleRecipe collectibleRecipePrefab;
    public CollectibleRecipe[] secretCollectibles;
    /// <summary>
    /// Server-only record of where each scene-placed secret collectible stood, keyed by its recipe
    /// id, used in OnNetworkSpawn to place fresh prefabs.
    /// </summary>
    private Dictionary<ushort, Vector3> _secretCollectiblePos;
    //ид секретных рецептов, которые открыты
    public NetworkList<ushort> secretRecipes;

    [InspectorButton(nameof(LogOpenRecipes))]
    public bool logOpenRecipes;
    [InspectorButton(nameof(LogDishCount))]
    public bool logDishCount;
    /// <summary>
    /// Inspector debugging helpers, invoked through the InspectorButton fields above.
    /// </summary>
    void LogOpenRecipes()
    {
        List<ushort> r = GetOpenRecipes();
        Debug.Log($"RecipeManager.LogOpenRecipes open={r.Count}, menu={menuRecipes.Count}");
        foreach (var item in r) { Debug.Log($"- {item}"); }
    }
    void LogDishCount()
    {
        Debug.Log($"RecipeManager.LogDishCount open={dishCount.Count}");
        foreach (var item in dishCount) { Debug.Log($"- {item}, {GetItemVarietyNormalized(item.x)}, {GetItemVarietyPercent(item.x)}"); }
    }

    void Awake()
    {
        _debugLog = !DebugLog.Instance.logNothing && (DebugLog.Instance.logAll || DebugLog.Instance.recipeManager);
        if (_debugLog) { Debug.Log("RecipeManager.Awake"); }

        if (Instance != null) { Debug.LogError("Instance duplicate"); return; }
        Instance = this;

        _recipeData = new Dictionary<ushort, RecipeData>();
        _recipeIdByRecipeItemDataId = new Dictionary<ushort, ushort>();
        _recipeIdByProductItemDataId = new Dictionary<ushort, ushort>();
        for (byte i = 0; i < recipeDataHub.recipeData.Length; i++)
        {
            if (!_recipeData.ContainsKey(recipeDataHub.recipeData[i].id))
            {
                _recipeData.Add(recipeDataHub.recipeData[i].id, recipeDataHub.recipeData[i]);
            }
            else
            {
                Debug.LogError($"RecipeDataHub.Awake ERROR: Duplicate recipe data id {recipeDataHub.recipeData[i].id}");
            }
            _recipeIdByProductItemDataId.Add(recipeDataHub.recipeData[i].itemData.id, recipeDataHub.recipeData[i].id);
            if (recipeDataHub.recipeData[i].recipeCollectibleItemData != null)
            {
                _recipeIdByRecipeItemDataId.Add(recipeDataHub.recipeData[i].recipeCollectibleItemData.id, recipeDataHub.recipeData[i].id);
            }
        }

        // Only a server loading a save restores the lists; clients and new games start with empty
        // lists, and the server's contents reach clients through NetworkList sync.
        if (NetworkManager.Singleton.IsServer && SaveManager.Instance.isLoadingGame)
        {
            LoadGame();
        }
        else
        {
            menuRecipes = new NetworkList<ushort>();
            secretRecipes = new NetworkList<ushort>();
            dishCount = new NetworkList<V2Ushort>();
        }

        if (NetworkManager.Singleton.IsServer)
        {
            // Positions must be read before the loop below removes the placed objects, since their
            // transforms are gone afterwards.
            _secretCollectiblePos = new Dictionary<ushort, Vector3>();
            foreach (var item in secretCollectibles)
            {
                _secretCollectiblePos.Add(item.recipe.id, item.transform.position);
            }
        }

        //NetworkObject despawn and destroy
        foreach (var item in secretCollectibles)
        {
            // Every scene-placed secret collectible is removed on every peer, spawned ones by
            // despawn with destroy and the rest by a local Destroy, so only server-created
            // instances remain.
            NetworkObject n = item.GetComponent<NetworkObject>();
            if (n.IsSpawned) { n.Despawn(true); }
            else { Destroy(item.gameObject); }
        }
    }

    /// <summary>
    /// Each list is built from its saved array when that array has entries, otherwise it starts
    /// empty; null arrays come from new games, from sections skipped at save time, or from demo
    /// saves cleared by SaveManager.
    /// </summary>
    void LoadGame()
    {
        if (_debugLog) { Debug.Log("RecipeManager.LoadGame"); }

        if (SaveManager.Instance.saveData.menuRecipes != null && SaveManager.Instance.saveData.menuRecipes.Length > 0)
        {
            menuRecipes = new NetworkList<ushort>(SaveManager.Instance.saveData.menuRecipes);
        }
        else { menuRecipes = new NetworkList<ushort>(); }
        
        if (SaveManager.Instance.saveData.secretRecipes != null && SaveManager.Instance.saveData.secretRecipes.Length > 0)
        {
            secretRecipes = new NetworkList<ushort>(SaveManager.Instance.saveData.secretRecipes);
        }
        else { secretRecipes = new NetworkList<ushort>(); }

        if (SaveManager.Instance.saveData.dishCount != null && SaveManager.Instance.saveData.dishCount.Length > 0)
        {
            dishCount = new NetworkList<V2Ushort>(SaveManager.Instance.saveData.dishCount);
        }
        else { dishCount = new NetworkList<V2Ushort>(); }
    }

    public override void OnNetworkSpawn()
    {
        base.OnNetworkSpawn();
        if (_debugLog) { Debug.Log("RecipeManager.OnNetworkSpawn"); }

        // Clients stop here, so only the server spawns collectibles and reacts to game events.
        if (!IsServer) { return; }

        foreach (var item in _secretCollectiblePos)
        {
            if (_debugLog) { Debug.Log($"- Spawn recipe id={item.Key}, open={IsRecipeOpen(item.Key)}"); }
            // Secret recipes already found get no collectible, so after loading they cannot be
            // picked up again.
            if (!IsRecipeOpen(item.Key))
            {
                CollectibleRecipe cr = Instantiate(collectibleRecipePrefab, item.Value, Quaternion.identity);
                cr.recipe = GetRecipeDataById(item.Key);
                cr.GetComponent<InteractiveObject>().typeId.Value = item.Key; //only for save

                NetworkObject colNo = cr.GetComponent<NetworkObject>();
                // While clients are still connecting and the spawn queue setting is on, the spawn
                // is handed to Game's queue instead of happening now.
                if (Master.Instance.HasConnectingClients() && AppSettingsManager.Instance.appSettings.system.useSpawnQueue)
                {
                    Game.Instance.SpawnEnqueue(colNo);
                }
                else
                {
                    colNo.Spawn(false);
                }
            }
        }

        // Paired with the unsubscribe in OnNetworkDespawn; both run only on the server.
        Game.Instance.onGameEvent += OnGameEvent;
    }

    public override void OnNetworkDespawn()
    {
        base.OnNetworkDespawn();
        if (!IsServer) { return; }

        Game.Instance.onGameEvent -= OnGameEvent;
    }

    private void OnGameEvent(GameEvent gameEvent, uint obj, int value)
    {
        if (gameEvent == GameEvent.Time)
        {
            if (obj == 1)//12 hours
            {
                // Each qualifying time event lowers every dish count by one, so repetition fades
                // as game time passes.
                DecreaseAllDishCount(1);
            }
        }
        if (gameEvent == GameEvent.DishServed)
        {
            DishServed((ushort)obj);
        }
    }

    /// <summary>
    /// Returns null and logs an error when the id is unknown.
    /// </summary>
    public RecipeData GetRecipeDataById(ushort id)
    {
        if (_recipeData.ContainsKey(id))
        {
            return _recipeData[id];
        }
        Debug.LogError($"RecipeDataHub.GetRecipeDataById ERROR: No recipe data with this name {id}");
        return null;
    }

    public bool GetRecipeDataById(ushort id, out RecipeData rd)
    {
        if  (_recipeData.ContainsKey(id))
        {
            rd = _recipeData[id];  
            return true;
        }
        Debug.LogError($"RecipeDataHub.GetRecipeDataById ERROR: No recipe data with this id {id}");
        rd = null;
        return false;
    }

    public RecipeData GetRecipeDataByRecipeItemDataId(ushort id) //ushort ItemDataId, recipeCollectibleItemData
    {
        // Both maps are checked because the item map stores recipe ids, which are then looked up
        // in _recipeData.
        if (_recipeIdByRecipeItemDataId.ContainsKey(id) && _recipeData.ContainsKey(_recipeIdByRecipeItemDataId[id]))
        {
            return _recipeData[_recipeIdByRecipeItemDataId[id]];
        }
        Debug.LogError($"RecipeDataHub.GetRecipeDataByRecipeItemDataId ERROR: No recipe data with this name {id}");
        return null;
    }

    public bool GetRecipeDataByRecipeItemDataId(ushort id, out RecipeData recipeData) //ushort ItemDataId, recipeCollectibleItemData
    {
        if (_recipeIdByRecipeItemDataId.ContainsKey(id) && _recipeData.ContainsKey(_recipeIdByRecipeItemDataId[id]))
        {
            recipeData = _recipeData[_recipeIdByRecipeItemDataId[id]];
            return true;
        }
        Debug.LogError($"RecipeDataHub.GetRecipeDataByRecipeItemDataId No recipe data with this name {id}");
        recipeData = null;
        return false;
    }

    public RecipeData GetRecipeDataByProductItemDataId(ushort id)
    {
        if (_recipeIdByProductItemDataId.ContainsKey(id) && _recipeData.ContainsKey(_recipeIdByProductItemDataId[id]))
        {
            return _recipeData[_recipeIdByProductItemDataId[id]];
        }
        Debug.LogError($"RecipeDataHub.GetRecipeDataByProductItemDataId ERROR: No recipe data with this name {id}");
        return null;
    }

    /// <summary>
    /// Unlike the other lookups, a miss here returns false without logging anything.
    /// </summary>
    public bool GetRecipeDataByProductItemDataId(ushort id, out RecipeData recipeData)
    {
        if (_recipeIdByProductItemDataId.ContainsKey(id) && _recipeData.ContainsKey(_recipeIdByProductItemDataId[id]))
        {
            recipeData = _recipeData[_recipeIdByProductItemDataId[id]];
            return true;
        }
        recipeData = null;
        return false;
    }

    /// <summary>
    /// Unknown ids are rejected. RecipeCollected fires only the first time an id is opened, but the
    /// alchemical check runs on every call, so once all alchemical recipes are open AllPotionsOpen
    /// is raised on each later call. With no alchemical recipes at all, the flag stays true.
    /// </summary>
    public void OpenSecretRecipe(ushort id)
    {
        if (!_recipeData.ContainsKey(id))
        {
            Debug.LogError($"RecipeManager.OpenSecretRecipe No recipe with id={id}");
            return;
        }

        if (!secretRecipes.Contains(id))
        {
            secretRecipes.Add(id);
            Game.Instance.InvokeGameEvent(GameEvent.RecipeCollected, id);
        }

        bool allAlchemicalRecipesOpen = true;
        foreach (var item in _recipeData.Values)
        {
            if (item.isAlchemicalRecipe && !secretRecipes.Contains(item.id))
            {
                allAlchemicalRecipesOpen = false; break;
            }
        }
        if (allAlchemicalRecipesOpen)
        {
            Game.Instance.InvokeGameEvent(GameEvent.AllPotionsOpen);
        }
    }

    /// <summary>
    /// Open-world recipes are open only once found; any other recipe is open when it has no level
    /// and no quest requirement, or when the current level is at least levelDependant. For example,
    /// levelDependant 3 opens at level 3 and above.
    /// </summary>
    public bool IsRecipeOpen(ushort id)
    {
        RecipeData recipeData = GetRecipeDataById(id);

        if (recipeData.isOpenWorldRecipe)
        {
            return secretRecipes.Contains(id);
        }
        if (recipeData.levelDependant == 0 && recipeData.questDependant == 0)
        {
            return true;
        }
        if (GameStatus.Instance.level.Value >= recipeData.levelDependant)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Walks the hub's array in its authoring order and tests each entry separately.
    /// </summary>
    public List<ushort> GetOpenRecipes()
    {
        List<ushort> result = new List<ushort>();
        
        foreach (var item in recipeDataHub.recipeData)
        {
            if (IsRecipeOpen(item.id))
            {
                result.Add(item.id);
            }
        }
        return result;
    }

    public List<ushort> GetOpenRecipes(RecipeData.Type t)
    {
        List<ushort> result = new List<ushort>();

        foreach (var item in recipeDataHub.recipeData)
        {
            if (IsRecipeOpen(item.id) && item.type == t)
            {
                result.Add(item.id);
            }
        }
        return result;
    }

    /// <summary>
    /// Host and clients alike route the change through the server RPC; before spawn the request is
    /// dropped.
    /// </summary>
    public void SetMenuFood(ushort id, bool add)
    {
        if (_debugLog) { Debug.Log($"RecipeManager.SetMenuFood id={id}, add={add}"); }

        if (IsSpawned)
        {
            SetMenuFoodServerRpc(id, add);
        }
    }

    /// <summary>
    /// RequireOwnership false lets any client call it. Adding an id already present or removing one
    /// that is absent changes nothing and raises no event; otherwise MenuFood fires with value 1
    /// for an add and 0 for a remove.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    public void SetMenuFoodServerRpc(ushort id, bool add, ServerRpcParams serverRpcParams = default)
    {
        if (_debugLog) { Debug.Log($"RecipeManager.SetMenuFoodServerRpc id={id}, add={add}, menuFood.Contains(id)={menuRecipes.Contains(id)}"); }

        if (add && !menuRecipes.Contains(id))
        {
            menuRecipes.Add(id);
            Game.Instance.InvokeGameEvent(GameEvent.MenuFood, id, 1);
        }
        else
        if (!add && menuRecipes.Contains(id))
        {
            menuRecipes.Remove(id);
            Game.Instance.InvokeGameEvent(GameEvent.MenuFood, id, 0);
        }
    }

    /// <summary>
    /// Uses the count of the last matching entry and maps it linearly: count 0 gives 1, count 30
    /// gives 0.7, and 100 or more gives 0. An item with no entry counts as 0.
    /// </summary>
    public float GetItemVarietyNormalized(ushort itemDataId)
    {
        int count = 0;
        foreach (V2Ushort n in dishCount)
        {
            if (n.x == itemDataId) { count = n.y; }
        }
        return Mathf.Clamp(1 - count * 0.01f, min: 0, max: 1);
    }

    public byte GetItemVarietyPercent(ushort itemDataId)
    {
        // The normalized value is scaled to 0–100 and rounded, so 0.7 becomes 70.
        return (byte)Mathf.RoundToInt(GetItemVarietyNormalized(itemDataId) * 100);
    }

    /// <summary>
    /// Averages the normalized variety of the product items of open recipes marked showInMenu; two
    /// such recipes at 1 and 0.5 give 0.75.
    /// </summary>
    public float GetAverageItemVarietyNormalized()
    {
        float k = 0;
        int c = 0;
        List<ushort> r = GetOpenRecipes();
        for (int i = 0; i < r.Count; i++)
        {
            if (GetRecipeDataById(r[i]).showInMenu)
            {
                float l = GetItemVarietyNormalized(GetRecipeDataById(r[i]).itemData.id);
                k += l;
                c++;
            }
        }
        return k / c;
    }

    public byte GetAverageItemVarietyPercent()
    {
        return (byte)Mathf.RoundToInt(GetAverageItemVarietyNormalized() * 100);
    }

    public void DishServed(ushort itemDataId)
    {
        if (_debugLog) { Debug.Log($"RecipeManager.DishServed id={itemDataId}"); }

        bool isUnique = true;
        // Repeating a dish weighs more at higher levels: levelK is half the level rounded down, so
        // level 5 gives 2.
        int levelK = Mathf.FloorToInt(GameStatus.Instance.level.Value * 0.5f);
        // One pass raises the served dish's count by 1 + levelK, capped at ushort.MaxValue, and
        // lowers every other count by 1, floored at 0. At level 5 a served count of 10 becomes 13,
        // another count of 4 becomes 3, and a 0 stays 0.
        for (int i = 0; i < dishCount.Count; i++)
        {
            if (dishCount[i].x == itemDataId)
            {
                int c = dishCount[i].y + 1 + levelK;
                if (c > ushort.MaxValue) { c = ushort.MaxValue; }

                dishCount[i] = new V2Ushort(dishCount[i].x, (ushort)(c));
                isUnique = false;
            }
            else
            {
                int c = dishCount[i].y - 1;
                if (c < 0) { c = 0; }

                dishCount[i] = new V2Ushort(dishCount[i].x, (ushort)(c));
            }
        }
        // A dish not yet in the list starts at 1 + levelK, which is 3 at level 5.
        if (isUnique) { dishCount.Add(new V2Ushort(itemDataId, (ushort)(1 + levelK))); }

        if (_debugLog) { Debug.Log($"- {GetItemVarietyNormalized(itemDataId)}, {GetItemVarietyPercent(itemDataId)}"); }
    }

    public void DecreaseAllDishCount(int v = 1)
    {
        if (_debugLog) { Debug.Log($"RecipeManager.DecreaseAllDishCount"); }

        // Entries that reach 0 are not rewritten; they are gathered by value and removed after the
        // loop so the indices stay valid during the scan. With v 1, counts 5 and 1 become 4 and
        // removed.
        List<V2Ushort> r = new();
        for (int i = 0; i < dishCount.Count; i++)
        {
            int c = dishCount[i].y - v;
            if (c < 0) { c = 0; }

            if (c > 0) { dishCount[i] = new V2Ushort(dishCount[i].x, (ushort)c); }
            else
            {
                r.Add(dishCount[i]);
            }
        }
        foreach (var item in r)
        {
            if (dishCount.Contains(item)) { dishCount.Remove(item); }
        }
    }

    /// <summary>
    /// Returns 1 only for a MenuFood event whose id is currently in the menu, otherwise 0.
    /// </summary>
    public int GetMenuFood(GameEvent e, uint obj)
    {
        if (e != GameEvent.MenuFood) { return 0; }
        if (!menuRecipes.Contains((ushort)obj)) { return 0; }
        return 1;
    }

    /// <summary>
    /// Multiplier indexed by player count minus one: one player 2, two 1.5, three 1.25, four 1; any
    /// other count uses 1.
    /// </summary>
    private float[] playerCountK = new float[] { 2, 1.5f, 1.25f, 1 };
    public int GetItemExp(ushort itemDataId, float serveTimeK = 1)
    {
        RecipeData k = GetRecipeDataByProductItemDataId(itemDataId);
        int level = k.levelForExp > 0 ? k.levelForExp + 1 : k.levelDependant + 1; //level 0 dish is level 1 dish
        float commonVarietyK = GameStatus.Instance.allDishesVariety.Value / 100f;
        float itemVarietyK = GetItemVarietyNormalized(itemDataId);
        float messK = MessManager.Instance.GetCleanlinessPercent();
        // Example: levelDependant 2 with no levelForExp gives level 3; variety 0.8, serveTimeK 1
        // and cleanliness 60 give 10*3*0.8*(1+0.6)/2 = 19.2, and two players raise it to 28.8,
        // returned as 29. commonVarietyK is only logged.
        float exp = 10 * level * itemVarietyK * (serveTimeK + messK / 100) / 2;
        float val = 1;
        int i = PlayerManager.Instance.players.Count - 1;
        if (i >= 0 && i < playerCountK.Length) { val = playerCountK[i]; }
        exp *= val;
        if (_debugLog) { Debug.Log($"RecipeManager.GetItemExp itemDataId={itemDataId}, itemVarietyK={itemVarietyK}, commonVarietyK={commonVarietyK}, serveTimeK={serveTimeK}, mess={messK}%, exp={exp}"); }
        return Mathf.CeilToInt(exp);
    }

    //float serveTimeCoefficient (* 0-1 bad effect)
    public ulong GetItemMoney(ushort itemDataId, float serveTimeCoefficient = 1)
    {
        RecipeData recipe = GetRecipeDataByProductItemDataId(itemDataId);
        // Tips are the experience as a share of level*100, applied to the reward and truncated.
        // Example: levelDependant 2, reward 50 and exp 29 give 29/200*50 = 7.25, so 7 tips and 57
        // in total; levelDependant 0 is treated as 1.
        int level = Mathf.Clamp(recipe.levelDependant, 1, 99);
        ulong raiseValue = recipe.moneyReward;
        float exp = GetItemExp(itemDataId, serveTimeCoefficient);
        int levelNeededForExp = level * 100;
        ulong tips = (ulong)(exp / levelNeededForExp * raiseValue);
        ulong money = raiseValue + tips;
        if (_debugLog) { Debug.Log($"RecipeManager.GetItemMoney itemDataId={itemDataId}, tips={tips}, money={money}"); }
        return money;
    }
}
