/*
 * Accepts container items dropped onto this rectangle and reports the item id through onItemDrop,
 * leaving what happens to the item to the subscriber.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class CookingPotUI : MonoBehaviour, IDropHandler
{
    private static bool debugLog;
    private RectTransform _rectTransform;

    public System.Action<uint> onItemDrop;

    private void Awake()
    {
        debugLog = DebugLog.Instance.cookingPotUI;

        _rectTransform = transform as RectTransform;
    }

    public void OnDrop(PointerEventData eventData)
    {
        var dragItemUI = eventData.pointerDrag.GetComponent<ContainerItemUI>();
        if (dragItemUI == null) return;

        // As in ContainerUI.OnDrop, clearing this keeps the item from falling into the world, and
        // the drag is always ended here.
        dragItemUI.dropping = false;

        if (RectTransformUtility.RectangleContainsScreenPoint(_rectTransform, Input.mousePosition))
        {
            if (debugLog)
                Debug.Log($"{nameof(CookingPotUI)}.{nameof(OnDrop)} itemId={dragItemUI.itemId}");

            onItemDrop?.Invoke(dragItemUI.itemId);
        }

        dragItemUI.OnEndDrag(eventData);
    }
}
