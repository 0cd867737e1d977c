/*
 * Checks what the player sees and feels by feeding input lines to Program.Line and commands to the
 * console, then reading player, status and effect state and the text of named TMP_Text elements
 * under PlayerUI. Each test hosts a new game from its constructor. Give puts items straight into
 * the bag by name and skips any pickup. Shown returns the first text element with a given object
 * name, so when two elements share a name, only the first is read.
 */
using System.Linq;
using IngameDebugConsole;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>The player's HUD and what it shows: item use, effects, death and revival, the tavern's status, game events, day and night.</summary>
public class HudTests : World {
    public HudTests() => HostNewGame();

    static PlayerNet Player => PlayerNet.Instance;
    static GameStatus Status => GameStatus.Instance;

    /// <summary>
    /// This is the player's inventory container, the same one that Give fills and the tests count
    /// from.
    /// </summary>
    static ContainerNet Bag => PlayerInventory.Instance.inventory;

    static void Give(string itemName, ushort amount = 1) {
        // First throws if no item data has that name, which fails the test before any state
        // changes.
        var data = ItemManager.Instance.itemDataHub.itemData.First(i => i.name == itemName);
        // The amount is set on the new item before it is added, and the add must succeed or the
        // test fails at once.
        Assert.True(Bag.AddNewItem(new Item(data) { amount = amount }, out _));
    }

    /// <summary>
    /// Without the includeInactive flag only active texts are searched, so the named element must
    /// be showing.
    /// </summary>
    static string Shown(string objectName) =>
        PlayerUI.Instance.GetComponentsInChildren<TMP_Text>().First(t => t.name == objectName).text;

    [Fact]
    public void EatingADishFromTheHandRestoresHealthAndSpeedsThePlayerUp() {
        // 40 damage leaves 60; the stew then brings the player to 90, a heal of 30, which matches
        // the "+30" shown below.
        Program.Line("hit 0 40");
        Give("Stew");
        // The primary mouse button uses the item in hand, which here is the stew, the only thing
        // in the bag.
        Program.Line("key Mouse0");
        Engine.Frame();
        Assert.Equal(90, Player.hp.Value);
        Assert.True(EffectsController.Instance.GetEffectDuration(EffectsController.EffectType.Speed) > 0);
        Assert.Equal(0u, Bag.GetItemAmount(1));
        Assert.Equal("+30", Shown("Value"));
    }

    [Fact]
    public void ADrunkPlayerWalksBackwardsUntilTheEffectEnds() {
        // The Drunk effect runs for 10 seconds: after that long has passed, the forward key moves
        // forward again.
        Program.Line("ae Drunk 10 1");
        float z = Player.transform.position.z;
        Program.Line("key W 1");
        // While drunk, holding W for one second must move more than 3 units toward lower z.
        Assert.True(Player.transform.position.z < z - 3f, "the forward key walks backwards");
        Engine.RunSeconds(10f);
        z = Player.transform.position.z;
        Program.Line("key W 1");
        Assert.True(Player.transform.position.z > z + 3f, "sober again");
    }

    [Fact]
    public void ADeadPlayerRespawnsFromTheDeathScreenForATenthOfTheMoney() {
        // The money is set so the respawn cost shows: a tenth of 100 is 10, which leaves 90.
        Program.Line("ma 100");
        Program.Line("kill");
        Assert.Equal(PlayerInventory.State.Dead, PlayerInventory.Instance.state);
        Engine.RunSeconds(5f);
        Program.Line("Respawn");
        Engine.Frame();
        Assert.Equal(100, Player.hp.Value);
        Assert.Equal(90UL, Status.money.Value);
        Assert.Equal(PlayerInventory.State.Play, PlayerInventory.Instance.state);
    }

    [Fact]
    public void AFallenPlayerIsRevivedByAnotherHoldingUseWithTheReviveItem() {
        // The connected guest becomes index 1 in the players list, after the host at 0.
        Program.Line("connect Guest");
        var guest = PlayerManager.Instance.players[1];
        // Two kits are given so the use of exactly one shows: 2 before the revive, 1 after.
        Give("ReviveKit", 2);
        // 1000 damage far exceeds the guest's health, and hp stops at 0, not below.
        Program.Line("hit 1 1000");
        Assert.Equal(0, guest.hp.Value);
        Program.Line("go Guest");
        // Holding E for 2.5 seconds while facing the guest brings it back at its reviveHp.
        Program.Line("key E 2.5");
        Assert.Equal(guest.reviveHp, guest.hp.Value);
        Assert.Equal(1u, Bag.GetItemAmount(6));
    }

    [Fact]
    public void AHitTakesItsDamageOnceAndShowsItsDirectionAndNumber() {
        // 10 off 100 leaves 90 and shows "-10".
        DebugLogConsole.ExecuteCommand("hit 0 10");
        Assert.Equal(90, Player.hp.Value);
        Assert.Equal("-10", Shown("Value"));
        // The direct RPC comes from one unit to the right and turns on a hit-direction marker; its
        // 5 damage is what the 80 below counts on.
        Player.HitClientRpc(5, Player.transform.position + Vector3.right);
        Assert.Contains(Object.FindObjectsOfType<GetHitDirElement>(), e => e.gameObject.activeSelf);
        // A resist of 50 takes half the damage away; a god takes none.
        DebugLogConsole.ExecuteCommand("ae ResistPhysical 60 50");
        DebugLogConsole.ExecuteCommand("hit 0 10");
        // 80 comes from 90, less the RPC's 5, less half of this 10.
        Assert.Equal(80, Player.hp.Value);
        DebugLogConsole.ExecuteCommand("god");
        // Under god the next 10 takes nothing, so hp stays at 80.
        DebugLogConsole.ExecuteCommand("hit 0 10");
        Assert.Equal(80, Player.hp.Value);
    }

    [Fact]
    public void AnUnknownEffectNameAddsNoEffect() {
        // An effect name the game does not know must leave the player untouched, still at the
        // starting 100 hp.
        Program.Line("ae Nonsense 3 10");
        Assert.Equal(100, Player.hp.Value);
    }

    [Fact]
    public void ALongFallHurts() {
        // The player is placed 30 units up and given four seconds to fall and land.
        Player.transform.position = new Vector3(0, 30, 0);
        Engine.RunSeconds(4f);
        Assert.True(PlayerMovement.Instance.isGrounded);
        Assert.True(Player.hp.Value < 100, "the landing hurts");
    }

    [Fact]
    public void TheStatusPanelTheLevelPopupAndTheHallOpenAsTheTavernGrows() {
        // F3 toggles the panel: this press opens it, and the second press below closes it before
        // the level-up.
        Program.Line("key F3");
        Assert.Equal("1", Shown("level"));
        Assert.Equal("0/40", Shown("exp"));
        Assert.Equal("100/100", Shown("reputation"));

        Program.Line("key F3");
        // 40 exp fills the first level exactly, which brings up the popup naming Stew and removes
        // the hall wall.
        Program.Line("xa 40");
        Assert.Equal("Stew", Shown("Name"));
        // GameObject.Find returns null for a missing or inactive object, and Unity's bool
        // conversion turns that into false.
        Assert.False(GameObject.Find("HallWall"), "the hall's wall has sunk away");
    }

    [Fact]
    public void TheEventLogShowsWhatItShouldAndALevelStartsItsQuest() {
        Program.Line("ma 5");
        // Added money reaches the event log, but an item put straight into the bag does not.
        Assert.Contains("LogMoneyAdded", Shown("Text"));
        Give("Carrot");
        Assert.DoesNotContain("LogItemAdded", Shown("Text"));

        // Quest 1 is ended before the level-up, and ten seconds run before quest 2 is checked as
        // active.
        Program.Line("qe");
        Program.Line("xa 40");
        Engine.RunSeconds(10f);
        Assert.Contains((ushort)2, QuestManager.Instance.activeQuests);
    }

    [Fact]
    public void TheMoonLightsTheNightAndAnHourAddedKeepsTheMinutes() {
        // Half an hour added at 0:40 crosses the hour and keeps the minutes.
        Engine.RunUntil(() => DayNight.Instance.minutes >= 40);
        // Half an hour is 30 minutes: from 0:40 that reaches 1:10, and the range allows one more
        // minute for the frames run.
        DebugLogConsole.ExecuteCommand("ta 0.5");
        Engine.RunFrames(2);
        Assert.Equal(1, DayNight.Instance.hours.Value);
        Assert.InRange(DayNight.Instance.minutes, 10, 11);
        // 22 more hours from about 1:10 lands near 23:10, when the moon must be lit.
        Program.Line("ta 22");
        Assert.True(GameObject.Find("Moon").GetComponent<Light>().intensity > 0f, "the moon shines at night");
        // 12 more hours from about 23:10 reaches about 11:10 the next day, when the moon is dark
        // and the sun is lit.
        Program.Line("ta 12");
        Assert.Equal(0f, GameObject.Find("Moon").GetComponent<Light>().intensity);
        Assert.True(GameObject.Find("Sun").GetComponent<Light>().intensity > 0f, "the sun shines at noon");
    }
}
