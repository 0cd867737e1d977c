/*
 * Holds the tavern's shared progress (money, experience, level and the three scores that make up
 * reputation) in network variables. Awake seeds defaults and, on a server that is loading a save,
 * copies the saved values in; OnNetworkSpawn then recomputes reputation on the server. Reputation
 * is derived: serve times feed a rolling list that is averaged into service speed, variety comes
 * from RecipeManager, and cleanliness is set from outside, with each weighted equally. Clients
 * change money and reputation through server RPCs, and changes to money, level and opening raise
 * game events.
 */
using System;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

public class GameStatus : NetworkBehaviour
{
    /// <summary>
    /// Set by the first instance to run Awake; a later duplicate logs an error and leaves it
    /// unchanged.
    /// </summary>
    public static GameStatus Instance;

    private bool _debugLog;

    [Header("Tavern Progress")]               
    public string tavernName;
    public ulong moneyInit;
    public NetworkVariable<ulong> money;
    public NetworkVariable<uint> exp;
    public NetworkVariable<byte> level;
    public NetworkVariable<byte> reputation;
    public NetworkVariable<byte> serviceSpeed;
    public NetworkVariable<byte> cleanliness;
    public NetworkVariable<byte> allDishesVariety;             
    public GameStatsConfig gameStatsConfig;

    public byte prologueLevelCup;

    [Header("Calculations")]
    [SerializeField] private int dataListsMaxCapacity = 20;
    [SerializeField] private List<byte> serviceSpeedData;

    public NetworkVariable<bool> isTavernOpen;
    [SerializeField] private bool alwaysClean; 

    private void Awake()
    {
        // logNothing overrides everything; otherwise either logAll or the gameStatus flag turns
        // logging on.
        _debugLog = DebugLog.Instance.logNothing ? false : DebugLog.Instance.logAll || DebugLog.Instance.gameStatus;

        if (_debugLog)
        {
            Debug.Log("GameStats.Awake");
        }

        if (Instance != null)
        {
            Debug.LogError("Instance duplicate");
            // A duplicate returns before touching any network variable, so it neither resets nor
            // loads values.
            return;
        }

        Instance = this;

        // Defaults for a new game; LoadGame overwrites them when a save is being loaded.
        money.Value = moneyInit;
        reputation.Value = 100;
        serviceSpeed.Value = 100;
        cleanliness.Value = 0;
        allDishesVariety.Value = 100;

        if (NetworkManager.Singleton.IsServer && SaveManager.Instance.isLoadingGame)
        {
            LoadGame();
        }

        // Applied after loading, so alwaysClean also overrides a saved cleanliness.
        if(alwaysClean)
        {
            cleanliness.Value = 100;
        }
    }

    private void LoadGame()
    {
        money.Value = SaveManager.Instance.saveData.money;
        exp.Value = SaveManager.Instance.saveData.exp;
        level.Value = SaveManager.Instance.saveData.level;
        // In the prologue a saved level above prologueLevelCup is clamped down (saved 7 with a cap
        // of 5 loads as 5), while exp is kept as saved.
        if(Master.Instance.isPrologue)
        {
            if(level.Value > prologueLevelCup)
            {
                level.Value = prologueLevelCup;
            }
        }
        reputation.Value = SaveManager.Instance.saveData.reputation;
        serviceSpeed.Value = SaveManager.Instance.saveData.serviceSpeed;
        cleanliness.Value = SaveManager.Instance.saveData.cleanliness;
        allDishesVariety.Value = SaveManager.Instance.saveData.allDishesVariety;
    }

    public override void OnNetworkSpawn()
    {
        base.OnNetworkSpawn();
        // Subscribed on every peer, so each one plays the level-up sound when the synced level
        // changes; only the steps after the server check are limited to the server.
        level.OnValueChanged += OnLevelUp;

        if (!IsServer) return;

        isTavernOpen.Value = false; 

        // This replaces the loaded serviceSpeed and variety; when the serve-time list is empty,
        // serviceSpeed becomes 100 whatever was saved.
        UpdateTavernReputation();
    }

    public override void OnNetworkDespawn()
    {
        base.OnNetworkDespawn();
        level.OnValueChanged -= OnLevelUp;
    }

    [ServerRpc(RequireOwnership = false)]
    public void UpdateTavernReputationServerRpc()
    {
        UpdateTavernReputation();
    }

    public void UpdateTavernReputation()
    {
        // Order matters: serviceSpeed and variety are written before reputation, which reads both.
        serviceSpeed.Value = GetTotalServiceTimeSpeed();
        allDishesVariety.Value = GetTotalVariety();
        reputation.Value = GetTotalTavernReputation();
    }

    public void UpdateReputationVariables(float newServeTimeData)
    {
        AddServiceTimeData(newServeTimeData);

        UpdateTavernReputation();
    }

    public void UpdateTavernCleanliness(int newCleanlinessData)
    {
        // The int is cast to byte without a check, so values outside 0–255 wrap (300 becomes 44).
        cleanliness.Value = (byte)newCleanlinessData;

        if(alwaysClean) cleanliness.Value = 100;

        UpdateTavernReputation();
    }

    public void AddServiceTimeData(float newServeTimeData)
    {
        // Serve times of 50 or more score 100, and smaller ones are doubled, so 20 gives 40.
        float timeData = (newServeTimeData >= 50) ? 100 : newServeTimeData * 2;        
        // Keeps a rolling window of the last dataListsMaxCapacity samples by dropping the oldest
        // first.
        if (serviceSpeedData.Count >= dataListsMaxCapacity) serviceSpeedData.RemoveAt(0);
        serviceSpeedData.Add((byte)timeData);
    }

    public byte GetTotalServiceTimeSpeed()
    {
        int sum = 0;
        foreach(byte value in serviceSpeedData)
        {
            sum += value;
        }
        // An empty list divides by 1, and an average of 0 is reported as 100, so no data means
        // full service speed.
        int length = (serviceSpeedData.Count == 0) ? 1 : serviceSpeedData.Count;
        int average = sum / length;
        return (byte)(average == 0 ? 100 : average);
    }

    public byte GetTotalVariety()
    {
        return RecipeManager.Instance.GetAverageItemVarietyPercent();
    }

    public byte GetTotalTavernReputation()
    {        
        // Each score adds up to 33 points, plus 1, so three full scores give 100; cleanliness 0
        // with speed and variety at 100 gives 67.
        float cleanliness = (this.cleanliness.Value / 100f) * 33;
        float serviceSpeed = (this.serviceSpeed.Value / 100f) * 33;
        float variety = (this.allDishesVariety.Value / 100f) * 33;

        return (byte)(cleanliness + serviceSpeed + variety + 1);
    }

    /// <summary>
    /// levelExp[level] is the exp needed to leave the current level, and exp restarts at 0 after
    /// each level-up.
    /// </summary>
    public void AddExp(uint v)
    {
        var exp = v;

        // At the prologue cap, exp fills only up to the threshold and no level-up happens.
        if (Master.Instance.isPrologue && level.Value == prologueLevelCup)
        {
            var lvlupExp = gameStatsConfig.levelExp[level.Value] - this.exp.Value;
            exp = (uint)Math.Clamp(exp, 0, lvlupExp);
            this.exp.Value += exp;
            if (exp > 0) Game.Instance.InvokeGameEvent(GameEvent.ExpAdded, 0, (int)exp);
            return;        
        }

        // One call can cross several levels: at level 0 needing 100 with exp 50, adding 300 spends
        // 50 to reach level 1, then 200 to reach level 2, and the last 50 is added afterwards if
        // levelExp[2] is above 50.
        while (this.exp.Value + exp >= gameStatsConfig.levelExp[level.Value])
        {
            var lvlupExp = gameStatsConfig.levelExp[level.Value] - this.exp.Value;
            var localExp = (uint)Math.Clamp(exp, 0, lvlupExp);
            this.exp.Value += localExp;
            exp -= localExp;

            // At the last index of levelExp, exp stops at the threshold and the remainder is
            // dropped.
            if (level.Value >= gameStatsConfig.levelExp.Length - 1)
            {
                if (localExp > 0) Game.Instance.InvokeGameEvent(GameEvent.ExpAdded, 0, (int)localExp);
                return;
            }

            level.Value++;
            this.exp.Value = 0;

            // Object 1 of TavernStatus carries the level, matching GetTavernStatus.
            Game.Instance.InvokeGameEvent(GameEvent.TavernStatus, 1, level.Value);
        }

        this.exp.Value += exp;
        // Only the amount added after the last level-up is reported here; the amounts spent on
        // level-ups are reported nowhere.
        if (exp > 0) Game.Instance.InvokeGameEvent(GameEvent.ExpAdded, 0, (int)exp);
    }

    public void AddMoney(ulong m)
    {
        if (!IsServer) return;
                
        money.Value += m;
        Game.Instance.InvokeGameEvent(GameEvent.MoneyAdded, 0, (int)m);
    }

    public void RemoveMoney(ulong m)
    {
        if (!IsServer) return;
        
        // Removing more than is held leaves 0, but the event still reports the full requested
        // amount.
        money.Value = m > money.Value ? 0 : money.Value -= m;
        Game.Instance.InvokeGameEvent(GameEvent.MoneyRemoved, 0, (int)m);
    }

    public bool TryRemoveMoney(ulong m)
    {
        if (!IsServer) return false;
        // Removes only when the balance covers the amount, so the balance is never clamped on this
        // path.
        if (m <= money.Value)
        {
            RemoveMoney(m);
            return true;
        }

        return false;
    }

    [ServerRpc(RequireOwnership = false)]
    public void AddMoneyServerRpc(ulong m)
    {
        AddMoney(m);
    }

    [ServerRpc(RequireOwnership = false)]
    public void RemoveMoneyServerRpc(ulong m)
    {
        RemoveMoney(m);
    }

    [ServerRpc(RequireOwnership = false)]
    public void TavernOpenCloseServerRpc(bool open)
    {
        isTavernOpen.Value = open;
        // Object 2 of TavernStatus encodes the state as 1 for open and 2 for closed, the same
        // values GetTavernStatus returns.
        Game.Instance.InvokeGameEvent(GameEvent.TavernStatus, 2, open ? 1 : 2);
    }

    /// <summary>
    /// Object ids 1 and 2 return the level and the open state; any other id returns 0.
    /// </summary>
    public int GetTavernStatus(GameEvent e, uint obj)
    {
        if (obj == 1)
        {
            return level.Value;
        }

        if (obj == 2)
        {
            return isTavernOpen.Value ? 1 : 2;
        }

        return 0;
    }

    private void OnLevelUp(byte previousvalue, byte newvalue)
    {
        SoundManager.Instance.Play(SoundEvent.NewLevel);
    }
}
