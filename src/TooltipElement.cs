/*
 * Shows the shared TooltipHint while the pointer is over this element, using hintText as a key
 * into the UI string table. The hint is hidden when the pointer leaves or the element is disabled.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;

public class TooltipElement : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public string hintText;

    public void ShowHint()
    {
        LocalizedString sTemp = new LocalizedString("UI", hintText);
        string s = sTemp.GetLocalizedString();

        TooltipHint.Instance.SetText(s);
        // The hint is positioned before activation, so its first visible frame is already at the
        // cursor; its own Update takes over after that.
        TooltipHint.Instance.FollowMousePosition();
        TooltipHint.Instance.gameObject.SetActive(true);
    }

    public void HideHint()
    {
        TooltipHint.Instance.gameObject.SetActive(false);    
    }

    void OnDisable()
    {
        // Ensures the tooltip does not stay up when the element is disabled while hovered.
        HideHint();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        ShowHint();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        HideHint();
    }


}
