using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class StartTests : World {
    [Fact]
    public void MasterLoadsTheNetSceneAfterItsDelayAndFollowsIt() {
        Engine.Build(() => {
            var boot = new GameObject("Master");
            boot.AddComponent<DebugLog>();
            boot.AddComponent<Master>();
        });
        Engine.RunSeconds(2.9f);
        Assert.Equal(Master.State.Init, Master.Instance.state);

        Engine.RunSeconds(0.5f);
        // No transport argument in a test run: the inspector's default transport picks the scene.
        Assert.Equal("LocalDebug", SceneManager.GetActiveScene().name);
        Assert.Equal(Master.State.Game, Master.Instance.state);
        Assert.True(Master.Instance, "Master survives the scene load");
    }
}
