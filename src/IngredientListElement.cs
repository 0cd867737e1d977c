/*
 * Fills one ingredient row with an icon, name, an optional property text, and up to one arrow per
 * level, and widens or narrows its lert rect by level.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class IngredientListElement : MonoBehaviour
{
    [SerializeField] Image _icon;
    [SerializeField] TextMeshProUGUI _name;
    [SerializeField] TextMeshProUGUI _property;
    [SerializeField] RectTransform lert;
    [SerializeField] GameObject[] arrows;
    [SerializeField] GameObject selectedGO;
    public bool selected;

    private void Awake()
    {
        
    }
    public void Set(Sprite sprite, string name, string property, byte level = 0)
    {
        _icon.sprite = sprite;
        _name.text = name;
        // With property text, the name's rect gets SetRight(140); without it, the property label
        // is hidden and the name gets 20.
        if (property != "")
        {
            if (!_property.gameObject.activeSelf)
                _property.gameObject.SetActive(true);
            _property.text = property;
            _name.rectTransform.SetRight(140f);
        }
        else
        {
            _property.gameObject.SetActive(false);
            _name.rectTransform.SetRight(20f);
        }

        for (int i = 0; i < arrows.Length; i++)
        {
            // The first level arrows are shown: level 2 shows arrows 0 and 1.
            arrows[i].SetActive(i < level);
        }

        // The lert width delta shrinks by 20 per level plus 20: level 3 gives -80, and level 0
        // gives 0.
        if (level == 0)
            lert.sizeDelta = new Vector2(0f, 80f);
        else
            lert.sizeDelta = new Vector2(-level * 20 - 20, 80f);

    }
}
