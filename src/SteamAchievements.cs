/*
 * Turns game events into Steam stats and achievements. Awake marks the session as dev when the
 * Steam client is not valid or reports AppId 480; then Start never subscribes to
 * Game.Instance.onGameEvent and ClearAll does nothing. Otherwise OnGameEvent tests the event
 * against a run of independent conditions, not an else chain, so one event may touch more than one
 * stat or achievement. Quest finishes, vulnerable deaths and quest events go to helper methods.
 * Each stat change is followed at once by StoreStats, and every unlock goes through AchUnlock.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Steamworks.Data;

public class SteamAchievements : MonoBehaviour
{
    /// <summary>
    /// Set in Awake from the DebugLog switches; logNothing overrides both logAll and the
    /// achievements flag.
    /// </summary>
    private bool _debugLog;
    private bool _isDev;

    private uint _fullGameSteamId = 2683150;
    private uint _prologueSteamId = 2870840;

    // Quests
    private ushort _tutorialLastQuestId = 8;
    /// <summary>
    /// Quest ids compared in OnQuestFinish with the finished quest's obj value; a match unlocks
    /// that quest line's achievement.
    /// </summary>
    private ushort _scarecrowLastQuestId = 124;
    private ushort _deerLastQuestId = 103;
    private ushort _cowLastQuestId = 134;
    private ushort _mermaidLastQuestId = 113;
    private ushort _herbalistLastQuestId = 156;
    private ushort _coachmanLastQuestId = 144;
    private ushort _hermitLastQuestId = 164;
    private ushort _fairyLastQuestId = 171;
    private ushort _caveLastQuestId = 180;
    private ushort _prologueLastQuestId = 90;


    /// <summary>
    /// The inspector button is bound by name to ClearAll; the bool itself is not read here.
    /// </summary>
    [InspectorButton("ClearAll")]
    public bool clearAll;

    public void ClearAll()
    {
        if (_isDev) return;

        Debug.Log("SteamAchievements.ClearAll");
        // Resets stats and, with true, achievements too, then stores and re-requests so the local
        // values match the server.
        Steamworks.SteamUserStats.ResetAll(true);
        Steamworks.SteamUserStats.StoreStats();
        Steamworks.SteamUserStats.RequestCurrentStats();
    }

    private void Awake()
    {
        _debugLog = !DebugLog.Instance.logNothing && (DebugLog.Instance.logAll || DebugLog.Instance.achievements);

        // Runs in Awake, so _isDev is settled before Start and OnDestroy read it.
        if (!Steamworks.SteamClient.IsValid || Steamworks.SteamClient.AppId == 480)
        {
            _isDev = true;
        }
    }

    private void Start()
    {
        if (_isDev) return;

        // Subscribing only outside dev mode matches the early return in OnDestroy, so the
        // unsubscribe always pairs with a subscribe.
        Game.Instance.onGameEvent += OnGameEvent;
    }

    private void OnDestroy()
    {
        if (_isDev) return;
        Game.Instance.onGameEvent -= OnGameEvent;
    }

    private void AchClear(string achId)
    {
        if (_debugLog) Debug.Log("SteamAchievements.AchClear " + achId);

        var a = new Steamworks.Data.Achievement(achId);
        a.Clear();
    }

    private void AchUnlock(string achId)
    {
        if (_debugLog) Debug.Log("SteamAchievements.AchUnlock " + achId);

        var a = new Steamworks.Data.Achievement(achId);
        // Passing true asks Trigger to store the change right away.
        a.Trigger(true);
    }

    /// <summary>
    /// Here obj is compared with ids of items, quests or entities, and value is used as a level,
    /// amount or count depending on the event.
    /// </summary>
    private void OnGameEvent(GameEvent gameEvent, uint obj, int value)
    {
        if (gameEvent == GameEvent.QuestFinish)
        {
            OnQuestFinish(obj, value);
        }

        if (gameEvent == GameEvent.VulnerableDeath)
        {
            OnVulnerableDeath(obj, value);
        }

        if (gameEvent == GameEvent.QuestEvent)
        {
            OnQuestEvent(obj, value);
        }

        // STAT_LEVEL is set to value, not incremented, so it tracks the latest tavern level.
        if (gameEvent == GameEvent.TavernStatus && obj == 1) // Tavern upgraded
        {
            Steamworks.SteamUserStats.SetStat("STAT_LEVEL", value);
            Steamworks.SteamUserStats.StoreStats();
        }

        if (gameEvent == GameEvent.DishwasherWash)
        {
            Steamworks.SteamUserStats.AddStat("STAT_DISHES_WASHED", 1);
            Steamworks.SteamUserStats.StoreStats();
        }

        // Bounds are exclusive: obj 501 to 749 counts, 500 and 750 do not.
        if (gameEvent == GameEvent.ItemCreated && obj > 500 && obj < 750) // Dishes
        {
            Steamworks.SteamUserStats.AddStat("STAT_DISHES_COOKED", 1);
            Steamworks.SteamUserStats.StoreStats();
        }

        if (gameEvent == GameEvent.EnemyWaveExterminated)
        {
            Steamworks.SteamUserStats.AddStat("STAT_ZOMBIEWAVE_EXTERMINATED", 1);
            Steamworks.SteamUserStats.StoreStats();
        }

        if (gameEvent == GameEvent.CustomerEvent)
        {
            Steamworks.SteamUserStats.AddStat("STAT_DRUNK_BANISHED", 1);
            Steamworks.SteamUserStats.StoreStats();
        }

        // Bounds are exclusive: obj 1301 to 1399 counts.
        if (gameEvent == GameEvent.FurniturePlace && obj > 1300 && obj < 1400) // Furniture (whardrobe at the end)
        {
            Steamworks.SteamUserStats.AddStat("STAT_DECOR", 1);
            Steamworks.SteamUserStats.StoreStats();
        }

        // ItemUse is tested again below for obj 24; the ids do not overlap, so a single event
        // fires at most one of the two.
        if (gameEvent == GameEvent.ItemUse)
        {
            if (obj == 702 || obj == 703 || obj == 704 || obj == 705 || obj == 709) // Alcohol
            {
                Steamworks.SteamUserStats.AddStat("STAT_ALCOHOL_DRUNK", 1);
                Steamworks.SteamUserStats.StoreStats();
            }
        }

        if (gameEvent == GameEvent.TakePlant)
        {
            Steamworks.SteamUserStats.AddStat("STAT_PLANTS_HARVESTED", 1);
            Steamworks.SteamUserStats.StoreStats();
        }

        if (gameEvent == GameEvent.DishServed)
        {
            Steamworks.SteamUserStats.AddStat("STAT_DISHES_SERVED", 1);
            Steamworks.SteamUserStats.StoreStats();
        }

        if (gameEvent == GameEvent.FishCaught)
        {
            Steamworks.SteamUserStats.AddStat("STAT_FISHES_CAUGHT", 1);
            Steamworks.SteamUserStats.StoreStats();
        }

        if (gameEvent == GameEvent.MoneyAdded)
        {
            // Adds the event's amount rather than 1.
            Steamworks.SteamUserStats.AddStat("STAT_MONEY_EARNED", value);
            Steamworks.SteamUserStats.StoreStats();
        }

        if (gameEvent == GameEvent.PotionCreated)
        {
            Steamworks.SteamUserStats.AddStat("STAT_POTIONS_CREATED", 1);
            Steamworks.SteamUserStats.StoreStats();
        }

        if (gameEvent == GameEvent.AnimalBorn)
        {
            Steamworks.SteamUserStats.AddStat("STAT_ANIMALS_BORN", 1);
            Steamworks.SteamUserStats.StoreStats();
        }

        if (gameEvent == GameEvent.FurnitureFix)
        {
            Steamworks.SteamUserStats.AddStat("STAT_FURNITURE_FIXED", 1);
            Steamworks.SteamUserStats.StoreStats();
        }

        if (gameEvent == GameEvent.DeliverFoodToCustomer)
        {
            Steamworks.SteamUserStats.AddStat("STAT_ORDERS_DELIVERED", 1);
            Steamworks.SteamUserStats.StoreStats();
        }

        if (gameEvent == GameEvent.PlayerDeath)
        {
            Steamworks.SteamUserStats.AddStat("STAT_DEATHS", 1);
            Steamworks.SteamUserStats.StoreStats();
        }

        // Single Achievements
        if (gameEvent == GameEvent.BellRingCounter && value == 100)
        {
            // Needs value to equal exactly 100, so a counter reported past 100 without hitting it
            // does not unlock this.
            AchUnlock("ACH_BELL_RING_100");
        }

        if (gameEvent == GameEvent.ItemUse && obj == 24)
        {
            AchUnlock("ACH_AMANITA_ATE");
        }

        if (gameEvent == GameEvent.WorldWall)
        {
            AchUnlock("ACH_WORLD_WALL");
        }

        if (gameEvent == GameEvent.ItemBuy && obj == 1150)
        {
            AchUnlock("ACH_JUKEBOX_BOUGHT");
        }

        // Unlocks at any reported count of 20 or more.
        if (gameEvent == GameEvent.SimultaneousCustomerCount && value >= 20)
        {
            AchUnlock("ACH_SIM_CUSTOMERS_20");
        }

        if (gameEvent == GameEvent.KissedTowerOrc)
        {
            AchUnlock("ACH_KISSED_TOWER_ORC");
        }

        if (gameEvent == GameEvent.DishServedJustInTime)
        {
            AchUnlock("ACH_DISH_SERVED_JUST_IN_TIME");
        }

        if (gameEvent == GameEvent.AllCaveTorchesFired)
        {
            AchUnlock("ACH_ALL_CAVE_TORCHES_FIRED");
        }

        if (gameEvent == GameEvent.GotTank)
        {
            AchUnlock("ACH_GOT_TANK");
        }

        if (gameEvent == GameEvent.AllPotionsOpen)
        {
            AchUnlock("ACH_ALL_POTIONS_OPEN");
        }
    }

    private void OnQuestFinish(uint obj, int value)
    {
        if (obj == _tutorialLastQuestId)
        {
            AchUnlock("ACH_TUTORIAL_DONE");
        }

        if (obj == _scarecrowLastQuestId)
        {
            AchUnlock("ACH_SCARECROW_DONE");
        }

        if (obj == _deerLastQuestId)
        {
            AchUnlock("ACH_DEER_DONE");
        }

        if (obj == _cowLastQuestId)
        {
            AchUnlock("ACH_COW_DONE");
        }

        if (obj == _herbalistLastQuestId)
        {
            AchUnlock("ACH_HERBALIST_DONE");
        }

        if (obj == _mermaidLastQuestId)
        {
            AchUnlock("ACH_MERMAID_DONE");
        }

        if (obj == _coachmanLastQuestId)
        {
            AchUnlock("ACH_COACHMAN_DONE");
        }

        if (obj == _hermitLastQuestId)
        {
            AchUnlock("ACH_HERMIT_DONE");
        }

        if (obj == _fairyLastQuestId)
        {
            AchUnlock("ACH_FAIRY_DONE");
        }

        if (obj == _caveLastQuestId)
        {
            AchUnlock("ACH_CAVE_DONE");
        }
    }

    /// <summary>
    /// Ids 9 and 102 and the listed enemy ids each bump their own stat, while 1800 unlocks an
    /// achievement instead; value is not read.
    /// </summary>
    private void OnVulnerableDeath(uint obj, int value)
    {
            if (obj == 9) // LootCrate
            {
                Steamworks.SteamUserStats.AddStat("STAT_LOOTCRATES_BROKEN", 1);
                Steamworks.SteamUserStats.StoreStats();
            }

            if (obj == 102) // Boar
            {
                Steamworks.SteamUserStats.AddStat("STAT_BOARS_KILLED", 1);
                Steamworks.SteamUserStats.StoreStats();
            }

            if (obj == 100 || obj == 101 || obj == 103 || obj == 104 || obj == 107 || obj == 108 || obj == 110 || obj == 112 ||  obj == 113 || obj == 114) // Enemies
            {
                Steamworks.SteamUserStats.AddStat("STAT_ENEMIES_KILLED", 1);
                Steamworks.SteamUserStats.StoreStats();
            }

            if (obj == 1800) // Cave monster
            {
                AchUnlock("ACH_CAVEBOSS_KILLED");
            }
    }

    private void OnQuestEvent(uint obj, int value)
    {
        // Only quest event 102 with value 1 unlocks ACH_LIGHT; any other value is ignored.
        if (obj == 102)
        {
            if (value == 1) AchUnlock("ACH_LIGHT");
        }
    }
}
