/*
 * On click, shows both dropdowns' selected indices in a label, or an error while the placeholder
 * dropdown still has no selection.
 */
using UnityEngine;
using TMPro;

public class DropdownSample : MonoBehaviour
{
    [SerializeField] TextMeshProUGUI text;
    [SerializeField] TMP_Dropdown dropdownWithoutPlaceholder;
    [SerializeField] TMP_Dropdown dropdownWithPlaceholder;

    public void OnButtonClick()
    {
        text.text = dropdownWithPlaceholder.value > -1
            ? "Selected values:" + "\n" +

              dropdownWithoutPlaceholder.value + " - " +

              dropdownWithPlaceholder.value
            : "Error: Please make a selection";
    }
}
