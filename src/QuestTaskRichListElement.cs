/*
 * Fills one task row from a QuestTask and a progress value: icon, localized name, an optional
 * unlocalized description, and either a checkmark or a "value/target" count.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.Localization;

public class QuestTaskRichListElement : MonoBehaviour
{
    [SerializeField]
    private Image icon;
    [SerializeField]
    private TextMeshProUGUI name;
    [SerializeField]
    private TextMeshProUGUI property;
    [SerializeField]
    private GameObject checkmark;
    [SerializeField]
    private GameObject checkmarkOn;
    [SerializeField]
    private GameObject checkmarkOff;
    [SerializeField]
    private GameObject descriptionBG;
    [SerializeField]
    private TextMeshProUGUI description;


    /// <summary>
    /// value defaults to 0, which shows the unchecked mark or "0/target".
    /// </summary>
    public void Set(QuestTask questTask, int value = 0)
    {
        icon.sprite = questTask.icon;
        
        var localized = new LocalizedString("Quests", questTask.name);
        name.text = localized.GetLocalizedString();

        // An empty description hides its background.
        if (questTask.description != "")
        {
            descriptionBG.SetActive(true);
            description.text = questTask.description;
        }
        else
        {
            descriptionBG.SetActive(false);
        }
        
        if (questTask.hideValue)
        {
            property.gameObject.SetActive(false);
            checkmark.SetActive(true);
            // Only 1 and 0 select a mark. Any other value, such as 2, leaves both checkmarkOn and
            // checkmarkOff hidden.
            checkmarkOn.SetActive(value == 1);
            checkmarkOff.SetActive(value == 0);
        }
        else
        {
            checkmark.SetActive(false);
            property.gameObject.SetActive(true);
            // For example, value 3 with target 5 shows "3/5".
            property.text = $"{value}/{questTask.condition.value}";
        }
        
    }

    
}
