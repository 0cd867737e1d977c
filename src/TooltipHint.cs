/*
 * Provides the single tooltip panel, which follows the mouse and is kept inside the canvas's right
 * and top edges. Awake registers the instance and then hides the object, so the object must start
 * active for Awake to run. TooltipElement shows, fills and hides it.
 */
using UnityEngine;
using TMPro;

public class TooltipHint : MonoBehaviour
{
    public static TooltipHint Instance;

    [SerializeField] RectTransform canvasRectTransform;
    [SerializeField] RectTransform backgroundRectTransform;
    [SerializeField] RectTransform hintRectTransform;
    [SerializeField] TextMeshProUGUI hintText;

    void Awake()
    {
        Instance = this;
        gameObject.SetActive(false);
    }

    void Update()
    {
        FollowMousePosition();
    }

    public void FollowMousePosition()
    {
        // Screen pixels divided by the canvas scale give canvas units; for example, scale 2 with
        // the mouse at (1800, 500) gives (900, 250).
        Vector2 anchoredPosition = Input.mousePosition / canvasRectTransform.localScale.x;

        // A background that would cross the right edge is pulled back to touch it: a canvas width
        // of 960 and a background width of 200 put x at 760.
        if (anchoredPosition.x + backgroundRectTransform.rect.width > canvasRectTransform.rect.width)
            anchoredPosition.x = canvasRectTransform.rect.width - backgroundRectTransform.rect.width;

        if (anchoredPosition.y + backgroundRectTransform.rect.height > canvasRectTransform.rect.height)
            anchoredPosition.y = canvasRectTransform.rect.height - backgroundRectTransform.rect.height;

        hintRectTransform.anchoredPosition = anchoredPosition;
    }

    public void SetText(string newText)
    {
        hintText.text = newText;
    }

}
