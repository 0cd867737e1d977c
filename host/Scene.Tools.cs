// The hand tools' prefabs: what the player holds in first person and what others see in its hand.
using UnityEngine;

public static partial class Scenes {
    /// <summary>A tool's prefabs. First person: InteractiveTool, which strikes what the player looks at (on the layers
    /// given) at its swing's "Hit" event, and a model child with the swing's animator and its events' listener. Third
    /// person: a plain model.</summary>
    public static InteractiveTool Tool(ItemData tool, Interactive.Layer layer) {
        var fp = HandPrefabs<InteractiveTool>(tool);
        fp.toolData = tool;
        fp.interactiveLayer = layer;
        return fp;
    }

    /// <summary>An item's hand prefabs: first person, its script with a "Model" child swinging by the Tool controller
    /// (its events heard by an AnimListener); third person, a plain model.</summary>
    static T HandPrefabs<T>(ItemData item) where T : Component {
        var fp = Engine.NewPrefab(item.name + "Fp", typeof(T)).GetComponent<T>();
        var model = Child<Animator>(fp.transform, "Model");
        model.runtimeAnimatorController = Controller("Tool");
        model.gameObject.AddComponent<AnimListener>();
        item.fpPrefab = fp.gameObject;
        item.tpPrefab = Engine.NewPrefab(item.name + "Tp");
        return fp;
    }
}
