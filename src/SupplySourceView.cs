/*
 * Shows a supply source's remaining count with the item's icon and localized name, and hides the
 * canvas when the count is zero. Start clears the progress display, subscribes to the networked
 * count, and runs the handler once with the current value. This sets the view correctly before any
 * change arrives.
 */
using UnityEngine;
using UnityEngine.Localization.Settings;

public class SupplySourceView : MonoBehaviour
{
    public SupplySource supplySource;
    public ItemData itemData;
    public ItemCraftPreview itemCraftPreview;
    public GameObject canvasGO;
    bool _checkProgress;

    void Start()
    {
        itemCraftPreview.SetProgress(0);

        supplySource.value.OnValueChanged += OnSSValueChanged;

        OnSSValueChanged(0, supplySource.value.Value);
    }

    void OnDestroy()
    {
        supplySource.value.OnValueChanged -= OnSSValueChanged;
    }

    void OnSSValueChanged(ushort previousvalue, ushort newvalue)
    {
        var localized = LocalizationSettings.StringDatabase.GetLocalizedString("ItemData", itemData.name);
        itemCraftPreview.Set(itemData.icon, localized, newvalue.ToString());
        canvasGO.SetActive(newvalue > 0);
    }
}
