/*
 * Shows one ordered item as a sticker: Set with a nonzero id fills the icon and localized name
 * from ItemManager, while Set with 0 shrinks the sticker and then destroys its GameObject.
 */
using Unity.Netcode;
using UnityEngine;
using TMPro;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using DG.Tweening;
using UnityEngine.UI;

public class OrderSticker : MonoBehaviour
{
    public ushort itemDataId;
    [SerializeField] Image stickerIcon;
    [SerializeField] TextMeshProUGUI stickerText;
    Tween scaleTweeen;

    public void Set(ushort itemDataId)
    {
        this.itemDataId = itemDataId;
        if (itemDataId == 0)
        {
            // Kills any running scale tween so only the removal animation drives the scale from
            // here on.
            scaleTweeen.Kill();
            scaleTweeen = transform.DOScale(0.0f, 0.3f).SetLink(gameObject).SetEase(Ease.InBack)
                .OnComplete(() => Destroy(gameObject));
            return;
        }

        if (ItemManager.Instance.GetItemData(itemDataId, out var itemData))
        {
            stickerIcon.sprite = itemData.icon;
            string itemName = itemData.name;
            string itemNameStr = LocalizationSettings.StringDatabase.GetLocalizedString("ItemData", itemName);
            stickerText.text = itemNameStr;
        }
        else
        {
            // With an unknown id the sticker keeps its previous icon and text.
            Debug.Log($"OrderSticker.InitializeOrderSticker no itemData with id={itemDataId}");
        }
    }
}
