/*
 * Plays a hosted game through console lines, held keys and frames to check quests and quest
 * chains, combat, creatures, spawning and the cave. Each test starts from `HostNewGame`. Small
 * helpers spawn and pick up items (`Take`), find active UI texts (`Shows`) and objects (`All`,
 * `Count`), and record game events raised after a chosen moment (`Events`). `FinishTutorial` and
 * `ReachLevel` move the game to a later point before a test checks it. Most checks read the
 * singletons through static properties, so they see whatever instance is current, including after
 * a reload.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>Quests and their chains, combat, creatures and the cave, as the player reaches them in the hosted game.</summary>
public class QuestCombatTests : World {
    public QuestCombatTests() => HostNewGame();

    /// <summary>
    /// Read on each use, so after `Engine.Reset` and a reload these return the new instances.
    /// </summary>
    static QuestManager Quests => QuestManager.Instance;
    static GameStatus Status => GameStatus.Instance;
    static ContainerNet Bag => PlayerInventory.Instance.inventory;
    static PlayerNet Player => PlayerNet.Instance;

    /// <summary>
    /// Shorthand for the host's input line; each call runs that line before the next statement.
    /// </summary>
    static void Line(string line) => Program.Line(line);

    /// <summary>An item spawned before the player and picked up.</summary>
    static void Take(ushort itemId) {
        Line($"is {itemId}");
        Line("go Collectible");
        Line("key E");
    }

    /// <summary>
    /// Only active texts count, and the text must match exactly; a longer text containing it does
    /// not.
    /// </summary>
    static bool Shows(string text) =>
        PlayerUI.Instance.GetComponentsInChildren<TMP_Text>().Any(t => t.text == text);

    /// <summary>
    /// Unity's `FindObjectsOfType` skips inactive objects, so hidden or destroyed components are
    /// not listed.
    /// </summary>
    static List<T> All<T>() where T : Component => Object.FindObjectsOfType<T>().ToList();

    /// <summary>The game events raised from now on.</summary>
    static List<(GameEvent e, uint obj)> Events() {
        var events = new List<(GameEvent, uint)>();
        Game.Instance.onGameEvent += (e, obj, v) => events.Add((e, obj));
        return events;
    }

    /// <summary>The first quest by the console, the first level's quest by earning, the tutorial's last (7) by carrots.</summary>
    static void FinishTutorial() {
        // Ends the first quest, adds exp, waits 10 s for the level's quest to settle, adds money,
        // then takes item 2 to finish quest 7.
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
        // Quest 7 is current before the carrots are taken, so the rewards checked below are that
        // quest's own.
        Assert.Equal(7, Quests.currentQuestId);
        ulong money = Status.money.Value;
        uint exp = Status.exp.Value;
        Take(2);
        Assert.Contains((ushort)7, Quests.completedQuests);
        // Taking the carrots pays quest 7's reward: exactly 20 money and 40 exp over the values
        // read just before.
        Assert.Equal(money + 20, Status.money.Value);
        Assert.Equal(exp + 40, Status.exp.Value);

        // A delivery quest taken now fails when its time is out.
        Line("gq 1");
        ushort id = Quests.genericQuestRaw[0].id;
        // Taken directly by RPC rather than at the board, which another test covers.
        Quests.TakeGenericQuestServerRpc(id);
        // 125 s outlasts the delivery's time, so the quest leaves the active list and its customer
        // is removed.
        Engine.RunSeconds(125f);
        Assert.DoesNotContain(id, Quests.activeQuests);
        Assert.Empty(All<FoodDeliveryCustomer>());
    }

    [Fact]
    public void TheTravellerGreetsOnceTalksAndGivesHisCarrotsAndQuest() {
        var lines = new List<string>();
        PlayerInventory.Instance.onDialog += (text, color) => lines.Add(text);
        Line("go Traveller");
        // Arriving beside him raises the greeting exactly once.
        Assert.Equal(1, lines.Count(l => l == "Well met, innkeeper!"));
        Line("key E");
        // Six seconds lets the dialog run to its last line, which gives quest 3 and two carrots
        // (item 2).
        Engine.RunSeconds(6f);
        Assert.Contains("Take two, and cook me a stew.", lines);
        Assert.Contains((ushort)3, Quests.activeQuests);
        Assert.Equal(3, Quests.currentQuestId);
        Assert.Equal(2u, Bag.GetItemAmount(2));
    }

    [Fact]
    public void TheTravellerHiddenAndShownGreetsAgainAndGivesToWhoeverTalksHimThrough() {
        var lines = new List<string>();
        PlayerInventory.Instance.onDialog += (text, color) => lines.Add(text);
        // `Single` fails the test unless exactly one quest giver is named Traveller.
        var traveller = Object.FindObjectsOfType<QuestGiver>().Single(g => g.name == "Traveller");
        Line("go Traveller");
        // Hidden and shown again by a quest, he greets the player still beside him.
        traveller.isActive.Value = false;
        Engine.Frame();
        traveller.isActive.Value = true;
        Engine.RunSeconds(1f);
        Assert.Equal(2, lines.Count(l => l == "Well met, innkeeper!"));
        // The player talks him through his lines while a guest stands nearer: the carrots are the player's.
        Line("connect Guest");
        // The guest stands half a unit in front of him, nearer than the host.
        PlayerManager.Instance.players[1].transform.position = traveller.transform.position + traveller.transform.forward * 0.5f;
        // Four presses, each held for a single frame and 1.2 s apart, step through his lines.
        for (int i = 0; i < 4; i++) {
            Input.Press(KeyCode.E);
            Engine.Frame();
            Input.Release(KeyCode.E);
            Engine.RunSeconds(1.2f);
        }
        Assert.Contains("Take two, and cook me a stew.", lines);
        // The carrots go to the host, who talked, and not to the nearer guest.
        Assert.Equal(2u, Bag.GetItemAmount(2));
    }

    [Fact]
    public void TheBoardListsAGenericQuestAndTakesIt() {
        Line("gq 1");
        ushort id = Quests.genericQuestRaw[0].id;
        Line("go QuestBoard");
        Line("key E");
        Assert.Equal(PlayerInventory.State.QuestBoard, PlayerInventory.Instance.state);
        // The board shows the quest's title key as it stands.
        Assert.True(Shows("GQ_FoodDelivery_Title"));
        Line("TakeQuest");
        Assert.Contains(id, Quests.activeQuests);
    }

    [Fact]
    public void AStewDeliveredToTheRemoteCustomerCompletesItsQuest() {
        Line("gq 1");
        ushort id = Quests.genericQuestRaw[0].id;
        // Subscribed before the stew is taken, so only the delivery's events are recorded.
        var events = Events();
        Take(1);
        Line("go FoodDeliveryCustomer");
        Line("key E");
        Assert.Contains((GameEvent.DeliverFoodToCustomer, 1u), events);
        Assert.DoesNotContain(id, Quests.activeQuests);
        // The exact balance after the delivery reward is paid to the starting money.
        Assert.Equal(74UL, Status.money.Value);
        Assert.Equal(0u, Bag.GetItemAmount(1));
        // 31 s after the delivery the customer has been removed.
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
        // Clicks the first quest's journal entry by name to show its description.
        Line("OpenTheTavern");
        Assert.True(Shows("Open the tavern for the first guests."));
        Line("QuestFollow");
        // Following quest 1 makes it the current quest.
        Assert.Equal(1, Quests.currentQuestId);
    }

    [Fact]
    public void TheHudShowsTheCurrentQuestsOpenTasks() {
        Assert.True(Shows("OpenTavern"));
        Line("go Traveller");
        Line("key E");
        Engine.RunSeconds(6f);
        // After talking to the traveller, the stew task shows with its count at 0 of 1.
        Assert.True(Shows("CookStew") && Shows("0/1"));
        Line("qe");
        // After `qe`, the stew task is no longer shown.
        Assert.False(Shows("CookStew"));
    }

    [Fact]
    public void AMarkShowsOverTheFollowedQuestsTarget() {
        Line("gq 1");
        Quests.TakeGenericQuestServerRpc(Quests.genericQuestRaw[0].id);
        Line("go FoodDeliveryCustomer");
        // Backs away for one second before following, so the mark is checked both before and after
        // following from the same spot.
        Line("key S 1");
        // Before the quest is followed, no mark is shown.
        Assert.False(Shows("!"));
        Line("key F2");
        Line("GQ_FoodDelivery_Title");
        Line("QuestFollow");
        Line("key F2");
        Assert.True(Shows("!"));
    }

    [Fact]
    public void TheFirstQuestsMarkShowsOverTheOpenCloseSign() {
        Line("go TavernStateTablet");
        Line("key S 0.6");
        // With no quest followed by hand, the first quest's mark already shows at the sign.
        Assert.True(Shows("!"));
    }

    [Fact]
    public void ASavedDeliveryQuestGetsItsCustomerBackOnLoad() {
        Line("gq 1");
        // Saves with the delivery quest listed but not taken, then rebuilds the engine and boots
        // to the menu.
        SaveManager.Instance.SaveGame();
        Engine.Reset();
        Boot();
        RunUntilScene("MainMenu");
        SaveManager.Instance.LoadGame("tavern0");
        // Loads slot "tavern0" before hosting, so the scene starts from the saved state.
        UipManager.Instance.StartHost();
        RunUntilScene("Playtest");
        Engine.Frame();
        // Exactly one delivery customer comes back, and it carries the saved quest's id.
        var customer = Assert.Single(All<FoodDeliveryCustomer>());
        Assert.Equal(Quests.genericQuestRaw[0].id, customer.questId);
    }

    // ---- quest chains ----

    /// <summary>Exp added by the console up to a level.</summary>
    static void ReachLevel(int level) {
        var table = Status.gameStatsConfig.levelExp;
        // Unary minus on the uint exp gives a long, so `need` starts negative without wrapping.
        long need = -Status.exp.Value;
        // Adds each level's table entry from the current level up to the target. With exp 30,
        // level 1, `table[1]` = 100 and `table[2]` = 200, reaching 3 needs -30 + 100 + 200 = 270.
        // If the target is not above the current level, nothing is added.
        for (int l = Status.level.Value; l < level; l++) need += table[l];
        Line($"xa {need}");
        Assert.Equal(level, Status.level.Value);
    }

    /// <summary>
    /// Counts active objects named after `name` with a parenthesis, such as "Fire(Clone)" or
    /// "Fire(1)". A bare "Fire" is not counted.
    /// </summary>
    static int Count(string name) => Object.FindObjectsOfType<Transform>().Count(t => t.name == name + "(Clone)" || t.name.StartsWith(name + "("));

    [Fact]
    public void EachChainStartsItsMerchantQuestAtItsLevelAndItsFirstQuestsBringTheirSpawns() {
        FinishTutorial();
        // Each merchant quest paired with the level that starts it.
        var merchants = new (int level, ushort quest)[] { (2, 10), (4, 40), (5, 20), (5, 30), (5, 70), (9, 60), (12, 50), (16, 80), (18, 90) };
        // Steps through the distinct levels in order: 2, 4, 5, 9, 12, 16, 18. At each level every
        // quest must be active exactly when its level is reached; at 5, quests 10, 40, 20, 30 and
        // 70 are active and 60 is not.
        foreach (var level in merchants.Select(m => m.level).Distinct()) {
            ReachLevel(level);
            foreach (var (at, quest) in merchants) Assert.Equal(at <= level, Quests.activeQuests.Contains(quest));
        }
        // The dams and the evil nests stand from the start.
        Assert.Equal(2, Count("ToxicDam"));
        Assert.Equal(2, Count("EvilNest"));

        // The merchant's quest done, the farmer appears; talking to him launches the wild barley's quest.
        Quests.CompleteQuest(10);
        Line("go Farmer");
        Line("key E");
        Engine.RunSeconds(3f);
        Assert.Contains((ushort)12, Quests.activeQuests);
        Assert.Equal(3, Count("WildBarley"));
        // Every other chain, its merchant's and its launch's quests done.
        foreach (var (merchant, launch) in new[] { (20, 21), (30, 31), (40, 41), (50, 0), (60, 61), (70, 71), (80, 81), (90, 0) }) {
            Quests.CompleteQuest((ushort)merchant);
            if (launch > 0) Quests.CompleteQuest((ushort)launch);
        }
        Engine.RunSeconds(2f);
        // With the chains done, no stump is left invincible.
        Assert.All(GameObject.Find("Stumps").GetComponent<VulnerableGroup>().GetVulnerables(), s => Assert.False(s.invinsible.Value));
        Assert.Equal(2, All<Spawnable>().Count(s => s.type == Spawnable.Type.Turtle));
        // Three bears carry the Bear type as their event object, and two more carry 51.
        Assert.Equal(3, All<Vulnerable>().Count(v => v.name.StartsWith("Bear") && v.gameEventObjectType == (ushort)Spawnable.Type.Bear));
        Assert.Equal(2, All<Vulnerable>().Count(v => v.name.StartsWith("Bear") && v.gameEventObjectType == 51));
        // The hermit's fires, dirt and crates; the carriage's dirt and wheels.
        Assert.Equal(new[] { 2, 4, 2, 2 }, new[] { Count("Fire"), Count("DirtDecal"), Count("HutCrate"), Count("Wheel") });
        // Unity's bool conversion on GameObject is true only while the object exists.
        Assert.True(GameObject.Find("Carriage"));
        Assert.False(GameObject.Find("CaveRubble"), "the boss's quest opens the cave");
        Line("go TotemAltar");
        Line("key E");
        Assert.Contains(All<Spawnable>(), s => s.type == Spawnable.Type.Wolf);
    }

    [Fact]
    public void TheHuntsBearsAreLetGoOnceTheHuntIsDone() {
        FinishTutorial();
        ReachLevel(4);
        Quests.CompleteQuest(40);
        Quests.CompleteQuest(41);
        // Finishing quests 40 and 41 puts three bears in the world.
        Assert.Equal(3, All<Spawnable>().Count(s => s.type == Spawnable.Type.Bear));
        // Far from the player, hunted bears stay while the hunt lasts, and are despawned as any creature after it.
        Line("go FoodDeliveryPoint");
        // Even with the player far away, the bears stay while quest 42 is open.
        Assert.Equal(3, All<Spawnable>().Count(s => s.type == Spawnable.Type.Bear));
        Quests.CompleteQuest(42);
        Engine.RunSeconds(1f);
        // One second after quest 42 ends, every bear has been despawned.
        Assert.DoesNotContain(All<Spawnable>(), s => s.type == Spawnable.Type.Bear);
    }

    // ---- combat ----

    [Fact]
    public void AHatchetKillsABoarWhoseLootIsTakenByHoldingUse() {
        // Item 305 is the hatchet this test and the stump and boss tests fight with.
        Take(305);
        Line("scr 1");
        var events = Events();
        Line("go Boar");
        // Holding the attack for 1.5 s kills the boar spawned by `scr 1`.
        Line("key Mouse0 1.5");
        Assert.Contains((GameEvent.VulnerableDeath, (uint)Spawnable.Type.Boar), events);
        Engine.RunSeconds(1f);
        ulong money = Status.money.Value;
        // Holding E for 3 s on the body takes its money and one item 133.
        Line("key E 3");
        Assert.True(Status.money.Value > money, "the boar's money is taken");
        Assert.Equal(1u, Bag.GetItemAmount(133));
    }

    [Fact]
    public void TheCrossbowShootsItsClipAndReloadsItFromTheBoltsInTheBag() {
        // Picked up with the hand empty, it takes none of the bolts.
        Line("key Alpha3");
        Take(131);
        Take(130);
        // The crossbow (130) was taken with the hand empty, so all 20 bolts (131) remain in the
        // bag.
        Assert.Equal(20u, Bag.GetItemAmount(131));
        Line("key Alpha2");
        Line("scr 29");
        Line("go Ghoul");
        Line("key S 0.3");
        var events = Events();
        // Five shots empty the clip and kill the ghoul.
        for (int i = 0; i < 5; i++) Line("key Mouse0");
        Assert.Contains((GameEvent.VulnerableDeath, (uint)Spawnable.Type.Ghoul), events);
        // The emptied clip takes five of the twenty bolts.
        Assert.Equal(15u, Bag.GetItemAmount(131));
        // The crossbow's charge is 5, matching the five bolts the reload took from the bag.
        Assert.Equal(5, Bag.items.AsEnumerable().First(i => i.dataId == 130).charge);
    }

    [Fact]
    public void AHatchetFellsAStumpOnlyOnceTheBreedersCleaningMakesItVulnerable() {
        Take(305);
        var stump = GameObject.Find("Stumps0").GetComponent<Vulnerable>();
        Line("go Stumps0");
        Line("key Mouse0 1");
        // Before quest 22 starts, hitting the stump leaves it at full hp.
        Assert.Equal(100, stump.hp.Value);
        Quests.StartQuest(22);
        var events = Events();
        Line("key Mouse0 1");
        Assert.Contains((GameEvent.VulnerableDeath, 22u), events);
        // Unity's bool conversion is false once the stump's object is destroyed.
        Assert.False(stump);
    }

    // ---- creatures and spawning ----

    [Fact]
    public void EverySpawnableKindSpawnsBeforeThePlayer() {
        // Spawns each kind except None by running the console command directly, one frame apart.
        foreach (Spawnable.Type type in System.Enum.GetValues(typeof(Spawnable.Type))) {
            if (type == Spawnable.Type.None) continue;
            IngameDebugConsole.DebugLogConsole.ExecuteCommand($"scr {(int)type}");
            Engine.Frame();
            // The spawned object must also be spawned on the network, not only present in the
            // scene.
            Assert.Contains(All<Spawnable>(), s => s.type == type && s.networkObject.IsSpawned);
        }
    }

    [Fact]
    public void AHostileCreatureWalksAboutChasesAndHitsThePlayerAndWalksHomeAfter() {
        Line("scr 1");
        var boar = All<CreatureHostile>().Single(c => c.name.StartsWith("Boar"));
        var spot = Player.transform.position + Player.transform.forward * 5;
        // Compared on the ground plane: y is 0 while x and z come from the point five units ahead.
        Assert.True(Vector3.Distance(boar.transform.position, new Vector3(spot.x, 0, spot.z)) < 0.01f, "5 units before the player, on the ground");
        var states = new List<CreatureBase.State>();
        var walks = new List<float>();
        Vector3 from = default;
        // Marks the position on entering Walk and records the distance covered on leaving it, so
        // each finished walk adds one entry.
        boar.onState += (previous, next) => {
            states.Add(next);
            if (next == CreatureBase.State.Walk) from = boar.transform.position;
            if (previous == CreatureBase.State.Walk) walks.Add(Vector3.Distance(from, boar.transform.position));
        };
        // Far from the player it idles and walks about, again and again.
        Line("key S 2");
        Engine.RunSeconds(40f);
        Assert.True(walks.Count >= 2 && walks.All(d => d > 1f), "each walk goes somewhere");

        Line("go Boar");
        Engine.RunSeconds(4f);
        Assert.True(Player.hp.Value < 100, "the boar's attack hits the player");
        // The player dead, it walks back to where it spawned and idles there.
        states.Clear();
        var there = boar.transform.position;
        Line("kill");
        // The first two states after the player dies must be the walk to its point and then Idle.
        Assert.Equal(new[] { CreatureBase.State.WalkToSpecificPoint, CreatureBase.State.Idle }, states.Take(2));
        Assert.True(Vector3.Distance(there, boar.transform.position) > 1f);
    }

    [Fact]
    public void RangedCreaturesShootThePlayerAndNotThemselves() {
        var events = Events();
        Line("scr 14");
        Line("scr 27");
        Line("wait 10");
        // No creature dies, so neither kind's shots hit themselves or each other.
        Assert.DoesNotContain(events, e => e.e == GameEvent.VulnerableDeath);
        Assert.True(Player.hp.Value < 100, "the stingers and the web spits hit the player");
    }

    [Fact]
    public void CreaturesSpawnInTheirAreaAheadOfAWalkingPlayer() {
        Line("go FoodDeliveryPoint");
        Line("key W 5");
        // Objects whose names end in "M" are left out; every other spawnable must lie in the
        // forest area.
        var spawned = All<Spawnable>().Where(s => !s.name.EndsWith("M")).ToList();
        Assert.NotEmpty(spawned);
        var area = GameObject.Find("Forest").GetComponent<SpawnArea>();
        Assert.All(spawned, s => Assert.True(area.IsInArea(s.transform.position)));
    }

    [Fact]
    public void TheBanditsCampFillsWithLootAndOrcs() {
        Engine.RunSeconds(1f);
        var camp = GameObject.Find("BanditsCamp").transform.position;
        // Counts only spawnables within 10 units of the camp: four crates or barrels and at least
        // one melee orc.
        var near = All<Spawnable>().Where(s => Vector3.Distance(s.transform.position, camp) < 10).ToList();
        Assert.Equal(4, near.Count(s => s.type == Spawnable.Type.LootCrate || s.type == Spawnable.Type.LootBarrel));
        Assert.Contains(near, s => s.type == Spawnable.Type.OrcMelee);
    }

    [Fact]
    public void AHornetNestReadiedWithAlcoholBurnsAtATorchsTouchAndLetsOutItsHornets() {
        Take(132);
        Take(355);
        Line("key Alpha2");
        Line("go HornetNests0");
        // Holding E for 2.5 s at the nest uses up one of the item 132 taken, leaving 4.
        Line("key E 2.5");
        Assert.Equal(4u, Bag.GetItemAmount(132));
        var events = Events();
        Line("key Mouse0 1");
        Assert.Contains(All<Spawnable>(), s => s.type == Spawnable.Type.Hornet || s.type == Spawnable.Type.RangedHornet);
        // After the torch's touch, 8 s is enough for the nest to burn, raise its death event with
        // object 23 and be destroyed.
        Engine.RunSeconds(8f);
        Assert.Contains((GameEvent.VulnerableDeath, 23u), events);
        Assert.False(GameObject.Find("HornetNests0"));
    }

    // ---- the cave ----

    /// <summary>The player walks into the cave from its path.</summary>
    static void EnterCave() {
        // Goes to the path first, then the entrance, then walks forward for one second to cross
        // in.
        Line("go CavePath");
        Line("go CaveEnter");
        Line("key W 1");
    }

    [Fact]
    public void TheCultistAttacksHealsAtItsStepsAndDiesLeavingItsStatueAndTheSlabRisen() {
        // God mode keeps the player alive through up to 60 rounds with the boss.
        Line("god");
        Take(305);
        Quests.StartQuest(91);
        EnterCave();
        var boss = All<BossCultist>().Single();
        var body = boss.GetComponent<Vulnerable>();
        // The boss's max hp is 750 in this game.
        Assert.Equal(750, body.hpMax.Value);
        var states = new HashSet<CreatureBase.State>();
        boss.onState += (previous, next) => states.Add(next);
        int heals = 0;
        // Counts rises that end above 600, the boss's heals.
        body.hp.OnValueChanged += (previous, next) => { if (next > previous && next > 600) heals++; };
        var events = Events();
        // Each round moves to the boss and holds the attack for one second; it stops early once hp
        // reaches 0.
        for (int i = 0; i < 60 && body.hp.Value > 0; i++) {
            Line("go CultistBoss");
            Line("key Mouse0 1");
        }
        Assert.Contains((GameEvent.VulnerableDeath, 91u), events);
        // Every one of the four attack states must have been entered at least once.
        Assert.Subset(states, new HashSet<CreatureBase.State> { CreatureBase.State.BossAttack1, CreatureBase.State.BossAttack2,
            CreatureBase.State.BossAttack3, CreatureBase.State.BossAttack4 });
        Assert.True(heals > 0, "it heals past its prefab's hp, up to the hp scaled for the players");
        Assert.Contains((ushort)91, Quests.completedQuests);
        // Four seconds lets the statue (item 134) drop and the slab reach its Risen state.
        Engine.RunSeconds(4f);
        Assert.Contains(All<CollectibleNet>(), c => c.item.Value.dataId == 134);
        Assert.True(GameObject.Find("Slab").GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Risen"));
    }

    [Fact]
    public void TheCultistsSummonsComeWithAThirdOfTheirHp() {
        Line("god");
        Quests.StartQuest(91);
        EnterCave();
        var before = All<Spawnable>();
        Line("go CultistBoss");
        Engine.RunSeconds(1f);
        // Summons are spawnables that were not in the list taken before the player came near.
        var summons = All<Vulnerable>().Where(v => v.GetComponent<Spawnable>() && !before.Contains(v.GetComponent<Spawnable>())).ToList();
        Assert.NotEmpty(summons);
        // Integer division: a summon with max hp 100 must have 33.
        Assert.All(summons, v => Assert.Equal(v.hpMax.Value / 3, v.hp.Value));
    }

    [Fact]
    public void EnteringTheCaveFillsItAndLeavingItClearsIt() {
        EnterCave();
        var loot = All<Spawnable>().Where(s => s.type == Spawnable.Type.Scull || s.type == Spawnable.Type.Mask).ToList();
        // Only hostile creatures past x = 70 count as the cave's creatures.
        var creatures = All<CreatureHostile>().Where(c => c.transform.position.x > 70).ToList();
        Assert.InRange(loot.Count, 8, 12);
        Assert.InRange(creatures.Count, 2, 6);
        Assert.InRange(All<ContainerNet>().Count(c => c.name.StartsWith("CaveChest")), 1, 2);
        // Walking back out for 1.5 s leaves the cave, after which each cave creature has 0 hp and
        // all its loot is destroyed.
        Line("key S 1.5");
        Assert.All(creatures, c => Assert.Equal(0, c.GetComponent<Vulnerable>().hp.Value));
        Assert.All(loot, l => Assert.False(l));
    }

    [Fact]
    public void ALeverOpensTheGateToTheBossRoom() {
        var gate = GameObject.Find("Gate").transform;
        Line("go Lever");
        Line("key E");
        Assert.True(GameObject.Find("Lever").GetComponent<Lever>().state.Value);
        // The opened gate sits at local height 4, compared to two decimal places.
        Assert.Equal(4f, gate.localPosition.y, 2);
    }

    [Fact]
    public void LightingEveryWallTorchOfTheCaveIsAnAchievement() {
        // Item 355 is the torch that lights the wall torches here and the hornet nest above.
        Take(355);
        var events = Events();
        for (int i = 1; i <= 3; i++) {
            Line($"go WallTorch#{i}");
            Line("key E");
        }
        // Only objects named exactly "WallTorch" are checked; each must be lit.
        Assert.All(All<WallTorch>().Where(t => t.name == "WallTorch"), t => Assert.True(t.isLightUp.Value));
        // Lighting the third torch raises the achievement event with object 0.
        Assert.Contains((GameEvent.AllCaveTorchesFired, 0u), events);
    }
}

