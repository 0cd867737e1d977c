/*
 * Shows a transient pickup banner with the item's localized name, a count prefix when more than
 * one was picked up, and its icon. On enable, it slides in from one width to the right, waits,
 * slides back out, and then destroys its own GameObject.
 */
using System.Collections;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;

public class PickupedItemUI : MonoBehaviour
{
    [SerializeField]
    private RectTransform rectTransform;
    [SerializeField]
    private TextMeshProUGUI itemText;
    [SerializeField]
    private Image itemIcon;
    [SerializeField]
    private int hideDelay;
    [SerializeField]
    private float animationTime = 0.3f;

    private void OnEnable()
    {
        ShowItem();
        StartCoroutine(HideItem());
    }

    public void Initialize(ushort itemDataId, int count)
    {
        // An unknown id leaves the text and icon as they are and only logs the error.
        if (ItemManager.Instance.GetItemData(itemDataId, out var data))
        {
            // A count of one or less shows just the localized name. Larger counts are prefixed, as
            // in "3 " followed by the name.
            if (count > 1)
            {
                itemText.text = $"{count} {LocalizationSettings.StringDatabase.GetLocalizedString("ItemData", data.name)}";
            }
            else
            {
                itemText.text = LocalizationSettings.StringDatabase.GetLocalizedString("ItemData", data.name);
            }
            
            itemIcon.sprite = data.icon;
        }
        else
        {
            Debug.Log($"PickupedItemUI.Initialize no itemData with id={itemDataId}");
        }
    }

    private void ShowItem()
    {
        rectTransform.DOLocalMoveX(0, animationTime)
            .From(new Vector3(rectTransform.rect.width, 0))
            .SetEase(Ease.OutBack)
            .SetLink(gameObject);
    }

    private IEnumerator HideItem()
    {
        yield return new WaitForSeconds(hideDelay);

        rectTransform.DOLocalMoveX(rectTransform.rect.width, animationTime)
            .SetEase(Ease.InBack)
            .SetLink(gameObject);
    
        // Waits for the slide-out to finish before Destroy, so the exit animation is not cut off.
        yield return new WaitForSeconds(animationTime);
        Destroy(gameObject);
    }
}
