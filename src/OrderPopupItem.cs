/*
 * Shows one dish in an order popup: InitializeOrderItem fills its icon and localized name and
 * shows it, DisablePopupItem shrinks and hides it, and ResetPopupItem brings it back, animating
 * the scale only when isEnabled says it was hidden.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Localization.Settings;
using DG.Tweening;

public class OrderPopupItem : MonoBehaviour
{
    public int DishId { get; private set; }
    public bool isEnabled;
    [SerializeField] Image orderItemIcon;
    [SerializeField] TextMeshProUGUI orderItemName;

    public void InitializeOrderItem(ItemData itemData)
    {
        DishId = itemData.id;
        orderItemIcon.sprite = itemData.icon;
        string dishName = LocalizationSettings.StringDatabase.GetLocalizedString("ItemData", itemData.name);
        orderItemName.text = dishName;

        ResetPopupItem();
    }

    public void ResetPopupItem()
    {
        if (!isEnabled)
        {
            // Stops an unfinished shrink so its completion callback cannot deactivate the item
            // once it is shown again.
            transform.DOKill();
            transform.DOScale(1.0f, 0.3f).SetLink(gameObject);
        }

        isEnabled = true;
        gameObject.SetActive(true);
    }
    public void DisablePopupItem()
    {
        isEnabled = false;
        DishId = 0;
        transform.DOScale(0.0f, 0.3f).SetLink(gameObject).SetEase(Ease.InBack)
            .OnComplete(() => gameObject.SetActive(false));
    }
}
