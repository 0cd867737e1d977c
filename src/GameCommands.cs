/*
 * Registers short-named debug console commands that forward to game singletons for money,
 * experience, time, quests, customers, raids, spawning, effects, damage and cheat toggles.
 * Registration happens once in Start and only on the server or host, so clients never get these
 * commands. Each handler is a thin wrapper, and the console parses its argument into the generic
 * type given at registration.
 */
using IngameDebugConsole;
using Unity.Netcode;
using UnityEngine;

public class GameCommands : MonoBehaviour
{
    void Start()
    {
        // This check runs once, at Start. The NetworkManager must already be running as server by
        // then or the commands are never added.
        if (!NetworkManager.Singleton.IsServer)
        {
            return;
        }

        DebugLogConsole.AddCommand<ulong>("ma", "Add money", AddMoney);
        DebugLogConsole.AddCommand<uint>("xa", "Add exp", AddExp);
        DebugLogConsole.AddCommand<float>("ta", "Add time", AddTime);
        DebugLogConsole.AddCommand("qe", "Complete current quest", CompleteCurrentQuest);
        DebugLogConsole.AddCommand<ushort>("is", "Spawn item", SpawnItem);
        DebugLogConsole.AddCommand<byte>("gq", "Generic quest", GenericQuest);
        DebugLogConsole.AddCommand("qms", "Quest manager status", QuestManagerStatus);
        DebugLogConsole.AddCommand("scu", "Spawn customer", SpawnCustomer);
        DebugLogConsole.AddCommand("tra", "Tavern raid animals", AnimalsRaidEvent);
        DebugLogConsole.AddCommand<bool>("tre", "Tavern raid enemies", EnemiesRaidEvent);
        DebugLogConsole.AddCommand<int>("scr", "Spawn creature", SpawnCreature);
        DebugLogConsole.AddCommand<byte>("ja", "Jukebox add", JukeboxAdd);
        DebugLogConsole.AddCommand<string, int, int>("ae", "Add effect", AddEffect);
        DebugLogConsole.AddCommand<ulong, short>("hit", "Hit player", HitPlayer);
        DebugLogConsole.AddCommand<ushort, ushort>("iss", "Spawn items", SpawnItems);
        DebugLogConsole.AddCommand("kill", "Kill player", KillPlayer);
        DebugLogConsole.AddCommand("god", "Invincibility", God);
        DebugLogConsole.AddCommand("noclip", "Noclip", Noclip);
    }

    void AddMoney(ulong v)
    {
        GameStatus.Instance.AddMoney(v);
    }

    void AddExp(uint v)
    {
        GameStatus.Instance.AddExp(v);
    }

    void AddTime(float t)
    {
        DayNight.Instance.AddTime(t);
    }

    void CompleteCurrentQuest()
    {
        QuestManager.Instance.CompleteCurrentQuest();
    }

    void GenericQuest(byte t)
    {
        // The typed number is cast straight to GenericQuestType, so it selects the member with
        // that underlying value.
        QuestManager.Instance.CreateGenericQuest((GenericQuestType)t);
    }

    void SpawnCustomer()
    {
        CustomersManager.Instance.SpawnSingleCustomer(true);
    }

    void AnimalsRaidEvent()
    {
        TavernAnimalsRaidEvent.Instance.DebugRaidEvent();
    }

    void EnemiesRaidEvent(bool isWednesday)
    {
        TavernEnemyRaidEvent.Instance.DebugRaidEvent(isWednesday);
    }

    void SpawnCreature(int type)
    {
        // Uses the first entry of the player list, not the caller, and places the creature five
        // units along that player's facing direction. For example, a player at (0,0,0) facing +Z
        // spawns it at (0,0,5).
        var t = PlayerManager.Instance.players[0].transform;

        var spawnPos = t.position + t.forward * 5;
        SpawnManager.Instance.ManualSpawn((Spawnable.Type)type, spawnPos, Quaternion.identity, out _);
    }

    void KillPlayer()
    {
        // Sends 10000 physical damage through the hit RPC of the object held by
        // PlayerNet.Instance.
        PlayerNet.Instance.HitServerRpc(10000, EffectsController.EffectType.Physical);
    }

    void SpawnItem(ushort itemDataId)
    {
        // Unknown ids do nothing. A found id spawns one collectible one unit above and one unit in
        // front of the first player.
        if (ItemManager.Instance.GetItemData(itemDataId, out var itemData))
        {
            var item = new Item(itemData);

            var t = PlayerManager.Instance.players[0].transform;
            CollectibleManager.Instance.Spawn(item, t.position + Vector3.up + t.forward, t.rotation);
        }
    }

    void SpawnItems(ushort itemDataId, ushort amount)
    {
        if (ItemManager.Instance.GetItemData(itemDataId, out var itemData))
        {
            var item = new Item(itemData);

            var t = PlayerManager.Instance.players[0].transform;

            // Every spawn reuses the same Item object and the same position, and an amount of 0
            // spawns nothing.
            for (ushort i = 0; i < amount; i++)
            {
                CollectibleManager.Instance.Spawn(item, t.position + Vector3.up + t.forward, t.rotation);
            }
        }
    }

    void QuestManagerStatus()
    {
        QuestManager.Instance.LogStatus();
    }

    void JukeboxAdd(byte id)
    {
        JukeboxManager.Instance.UnlockMusicTrack(id);
    }

    void AddEffect(string effectType, int effectDuration, int value)
    {
        // The text must parse as an EffectType member name or number, with matching case. Anything
        // else returns silently.
        if (!System.Enum.TryParse(effectType, out EffectsController.EffectType effect)) return;

        EffectsController.Instance.AddEffectServerRpc(effect, effectDuration, value);
    }

    void HitPlayer(ulong playerId, short damage)
    {
        PlayerManager.Instance.players[playerId].HitServerRpc(damage, EffectsController.EffectType.Physical);
    }

    void God()
    {
        Game.Instance.God();
    }

    void Noclip()
    {
        Game.Instance.Noclip();
    }
}
