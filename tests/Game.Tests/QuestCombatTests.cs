using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>Quests and their chains, combat, creatures and the cave, as the player reaches them in the hosted game.</summary>
public class QuestCombatTests : World {
    public QuestCombatTests() => HostNewGame();

    static QuestManager Quests => QuestManager.Instance;
    static GameStatus Status => GameStatus.Instance;
    static ContainerNet Bag => PlayerInventory.Instance.inventory;
    static PlayerNet Player => PlayerNet.Instance;

    static void Line(string line) => Program.Line(line);

    /// <summary>An item spawned before the player and picked up.</summary>
    static void Take(ushort itemId) {
        Line($"is {itemId}");
        Line("go Collectible");
        Line("key E");
    }

    static bool Shows(string text) =>
        PlayerUI.Instance.GetComponentsInChildren<TMP_Text>().Any(t => t.text == text);

    static List<T> All<T>() where T : Component => Object.FindObjectsOfType<T>().ToList();

    /// <summary>The game events raised from now on.</summary>
    static List<(GameEvent e, uint obj)> Events() {
        var events = new List<(GameEvent, uint)>();
        Game.Instance.onGameEvent += (e, obj, v) => events.Add((e, obj));
        return events;
    }

    /// <summary>The first quest by the console, the first level's quest by earning, the tutorial's last (7) by carrots.</summary>
    static void FinishTutorial() {
        Line("qe");
        Line("xa 20");
        Engine.RunSeconds(10f);
        Line("ma 100");
        Take(2);
    }

    // ---- quests ----

    [Fact]
    public void AQuestEndsByPlayPaysItsRewardsAndTheTutorialsEndLetsGenericQuestsExpire() {
        Line("qe");
        Line("xa 20");
        Engine.RunSeconds(10f);
        Line("ma 100");
        Assert.Equal(7, Quests.currentQuestId);
        ulong money = Status.money.Value;
        uint exp = Status.exp.Value;
        Take(2);
        Assert.Contains((ushort)7, Quests.completedQuests);
        Assert.Equal(money + 20, Status.money.Value);
        Assert.Equal(exp + 40, Status.exp.Value);

        // A delivery quest taken now fails when its time is out.
        Line("gq 1");
        ushort id = Quests.genericQuestRaw[0].id;
        Quests.TakeGenericQuestServerRpc(id);
        Engine.RunSeconds(125f);
        Assert.DoesNotContain(id, Quests.activeQuests);
        Assert.Empty(All<FoodDeliveryCustomer>());
    }

    [Fact]
    public void TheTravellerGreetsOnceTalksAndGivesHisCarrotsAndQuest() {
        var lines = new List<string>();
        PlayerInventory.Instance.onDialog += (text, color) => lines.Add(text);
        Line("go Traveller");
        Assert.Equal(1, lines.Count(l => l == "Well met, innkeeper!"));
        Line("key E");
        Engine.RunSeconds(6f);
        Assert.Contains("Take two, and cook me a stew.", lines);
        Assert.Contains((ushort)3, Quests.activeQuests);
        Assert.Equal(3, Quests.currentQuestId);
        Assert.Equal(2u, Bag.GetItemAmount(2));
    }

    [Fact]
    public void TheBoardListsAGenericQuestAndTakesIt() {
        Line("gq 1");
        ushort id = Quests.genericQuestRaw[0].id;
        Line("go QuestBoard");
        Line("key E");
        Assert.Equal(PlayerInventory.State.QuestBoard, PlayerInventory.Instance.state);
        Assert.True(Shows("GQ_FoodDelivery_Title"));
        Line("TakeQuest");
        Assert.Contains(id, Quests.activeQuests);
    }

    [Fact]
    public void AStewDeliveredToTheRemoteCustomerCompletesItsQuest() {
        Line("gq 1");
        ushort id = Quests.genericQuestRaw[0].id;
        var events = Events();
        Take(1);
        Line("go FoodDeliveryCustomer");
        Line("key E");
        Assert.Contains((GameEvent.DeliverFoodToCustomer, 1u), events);
        Assert.DoesNotContain(id, Quests.activeQuests);
        Assert.Equal(74UL, Status.money.Value);
        Assert.Equal(0u, Bag.GetItemAmount(1));
        Engine.RunSeconds(31f);
        Assert.Empty(All<FoodDeliveryCustomer>());
    }

    [Fact]
    public void TheJournalListsTheActiveQuestsAndFollowsOne() {
        Line("go Traveller");
        Line("key E");
        Engine.RunSeconds(6f);
        Line("key F2");
        Assert.Equal(PlayerInventory.State.Quests, PlayerInventory.Instance.state);
        Assert.True(Shows("OpenTheTavern") && Shows("StewForTheTraveller"));
        Line("OpenTheTavern");
        Assert.True(Shows("Open the tavern for the first guests."));
        Line("QuestFollow");
        Assert.Equal(1, Quests.currentQuestId);
    }

    [Fact]
    public void TheHudShowsTheCurrentQuestsOpenTasks() {
        Assert.True(Shows("OpenTavern"));
        Line("go Traveller");
        Line("key E");
        Engine.RunSeconds(6f);
        Assert.True(Shows("CookStew") && Shows("0/1"));
        Line("qe");
        Assert.False(Shows("CookStew"));
    }

    [Fact]
    public void AMarkShowsOverTheFollowedQuestsTarget() {
        Line("gq 1");
        Quests.TakeGenericQuestServerRpc(Quests.genericQuestRaw[0].id);
        Line("go FoodDeliveryCustomer");
        Line("key S 1");
        Assert.False(Shows("!"));
        Line("key F2");
        Line("GQ_FoodDelivery_Title");
        Line("QuestFollow");
        Line("key F2");
        Assert.True(Shows("!"));
    }

    [Fact]
    public void ASavedDeliveryQuestGetsItsCustomerBackOnLoad() {
        Line("gq 1");
        SaveManager.Instance.SaveGame();
        Engine.Reset();
        Boot();
        RunUntilScene("MainMenu");
        SaveManager.Instance.LoadGame("tavern0");
        UipManager.Instance.StartHost();
        RunUntilScene("Playtest");
        Engine.Frame();
        var customer = Assert.Single(All<FoodDeliveryCustomer>());
        Assert.Equal(Quests.genericQuestRaw[0].id, customer.questId);
    }
}
