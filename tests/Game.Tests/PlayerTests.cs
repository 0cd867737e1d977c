using UnityEngine;
using Xunit;

/// <summary>The player's body in the hosted game, driven by the keys the host's input lines press.</summary>
public class PlayerTests : World {
    public PlayerTests() => HostNewGame();

    static Transform Body => PlayerNet.Instance.transform;

    [Fact]
    public void ThePlayerWalksForwardWhileTheForwardKeyIsHeld() {
        var start = Body.position;
        Hands.Do("key W 2");
        // The default is to run: 6 units a second.
        Assert.InRange(Body.position.z - start.z, 10f, 13f);
        Assert.Equal(start.y, Body.position.y, 2);
    }

    [Fact]
    public void AJumpLandsOnTheGroundAndACrouchedPlayerStandsUpAgain() {
        var movement = PlayerMovement.Instance;
        var capsule = Body.GetComponent<CharacterController>();
        Hands.Do("key Space");
        Engine.RunSeconds(0.2f);
        Assert.True(Body.position.y > 0.3f, "the jump lifts the player");
        Engine.RunSeconds(2f);
        Assert.True(movement.isGrounded);
        Assert.Equal(0f, Body.position.y, 2);

        Hands.Do("key LeftControl 1");
        Assert.Equal(movement.capsuleHeightCrouching, capsule.height);
        // Nothing stands over the player, and the floor it stands on does not count as in the way.
        Engine.RunSeconds(1f);
        Assert.Equal(movement.capsuleHeightStanding, capsule.height);
    }
}
