/*
 * Row for one saved game. Set stores and shows the name and keeps a callback, which OnSelect calls
 * with that name whenever the row is selected, either by the EventSystem or through Select.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

public class SavedGameElement : MonoBehaviour, ISelectHandler, IDeselectHandler
{
    [SerializeField] private TextMeshProUGUI tmpro;
    public Selectable selectable;
    public string   savedGameName;
    private System.Action<string> _onSelect;
    
    public void Set(string s, System.Action<string> onSelect)
    {
        savedGameName = s;
        tmpro.text = s;
        _onSelect = onSelect;
    }

    // interface ISelectHandler
    public void OnSelect(BaseEventData eventData)
    {
        // Nothing is invoked if Set has not supplied a callback.
        _onSelect?.Invoke(savedGameName);
    }
    
    public void OnDeselect(BaseEventData eventData)
    {
       
    }

    public void Select()
    {
        // selectable is never looked up in this class, so it must be assigned in the inspector.
        selectable.Select();
    }
}
