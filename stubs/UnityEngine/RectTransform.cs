// Stand-in for the engine's UnityEngine.RectTransform: the UI's transform, holding its layout values.
namespace UnityEngine {
    public partial class RectTransform : Transform { }
}
