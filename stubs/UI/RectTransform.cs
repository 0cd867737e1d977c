// Stand-in for the engine's UI module in UnityEngine (RectTransform's layout values, Canvas, CanvasGroup,
// RectTransformUtility): values are kept and rects computed plainly from anchors, sizes and the parent;
// a screen-space canvas is taken to map one unit to one screen pixel.
namespace UnityEngine {
    public partial class RectTransform : Transform {
        [SerializeField] Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        [SerializeField] Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        [SerializeField] Vector2 m_Pivot = new Vector2(0.5f, 0.5f);
        [SerializeField] Vector2 m_SizeDelta = new Vector2(100f, 100f);

        public Vector2 anchorMin { get => m_AnchorMin; set => m_AnchorMin = value; }
        public Vector2 anchorMax { get => m_AnchorMax; set => m_AnchorMax = value; }
        public Vector2 pivot { get => m_Pivot; set => m_Pivot = value; }
        public Vector2 sizeDelta { get => m_SizeDelta; set => m_SizeDelta = value; }

        public Vector2 anchoredPosition {
            get { var r = AnchorReference(); return new Vector2(localPosition.x - r.x, localPosition.y - r.y); }
            set { var r = AnchorReference(); localPosition = new Vector3(value.x + r.x, value.y + r.y, localPosition.z); }
        }

        public Vector2 offsetMax {
            get => anchoredPosition + Vector2.Scale(m_SizeDelta, Vector2.one - m_Pivot);
            set {
                var offset = value - offsetMax;
                m_SizeDelta += offset;
                anchoredPosition += Vector2.Scale(offset, m_Pivot);
            }
        }

        /// <summary>The rectangle in local space: its size is the sizeDelta plus the anchors' share of the parent's.</summary>
        public Rect rect {
            get {
                var size = m_SizeDelta;
                if (parent is RectTransform p) size += Vector2.Scale(m_AnchorMax - m_AnchorMin, p.rect.size);
                return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
            }
        }

        // Where anchoredPosition (0,0) lies in the parent's local space.
        Vector2 AnchorReference() {
            if (!(parent is RectTransform p)) return Vector2.zero;
            var pr = p.rect;
            var a = m_AnchorMin + Vector2.Scale(m_AnchorMax - m_AnchorMin, m_Pivot);
            return new Vector2(pr.x + pr.width * a.x, pr.y + pr.height * a.y);
        }

        internal override void CopyTo(Transform other) {
            base.CopyTo(other);
            if (other is RectTransform r) {
                r.m_AnchorMin = m_AnchorMin; r.m_AnchorMax = m_AnchorMax; r.m_Pivot = m_Pivot; r.m_SizeDelta = m_SizeDelta;
            }
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public sealed partial class Canvas : Behaviour { }

    public sealed partial class CanvasGroup : Behaviour {
        [SerializeField] float m_Alpha = 1f;
        [SerializeField] bool m_Interactable = true;

        public float alpha { get => m_Alpha; set => m_Alpha = Mathf.Clamp01(value); }
        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
    }

    public static partial class RectTransformUtility {
        /// <summary>The screen point of a world point: the camera's projection, or the point itself without a camera.</summary>
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) =>
            cam == null ? (Vector2)worldPoint : (Vector2)cam.WorldToScreenPoint(worldPoint);

        /// <summary>Whether a screen point falls in the rect (screen-space overlay: world x,y are screen pixels).</summary>
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) {
            if (rect == null) return false;
            var local = rect.InverseTransformPoint(new Vector3(screenPoint.x, screenPoint.y, rect.position.z));
            return rect.rect.Contains((Vector2)local);
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint) {
            localPoint = rect.InverseTransformPoint(new Vector3(screenPoint.x, screenPoint.y, rect.position.z));
            return true;
        }
    }
}
