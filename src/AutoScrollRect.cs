/*
 * Keeps the gamepad-selected UI element visible by nudging a vertical ScrollRect each frame.
 * Update reads the EventSystem's selection and ignores anything outside the content. It maps the
 * selection's rectangle into viewport space with RectExtensions, then shifts
 * verticalNormalizedPosition just enough to bring its overflowing edge back inside. The component
 * switches itself off on enable when no gamepad is active.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(ScrollRect))]
public class AutoScrollRect : MonoBehaviour {

    public ScrollRect scrollRect;
    public RectTransform viewportRectTransform;
    public RectTransform contentRectTransform;

    /// <summary>
    /// Cached only for the current frame's checks and refreshed from the selection on each Update.
    /// </summary>
    private RectTransform selectedRectTransform;

    private void OnEnable()
    {
        // Decided once per enable, so a gamepad that becomes active later takes effect only after
        // the object is re-enabled.
        enabled = Master.Instance.isGamepadActive;
    }

    private void Update() {
        var selectedObject = EventSystem.current.currentSelectedGameObject;
        if (selectedObject == null) return;

        if (!selectedObject.transform.IsChildOf(contentRectTransform)) return;

        selectedRectTransform = selectedObject.GetComponent<RectTransform>();

        // Get view/content rect transformed into viewport's
        // coordinate space

        var viewRect = viewportRectTransform.rect;

        var selTransformed = selectedRectTransform.rect.Transform(selectedRectTransform).InverseTransform(viewportRectTransform);

        // How far the selection's top sticks out above the viewport, and how far its bottom sticks
        // out below. A negative value means that edge is already inside, and it is clamped to zero
        // next.
        var delta1 = selTransformed.yMax - viewRect.yMax;
        var delta2 = viewRect.yMin - selTransformed.yMin;

        if (delta1 < 0)
            delta1 = 0;
        if (delta2 < 0)
            delta2 = 0;

        // The top overflow wins if both edges stick out. A positive value scrolls toward the top,
        // since normalized position 1 is the top of the content.
        var delta = delta1 > 0 ? delta1 : -delta2;

        if (delta == 0) return;

        var contentTransformed = contentRectTransform.rect.Transform(contentRectTransform).InverseTransform(viewportRectTransform);


        float scrollableHeight = contentTransformed.height - viewRect.height;
        // Converts viewport units into normalized scroll units. Example: content 1000 high in a
        // 400 viewport leaves 600 scrollable, so a selection 60 units above the top gives delta 60
        // and raises the position by 0.1.
        float yOffset_normalized = 1 / scrollableHeight;

        scrollRect.verticalNormalizedPosition += delta * yOffset_normalized;
    }
}
internal static class RectExtensions {

    /// <summary>
    /// Maps the rectangle's min and max corners from the transform's local space into world space.
    /// InverseTransform below maps them into another transform's local space.
    /// </summary>
    public static Rect Transform(this Rect r, Transform transform) {
        return new Rect() {
            min = transform.TransformPoint(r.min),
            max = transform.TransformPoint(r.max)
        };
    }

    public static Rect InverseTransform(this Rect r, Transform transform) {
        return new Rect() {
            min = transform.InverseTransformPoint(r.min),
            max = transform.InverseTransformPoint(r.max)
        };
    }

    // Right inset from the parent's right edge.
    public static void SetRight(this RectTransform rt, float right) {
        // offsetMax is measured from the upper-right anchor, so an inset of 10 becomes x = -10.
        // The vertical offset is left as it was.
        rt.offsetMax = new Vector2(-right, rt.offsetMax.y);
    }
}
