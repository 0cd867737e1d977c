// Stand-in for UnityEngine.UI's layout components: plain holders; nothing is laid out.
namespace UnityEngine.UI {
    [RequireComponent(typeof(RectTransform))]
    public abstract partial class LayoutGroup : EventSystems.UIBehaviour { }

    public partial class GridLayoutGroup : LayoutGroup { }
}
