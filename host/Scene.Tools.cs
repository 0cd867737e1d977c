// The hand tools' prefabs: what the player holds in first person and what others see in its hand.
using UnityEngine;

public static partial class Scenes {
    /// <summary>A tool's prefabs. First person: InteractiveTool, which strikes what the player looks at (on the layers
    /// given) at its swing's "Hit" event, and a model child with the swing's animator and its events' listener. Third
    /// person: a plain model.</summary>
    public static InteractiveTool Tool(ItemData tool, Interactive.Layer layer) {
        var fp = Engine.NewPrefab(tool.name + "Fp", typeof(InteractiveTool)).GetComponent<InteractiveTool>();
        fp.toolData = tool;
        fp.interactiveLayer = layer;
        var model = Child<Animator>(fp.transform, "Model");
        model.runtimeAnimatorController = Controller("Tool");
        model.gameObject.AddComponent<AnimListener>();
        tool.fpPrefab = fp.gameObject;
        tool.tpPrefab = Engine.NewPrefab(tool.name + "Tp");
        return fp;
    }
}
