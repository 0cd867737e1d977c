/*
 * Keeps save files in a saves folder under Application.dataPath and moves game state between them
 * and SaveData. Saving gathers state from each scene manager into a fresh SaveData and moves any
 * existing file aside as a timestamped backup. It then writes indented JSON, plain with .json or
 * Base64-encoded with .sav depending on Master.isDebug, and prunes old backups. Loading reads a
 * main file or a dated backup into saveData and sets isLoadingGame, which scene managers check in
 * their Awake to restore from it. The instance survives scene loads, and OnSceneLoaded tracks
 * whether a game is running and starts the server-only autosave coroutine.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.IO;
using System.Text;
using Unity.Mathematics;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SaveManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance, which survives scene loads; later copies destroy themselves.
    /// </summary>
    public static SaveManager Instance;

    public enum State
    {
        MainMenu,
        Game
    }
    
    /// <summary>
    /// Every path is Application.dataPath + _saveDir + name + extension; backups insert
    /// "_yyyy-MM-dd_HH-mm" before their own extension.
    /// </summary>
    private readonly string _saveDir = "/saves/";
    private readonly string _jsonSaveExt = ".json";
    private readonly string _binSaveExt = ".sav";
    private readonly string _bkJsonSaveExt = ".jbk";
    private readonly string _bkBinSaveExt = ".bk";

    public string saveName;
    /// <summary>
    /// Read by scene managers' Awake to choose between restoring from saveData and starting empty;
    /// set by LoadGame, cleared by NewGame and on returning to the main menu.
    /// </summary>
    public bool isLoadingGame;
    /// <summary>
    /// Save names without extension, refreshed only by UpdSaveGames.
    /// </summary>
    public string[] savedGames;

    public SaveData saveData;

    private bool _enableAutoSave;
    private bool _isAutoSaveRunning;
    /// <summary>
    /// Seconds; Start overwrites it from the settings value, which is in minutes.
    /// </summary>
    [SerializeField] private float _autoSavePeriod = 5 * 60;

    /// <summary>
    /// True unless Master is in debug mode. It picks the file format and every extension for main
    /// files and backups, so files written in one mode are not listed, loaded or pruned in the
    /// other.
    /// </summary>
    private bool _useBinSerialization;

    private bool _debugLog;

    public Action onGameSaved;

    public State state;

    /// <summary>
    /// Pairs of item data ids; the pair 1110 to 1109 is the same remap CheckSaveFromPrologue
    /// applies to devices.
    /// </summary>
    private Dictionary<ushort, ushort> changedItemDataId = new Dictionary<ushort, ushort>()
    {
        { 202, 751 },
        { 203, 752 },
        { 204, 755 },
        { 205, 753 },
        { 206, 756 },
        { 207, 757 },
        { 208, 758 },
        { 209, 754 },
        { 210, 95 },
        { 211, 96 },
        { 201, 5 },
        { 250, 280 },
        { 280, 200 },
        { 702, 701 },
        { 703, 709 },
        { 704, 702 },
        { 705, 703 },
        { 709, 704 },
        { 1109, 1119 }, // keg of brew
        { 1110, 1109 }, // brew barrel
    };

    private void Awake()
    {
        _debugLog = !DebugLog.Instance.logNothing && (DebugLog.Instance.logAll || DebugLog.Instance.saveManager);
        
        if (_debugLog)
        {
            Debug.Log("SaveManager.Awake savesDir=" + Application.dataPath + _saveDir);
        }

        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
            // Only the kept instance subscribes; OnDestroy removes the handler, which is harmless
            // on a copy that never added it.
            SceneManager.sceneLoaded += OnSceneLoaded;
        } 
        else if (Instance != this)
        {
            Destroy(gameObject);
        }

        _useBinSerialization = !Master.Instance.isDebug;
    }
    

    void Start()
    {
        if (_debugLog)
        {
            Debug.Log($"SaveManager.Start autoSave={AppSettingsManager.Instance.appSettings.game.autoSave}, autoSavePeriod={AppSettingsManager.Instance.appSettings.game.autoSavePeriod}");
        }

        // A setting of 5 gives 300 seconds; a setting of 0 disables autosave even when autoSave is
        // on.
        _autoSavePeriod = AppSettingsManager.Instance.appSettings.game.autoSavePeriod * 60;
        _enableAutoSave = AppSettingsManager.Instance.appSettings.game.autoSave && _autoSavePeriod > 0;

        // Filled here so IsSaveNameAvailable has a list to check once the game starts.
        UpdSaveGames();
    }

    void OnDestroy()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    /// <summary>
    /// Runs for every scene load: the main menu resets the session fields, and any other scene
    /// marks a game as running.
    /// </summary>
    private void OnSceneLoaded(Scene scene, LoadSceneMode loadSceneMode)
    {
        if (scene.name == Master.Instance.mainMenuSceneName)
        {
            saveName = "";
            isLoadingGame = false;
            state = State.MainMenu;

            if (_isAutoSaveRunning)
            {
                // Leaving a game stops the autosave loop.
                StopAllCoroutines();
            }
        }
        else
        {
            state = State.Game;

            if (_isAutoSaveRunning)
            {
                // Any running autosave is stopped before a new one may start, so scene changes
                // never leave two running.
                StopAllCoroutines();
            }

            // Only the server writes saves, and only the game scene has a game to save; the network
            // scene loads before anything is hosted.
            if (_enableAutoSave && scene.name == Master.Instance.gameSceneName && NetworkManager.Singleton.IsServer)
            {
                StartCoroutine(AutoSaveC());
            }
        }
    }

    // Updates saveNames array
    public void UpdSaveGames()
    {
        if (_debugLog)
        {
            Debug.Log("SaveManager.UpdSaveGames");
        }

        if (!Directory.Exists(Application.dataPath + _saveDir))
        {
            // The folder is created on first use so GetFiles below does not fail on a fresh
            // install.
            Directory.CreateDirectory(Application.dataPath + _saveDir);
        }

        // Only main files of the current mode match; backups have their own extensions and are not
        // listed. For example, "Tavern.sav" becomes "Tavern".
        string pattern = '*' + (_useBinSerialization ? _binSaveExt : _jsonSaveExt);
        int fileNameTrimSize = _useBinSerialization ? _binSaveExt.Length : _jsonSaveExt.Length;
        string[] files = Directory.GetFiles(Application.dataPath + _saveDir, pattern);
        string[] names = new string[files.Length];
        for (int i = 0; i < files.Length; i++)
        {
            string fileName = Path.GetFileName(files[i]);
            names[i] = fileName.Substring(0, fileName.Length - fileNameTrimSize);
        }
        savedGames = names;
    }

    /// <summary>
    /// Names are compared without regard to case, so a stored name that has capitals still
    /// matches. The check uses the list from the last UpdSaveGames call.
    /// </summary>
    public bool IsSaveNameAvailable(string s)
    {
        for (int i = 0; i < savedGames.Length; i++)
        {
            if (string.Equals(savedGames[i], s, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
        }

        return true;
    }

    public void NewGame(string name)
    {
        if (_debugLog)
        {
            Debug.Log("SaveManager.NewGame " + name);
        }

        // A new game gets an empty SaveData, and isLoadingGame false makes managers start from
        // defaults instead of reading it.
        saveName = name;
        isLoadingGame = false;

        saveData = new();
    }

    public void SaveGame(string fileName)
    {
        if (_debugLog)
        {
            Debug.Log("SaveManager.SaveGame " + fileName);
        }

        // Nothing is written outside a game or without a name.
        if (state != State.Game || fileName == "") return;

        // If gathering state throws, the method returns before any file is moved, so the previous
        // save and its backups stay as they were.
        if (!SaveGameData(out SaveData saveData)) return;

        this.saveData = saveData;

        string filePath= Application.dataPath + _saveDir + fileName +
                          (_useBinSerialization ? _binSaveExt : _jsonSaveExt);

        // save backup
        if (File.Exists(filePath))
        {
            // The stamp is the existing file's creation time to the minute. Two backups within one
            // minute get the same name, so the older one is deleted first because File.Move fails
            // when the target exists.
            string bkDateTime = File.GetCreationTime(filePath).ToString("_yyyy-MM-dd_HH-mm", CultureInfo.InvariantCulture);
            string bkExtension = _useBinSerialization ? _bkBinSaveExt : _bkJsonSaveExt;
            string bkFile = Application.dataPath + _saveDir + fileName + bkDateTime + bkExtension;
            if (File.Exists(bkFile))
            {
                File.Delete(bkFile);
            }
            File.Move(filePath, bkFile);
            if (_debugLog)
            {
                Debug.Log("- bk " + bkFile);
            }
        }

        // The binary format is the same indented JSON, UTF-8 encoded and written as Base64 text;
        // LoadGame reverses these steps.
        if (_useBinSerialization)
        {
            string json = JsonUtility.ToJson(this.saveData, true);
            string json64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(json));
            File.WriteAllText(filePath, json64);
        }
        else
        {
            string json = JsonUtility.ToJson(this.saveData, true);
            File.WriteAllText(filePath, json);
        }

        // backups cleanup
        if (AppSettingsManager.Instance.appSettings.game.autoSaveBackupCount > 0)
        {
            // The backups' own shape, "name_yyyy-MM-dd_HH-mm", so another save's are not pruned.
            string searchPattern = fileName + "_????-??-??_??-??" + (_useBinSerialization ? _bkBinSaveExt : _bkJsonSaveExt);
            var dir = new DirectoryInfo(Application.dataPath + _saveDir);
            // Sorted newest first by creation time, so indices from the configured count onward
            // are the oldest. A count of 3 with 5 backups deletes the two oldest; a count of 0
            // skips pruning and keeps every backup.
            var files = dir.GetFiles(searchPattern).OrderByDescending(p => p.CreationTimeUtc).ToArray();
            if (_debugLog)
            {
                Debug.Log($"- delete bk older {AppSettingsManager.Instance.appSettings.game.autoSaveBackupCount}, bk count={files.Length}");
            }
            for (int i = AppSettingsManager.Instance.appSettings.game.autoSaveBackupCount; i < files.Length; i++)
            {
                if (_debugLog)
                {
                    Debug.Log($"- deleting {files[i].Name}");
                }
                files[i].Delete();
            }
        }

        // Listeners and the Save game event are notified only after the file is written and
        // pruning is done.
        onGameSaved?.Invoke();

        Game.Instance.InvokeGameEvent(GameEvent.Save, 0);
    }

    public void SaveGame()
    {
        // Uses the current name; in the main menu saveName is empty, so nothing is written.
        if (saveName != "")
        {
            SaveGame(saveName);
        }
    }

    /// <summary>
    /// backupDate is the stamp as returned by GetBackups; with it the file read is name_stamp plus
    /// the backup extension, so "Tavern" with stamp S in binary mode reads "Tavern_S.bk". Without
    /// it the main file is read.
    /// </summary>
    public void LoadGame(string gameName, string backupDate = "")
    {
        if (_debugLog)
        {
            Debug.Log("SaveManager.LoadGame " + gameName + ", " + backupDate);
        }

        saveName = gameName;
        isLoadingGame = true;
        
        string ext = backupDate.Length > 0 ? (_useBinSerialization ? _bkBinSaveExt : _bkJsonSaveExt) : (_useBinSerialization ? _binSaveExt : _jsonSaveExt);
        string dateExt = backupDate.Length > 0 ? gameName + "_" + backupDate : gameName;
        string file = Application.dataPath + _saveDir + dateExt + ext;
        
        
        if (_useBinSerialization)
        {
            var bytes = Convert.FromBase64String(File.ReadAllText(file));
            string json = Encoding.UTF8.GetString(bytes);
            saveData = JsonUtility.FromJson<SaveData>(json);
        }
        else
        {
            string json = File.ReadAllText(file);
            saveData = JsonUtility.FromJson<SaveData>(json);
        }
        
        // Runs on every load, backups included.
        CheckSaveFromPrologue();
    }

    private bool SaveGameData(out SaveData saveData)
    {
        if (_debugLog)
        {
            Debug.Log("SaveManager.SaveGameData");
        }
        
        // A fresh object, so any section whose manager is absent stays null instead of keeping
        // earlier data.
        saveData = new SaveData();

        // Any exception in the sections below aborts the whole save: it is logged, and false tells
        // SaveGame to write nothing. A missing manager, by contrast, is only logged and its
        // section left empty.
        try
        {
            // The "s" format gives sortable local time in the shape yyyy-MM-ddTHH:mm:ss.
            saveData.dateTime = DateTime.Now.ToString("s");

            // game events
            if (Game.Instance != null && Game.Instance.gameEventCounter != null)
            {
                // An empty counter leaves gameEventCounter null rather than an empty array.
                if (Game.Instance.gameEventCounter.Count > 0)
                {
                    List<Vector3Int>  evs = new();
                    foreach (KeyValuePair<V2ByteUint, int> pair in Game.Instance.gameEventCounter)
                    {
                        // Flattened into key x, key y and the count in z.
                        evs.Add(new Vector3Int(pair.Key.x, pair.Key.y, (int)pair.Value));
                    }

                    saveData.gameEventCounter = evs.ToArray();
                }
            }
            else
            {
                Debug.LogError($"SaveManager.SaveGameData Game.Instance is null or gameEventCounter is null");
            }

            // players
            if (PlayerManager.Instance != null)
            {
                saveData.lastPlayerPlatformIdByPlayerIndex = PlayerManager.Instance.lastPlayerPlatformIdByPlayerIndex;
            }
            else
            {
                Debug.LogError($"SaveManager.SaveGameData PlayerManager.Instance is null");
            }

            if (GameStatus.Instance != null)
            {
                saveData.money = GameStatus.Instance.money.Value;
                saveData.exp = GameStatus.Instance.exp.Value;
                
                saveData.level = GameStatus.Instance.level.Value;
                saveData.reputation = GameStatus.Instance.reputation.Value;
                saveData.serviceSpeed = GameStatus.Instance.serviceSpeed.Value;
                saveData.cleanliness = GameStatus.Instance.cleanliness.Value;
                saveData.allDishesVariety = GameStatus.Instance.allDishesVariety.Value;
            }
            else
            {
                Debug.LogError($"SaveManager.SaveGameData GameStatus.Instance is null");
            }

            if (DayNight.Instance != null)
            {
                // dayTime is treated as hours, so 7.5 becomes 27000 seconds, with any fraction of
                // a second dropped.
                saveData.dayTimeSeconds = (ulong) (DayNight.Instance.dayTime * 3600);
            }
            else
            {
                Debug.LogError($"SaveManager.SaveGameData DayNight.Instance is null");
            }

            if (RecipeManager.Instance != null)
            {
                // Arrays built from the NetworkLists, restored by RecipeManager.LoadGame.
                saveData.dishCount = RecipeManager.Instance.dishCount.ToList().ToArray();
                saveData.menuRecipes = RecipeManager.Instance.menuRecipes.ToList().ToArray();
                saveData.secretRecipes = RecipeManager.Instance.secretRecipes.ToList().ToArray();
            }
            else
            {
                Debug.LogError($"SaveManager.SaveGameData RecipeManager.Instance is null");
            }

            if (MessManager.Instance != null)
            {
                saveData.destroyedDestructibles = MessManager.Instance.destroyedDestructibles.ToArray();
                saveData.activeWebs = MessManager.Instance.activeWebs.ToArray();
                saveData.junk = MessManager.Instance.activeJunk.ToArray();
            }
            else
            {
                Debug.LogError($"SaveManager.SaveGameData MessManager.Instance is null");
            }

            if (QuestManager.Instance != null)
            {
                saveData.completedQuests = QuestManager.Instance.completedQuests.ToList().ToArray();
                saveData.activeQuests = QuestManager.Instance.activeQuests.ToList().ToArray();
                saveData.questTaskValues = QuestManager.Instance.questTaskValues.ToList().ToArray();
                saveData.questTaskOrder = QuestManager.Instance.questTaskOrder.ToList().ToArray();
                saveData.genericQuestRaw = QuestManager.Instance.genericQuestRaw.ToList().ToArray();
                List<SavedQuestGiver>  questGivers = new();
                foreach (QuestGiver questGiver in QuestManager.Instance.questGivers)
                {
                    questGivers.Add(new( 
                        questGiver.id,
                        questGiver.isActive.Value,
                        questGiver.questState.Value,
                        questGiver.dialogState.Value,
                        questGiver.lineState.Value));
                }
                saveData.questGivers = questGivers.ToArray();
            }
            else
            {
                Debug.LogError($"SaveManager.SaveGameData QuestManager.Instance is null");
            }

            if (ContainerManager.Instance != null)
            {
                List<SavedCont> contSaveArr = new();
                // Only player containers are saved, each as its id with an array of its items.
                foreach (ContainerNet container in ContainerManager.Instance.playerContainers)
                {
                    contSaveArr.Add(new SavedCont(
                        container.id.Value, 
                        container.items.ToList().ToArray()));
                }
                saveData.containers = contSaveArr.ToArray();
            }
            else
            {
                Debug.LogError($"SaveManager.SaveGameData ContainerManager.Instance is null");
            }
            
            if (CollectibleManager.Instance != null)
            {
                List<SavedColl> collSaveArr = new();
                Dictionary<uint, CollectibleNet>.ValueCollection.Enumerator e = CollectibleManager.Instance.collectibles.Values.GetEnumerator();
                while (e.MoveNext())
                {
                    CollectibleNet coll = e.Current;
                    if (!coll.itemData.doNotSave)
                    {
                        if (_debugLog)
                        {
                            Debug.Log($"- coll id={coll.id.Value}, item={coll.item.Value}");
                        }
                        collSaveArr.Add(new SavedColl(
                            coll.id.Value, 
                            coll.item.Value,
                            coll.transform.position, 
                            coll.transform.rotation));
                    }
                }
                saveData.collectibles = collSaveArr.ToArray();
            }
            else
            {
                Debug.LogError($"SaveManager.SaveGameData CollectibleManager.Instance is null");
            }
            
            if (FurnitureManager.Instance != null)
            {
                if (_debugLog)
                {
                    Debug.Log($"- devices.Count={FurnitureManager.Instance.furniture.Count}");
                }

                List<SavedDevice> devices = new();
                foreach (Furniture d in FurnitureManager.Instance.furniture.Values)
                {
                    if (_debugLog)
                    {
                        Debug.Log($"-- device id={d.id.Value}, dataId={d.itemData.id}");
                    }
                    // Each device builds its own SavedDevice.
                    devices.Add(d.GetSavedDevice());
                }
                saveData.devices = devices.ToArray();
            }
            else
            {
                Debug.LogError($"SaveManager.SaveGameData FurnitureManager.Instance is null");
            }

            if (ServingTableManager.Instance != null)
            {
                saveData.servingTable = ServingTableManager.Instance.GetItemDataIds();
            }
            else
            {
                Debug.LogError($"SaveManager.SaveGameData ServingTableManager.Instance is null");
            }

            // save gardens
            if (GardenManager.Instance != null)
            {
                List<SavedGardenBed>  gardenBeds = new();
                foreach (GardenBed g in GardenManager.Instance.gardenBeds)
                {
                    gardenBeds.Add(new SavedGardenBed((byte)g.state.Value, g.currentSeedId.Value, g.remainingGrowTime, g.remainingWateringTime, g.remainingFertilizeTime));
                }

                saveData.gardenBeds = gardenBeds.ToArray();
            }
            else
            {
                Debug.LogError($"SaveManager.SaveGameData GardenManager.Instance is null");
            }

            // save paddock
            if (Paddock.Instance != null)
            {
                // UpdInfo is called before the feeder values and animal list are read from the
                // paddock.
                Paddock.Instance.UpdInfo();
                SavedPaddock  paddock = new (Paddock.Instance.feederBarley.supplySource.value.Value, Paddock.Instance.feederWater.supplySource.value.Value);
                List<byte> animals = new List<byte>();
                foreach (PaddockAnimal.Type animal in Paddock.Instance.animals)
                {
                    // Animal types are stored as their byte values.
                    animals.Add((byte) animal);
                }
                paddock.animals = animals.ToArray();
                saveData.paddock = paddock;
            }
            else
            {
                Debug.LogError($"SaveManager.SaveGameData Paddock.Instance is null");
            }

            // jukebox, tavern
            if (JukeboxManager.Instance != null)
            {
                saveData.openMusicTracks = JukeboxManager.Instance.openTracks.ToList().ToArray();
            }
            else
            {
                Debug.LogError($"SaveManager.SaveGameData JukeboxManager.Instance is null");
            }

            // prologue
            if (SwitchLights.Instance != null)
            {
                saveData.savedTutorialTavernLight = new SavedTutorialTavernLight(SwitchLights.Instance.candleWasLighted.Value);
            }
            else
            {
                Debug.LogError($"SaveManager.SaveGameData SwitchLights.Instance is null");
            }

            // cave
            if (CaveSpawnManager.Instance != null)
            {
                CaveSpawnManager c = CaveSpawnManager.Instance;
                // Remaining loot and creatures are cast to byte, and the constructor takes the
                // levers before the boss flag.
                saveData.cave = new SavedCave(c.CanSpawnByTimer, (byte)c.RemainingLoot, (byte)c.RemainingCreatures, c.leverStates.ToArray(), c.isBossKilled.Value);
            }
            else
            {
                Debug.LogError($"SaveManager.SaveGameData CaveSpawnManager.Instance is null");
            }
        }
        catch (Exception ex)
        {
            Debug.LogError("SaveManager.SaveGameData Message=" + ex.Message + "; StackTrace=" + ex.StackTrace);
            return false;
        }

        return true;
    }

    /// <summary>
    /// The main save is deleted only if it exists.
    /// </summary>
    public void Delete(string fileName, bool deleteBackups = true)
    {
        if (_debugLog)
        {
            Debug.Log("SaveManager.Delete " + fileName);
        }

        string saveFile = Application.dataPath + _saveDir + fileName +
                          (_useBinSerialization ? _binSaveExt : _jsonSaveExt);
        if (File.Exists(saveFile))
        {
            File.Delete(saveFile);
        }

        if (deleteBackups)
        {
            // Only backups with the current mode's extension and the timestamp shape are removed.
            string searchPattern = fileName + "_????-??-??_??-??" + (_useBinSerialization ? _bkBinSaveExt : _bkJsonSaveExt);
            var dir = new DirectoryInfo(Application.dataPath + _saveDir);
            var files = dir.GetFiles(searchPattern);
            foreach (FileInfo file in files)
            {
                file.Delete();
            }
        }
    }
    
    // get collection of backup dates for fileName (name w/o extension)
    public string[] GetBackups(string fileName)
    {
        if (_debugLog)
        {
            Debug.Log("SaveManager.GetBackups " + fileName);
        }

        string bkExtension = _useBinSerialization ? _bkBinSaveExt : _bkJsonSaveExt;
        string searchPattern = fileName + "_????-??-??_??-??" + bkExtension;
        var dir = new DirectoryInfo(Application.dataPath + _saveDir);
        // Newest first, the same order SaveGame uses when pruning.
        FileInfo[] files = dir.GetFiles(searchPattern).OrderByDescending(p => p.CreationTimeUtc).ToArray();
        
        if (_debugLog)
        {
            Debug.Log($"- count={files.Length}");
        }

        string[] dates = new string[files.Length];
        for (int i = 0; i < files.Length; i++)
        {
            if (_debugLog)
            {
                Debug.Log("-- " + files[i].Name);
            }

            // Strips "name_" and the extension. For "Tavern" and "Tavern_<stamp>.bk" it skips 7
            // characters and drops 3 from the end, leaving the stamp that LoadGame accepts as
            // backupDate.
            int fileNameLength = fileName.Length + 1;
            int dateLength = files[i].Name.Length - fileNameLength - bkExtension.Length;
            dates[i] = files[i].Name.Substring(fileNameLength, dateLength);
            
            if (_debugLog)
            {
                Debug.Log("-- " + dates[i]);
            }
        }

        return dates;
    }


    /// <summary>
    /// Waits a full period before each save, so entering a game does not save at once. The
    /// condition is checked only after a save, so turning autosave off in settings still allows one
    /// more save once the current wait ends.
    /// </summary>
    private IEnumerator AutoSaveC()
    {
        if (_debugLog)
        {
            Debug.Log("SaveManager.AutoSaveC begin");
        }

        _isAutoSaveRunning = true;
        while(AppSettingsManager.Instance.appSettings.game.autoSave && state == State.Game)
        {
            yield return new WaitForSeconds(_autoSavePeriod);
            SaveGame();
        }
        _isAutoSaveRunning = false;
        
        if (_debugLog)
        {
            Debug.Log("SaveManager.AutoSaveC end");
        }
    }

    private void CheckSaveFromPrologue()
    {
        // A save from the demo is recognized by a servingTable of exactly 9 entries. Sections that
        // do not carry over are set to null so their managers start empty. Brew barrels with item
        // data id 1110 become 1109, item places are emptied, and cooking devices are reset.
        if (saveData.servingTable.Length == 9)
        {
            Debug.Log($"SaveManager.CheckSaveFromPrologue Loading save from the demo, errors may occur!");
            
            saveData.dishCount = null;
            saveData.gameEventCounter = null;
            saveData.servingTable = null;
        
            saveData.containers = null;
        
            saveData.collectibles = null;
        
            saveData.menuRecipes = null;
            if (saveData.devices != null && saveData.devices.Length > 0)
            {
                foreach (SavedDevice d in saveData.devices)
                {
                    // barrel of brew
                    if (d.itemDataId == 1110)
                    {
                        d.itemDataId = 1109;
                    };
                    if (d.itemPlaces != null)
                    {
                        foreach (SavedDevice.ItemPlace itemPlace in d.itemPlaces)
                        {
                            itemPlace.item = new Item();
                        }
                    }

                    if (d.cookingDevices != null)
                    {
                        foreach (SavedDevice.CookingDevice cookingDevice in d.cookingDevices)
                        {
                            cookingDevice.currentRecipeId = 0;
                            cookingDevice.state = 0;
                            cookingDevice.progress = 0;
                            cookingDevice.itemAmount = 0;
                            cookingDevice.items = null;
                        }
                    }
                }
            }
        }
    }
}
