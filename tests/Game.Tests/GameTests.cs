/*
 * Drives the hosted game through debug console commands and direct calls on its singletons, then
 * reads back the state they expose: money, level and exp, the clock and day, spawned customers,
 * items and enemies, inventory listeners, quests and event counters. Every test starts from the
 * empty world the base class builds and hosts a new game in its constructor, so no state carries
 * from one test to the next. Money, exp and quest changes are asserted right after the command,
 * while clock changes and movement are read only after Engine frames or seconds have run.
 */
using System.Linq;
using IngameDebugConsole;
using UnityEngine;
using Xunit;

/// <summary>The hosted game, as a player reaches it: New Game on the main menu, then the console and the game's own calls.</summary>
public class GameTests : World {
    /// <summary>
    /// xUnit creates a new instance for every test, so each test boots, opens the main menu and
    /// starts New Game before its body runs.
    /// </summary>
    public GameTests() => HostNewGame();

    /// <summary>
    /// Expression-bodied, so it reads the singleton on every access and always follows the current
    /// game's instance instead of one cached from an earlier test.
    /// </summary>
    static GameStatus Status => GameStatus.Instance;

    [Fact]
    public void ConsoleCommandsAddMoneyExpAndTime() {
        // The assert expects exactly 100, so a new game starts with no money.
        DebugLogConsole.ExecuteCommand("ma 100");
        Assert.Equal(100UL, Status.money.Value);

        // The first level takes 40 exp: 50 crosses it and the rest counts toward the next.
        DebugLogConsole.ExecuteCommand("xa 50");
        Assert.Equal(1, Status.level.Value);
        Assert.Equal(10U, Status.exp.Value);

        // The hour is captured first so that the check is relative and holds whatever hour the
        // game was hosted at.
        byte hours = DayNight.Instance.hours.Value;
        DebugLogConsole.ExecuteCommand("ta 1");
        // One frame runs before the read so the clock can apply the added hour.
        Engine.Frame();
        Assert.Equal(hours + 1, DayNight.Instance.hours.Value);

        // A non-numeric argument changes nothing, and the balance stays at the 100 added above.
        DebugLogConsole.ExecuteCommand("ma x");
        Assert.Equal(100UL, Status.money.Value);
    }

    [Fact]
    public void ExpClimbsEveryLevelItCrossesAndStopsAtTheLast() {
        // The asserts treat the last index of this table as the top level and its entry as the exp
        // value held there.
        var levels = Status.gameStatsConfig.levelExp;
        // The asserts hold only if 10000 exceeds every threshold together: AddExp then crosses
        // each level in one call and leaves exp at the last entry instead of carrying a remainder.
        Status.AddExp(10000);
        Assert.Equal(levels.Length - 1, Status.level.Value);
        Assert.Equal(levels[levels.Length - 1], Status.exp.Value);
    }

    [Fact]
    public void ADayPassesAtMidnight() {
        uint day = DayNight.Instance.day.Value;
        // From any start time, 24 hours crosses exactly one midnight, so the day rises by exactly
        // one.
        DebugLogConsole.ExecuteCommand("ta 24");
        Engine.Frame();
        Assert.Equal(day + 1, DayNight.Instance.day.Value);
    }

    [Fact]
    public void ASpawnedCustomerWalksTowardTheTavern() {
        // Assert.Single also fails if the new game already had a customer, so scu must add exactly
        // one.
        DebugLogConsole.ExecuteCommand("scu");
        var customer = Assert.Single(CustomersManager.Instance.CustomersList.Values);
        // GameObject.Find returns null for a missing or inactive object, which would fail the test
        // here.
        var entrance = GameObject.Find("TavernEnter").transform.position;
        float before = Vector3.Distance(customer.transform.position, entrance);
        Engine.RunSeconds(3f);
        // The customer must gain more than one unit on the entrance, so jitter in place does not
        // pass.
        Assert.True(Vector3.Distance(customer.transform.position, entrance) < before - 1f, "the customer comes closer");
    }

    [Fact]
    public void AnItemIsSpawnedInFrontOfThePlayer() {
        DebugLogConsole.ExecuteCommand("is 3");
        var spawned = Assert.Single(CollectibleManager.Instance.collectibles.Values);
        Assert.Equal(3, spawned.item.Value.dataId);
        // The spawn must land within 2 units of the player.
        Assert.True(Vector3.Distance(spawned.transform.position, PlayerNet.Instance.transform.position) < 2f);
    }

    [Fact]
    public void AnItemPutInThePlayersInventoryReachesItsListeners() {
        var inventory = ContainerManager.Instance.playerContainers[0];
        // MaxValue acts as a sentinel: the later check for 0 can only pass if onAdd actually ran.
        ushort added = ushort.MaxValue;
        int changes = 0;
        inventory.onAdd += order => added = order;
        inventory.onContainerChanged += () => changes++;
        ItemManager.Instance.GetItemData(2, out var carrot);

        Assert.True(inventory.AddNewItem(new Item(carrot), out _));
        // An empty inventory fills slot 0 first, so onAdd reports order 0 and the change event
        // fires exactly once.
        Assert.Equal(0, added);
        Assert.Equal(1, changes);
        Assert.Equal(2, inventory.items[0].dataId);
    }

    [Fact]
    public void CompletingTheCurrentQuestTellsTheJournal() {
        var quests = QuestManager.Instance;
        // The cast makes the element type ushort so that Contains matches the collection.
        Assert.Contains((ushort)1, quests.activeQuests);
        ushort told = 0;
        quests.onQuestsChange += id => told = id;

        // qe moves the current quest from active to completed and raises onQuestsChange with its
        // id.
        DebugLogConsole.ExecuteCommand("qe");
        Assert.DoesNotContain((ushort)1, quests.activeQuests);
        Assert.Contains((ushort)1, quests.completedQuests);
        Assert.Equal(1, told);
    }

    [Fact]
    public void CountedGameEventsAddUpPerObjectAndInAll() {
        var game = Game.Instance;
        // Two creations of object 7 and one of object 9 give per-object counts of 2 and 1, plus a
        // total of 3.
        game.InvokeGameEvent(GameEvent.ItemCreated, 7);
        game.InvokeGameEvent(GameEvent.ItemCreated, 7);
        game.InvokeGameEvent(GameEvent.ItemCreated, 9);
        // Item shelf puts count their value, not their number.
        game.InvokeGameEvent(GameEvent.ItemShelfPut, 7, 5);

        // Counts are kept under a separate Counter event, keyed with the object id.
        Assert.Equal(2, game.gameEventCounter[new V2ByteUint((byte)GameEvent.ItemCreatedCounter, 7)]);
        Assert.Equal(1, game.gameEventCounter[new V2ByteUint((byte)GameEvent.ItemCreatedCounter, 9)]);
        // Object 0 holds the sum over all objects: 2 + 1 = 3.
        Assert.Equal(3, game.gameEventCounter[new V2ByteUint((byte)GameEvent.ItemCreatedCounter, 0)]);
        // The 5 passed with the shelf put is added as is, not counted as one.
        Assert.Equal(5, game.gameEventCounter[new V2ByteUint((byte)GameEvent.ItemShelfPutCounter, 7)]);
    }

    [Fact]
    public void AnEnemyRaidSendsItsEnemiesWalkingToTheTavern() {
        // Assert.Single below requires this raid to produce exactly one Spawnable.
        DebugLogConsole.ExecuteCommand("tre false");
        var enemy = Assert.Single(UnityEngine.Object.FindObjectsOfType<Spawnable>());
        Assert.True(enemy.networkObject.IsSpawned && enemy.id.Value > 0, "the enemy is spawned under its id");
        var target = GameObject.Find("EnemyRaidTarget").transform.position;
        float before = Vector3.Distance(enemy.transform.position, target);
        Engine.RunSeconds(3f);
        // After three seconds the enemy must be in the walk-to-point state and must have gained
        // more than 5 units on the target.
        Assert.Equal(CreatureBase.State.WalkToSpecificPoint, enemy.GetComponent<CreatureBase>().CurrentState);
        Assert.True(Vector3.Distance(enemy.transform.position, target) < before - 5f, "the enemy comes closer");
    }

    [Fact]
    public void AGenericQuestIsListedWithItsCustomerWaiting() {
        var quests = QuestManager.Instance;
        // The quest type is passed as its byte value inside the command text.
        DebugLogConsole.ExecuteCommand($"gq {(byte)GenericQuestType.FoodDelivery}");
        var raw = Assert.Single(quests.genericQuestRaw);
        Assert.Equal(GenericQuestType.FoodDelivery, raw.type);
        Assert.Equal("GQ_FoodDelivery_Title", quests.GetQuestData(raw.id).title);
        var customer = Assert.Single(UnityEngine.Object.FindObjectsOfType<FoodDeliveryCustomer>());
        // The spawned delivery customer carries the id of the quest it belongs to.
        Assert.Equal(raw.id, customer.questId);
    }
}
