/*
 * Set copies the lobby's Name, or "Untitled" when it is empty, and its player count as current/max
 * into two labels, then re-enables the row; the two-argument Set also keeps a callback. Selection
 * events drive a highlight object, and OnSelect then hands the stored lobby to the callback if
 * there is one. OnEnable reapplies isSelectable to the Selectable.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Unity.Services.Lobbies.Models;
using TMPro;

/// <summary>
/// Row for a Unity Lobbies entry that shows its name and player count and reports the lobby when selected.
/// </summary>
public class UnityLobbyListElement : MonoBehaviour, ISelectHandler, IDeselectHandler
{
    [SerializeField] private TextMeshProUGUI _nameText;
    [SerializeField] private TextMeshProUGUI _propText;
    [SerializeField] private GameObject selectedGO;
    public Selectable selectable;
    public bool isSelectable = true;
    public bool selected;
    
    // lobby
    private System.Action<Lobby> _onSelect;
    private Lobby _lobby;

    
    private void Awake()
    {
        selectable = GetComponent<Selectable>();
    }
    private void OnEnable()
    {
        selectable.interactable = isSelectable;
    }

    // lobby version
    public void Set(Lobby lobby, System.Action<Lobby> callback)
    {
        Set(lobby);
        _onSelect = callback;
    }
    
    public void Set(Lobby lobby)
    {
        _lobby = lobby;
        
        string s = lobby.Name;
        _nameText.text = s!="" ? s : "Untitled";
        // Example: 2 players of 4 shows "2/4".
        _propText.text = $"{lobby.Players.Count}/{lobby.MaxPlayers}";
        
        selectable.interactable = isSelectable = true;
    }
    
    public void SetSelected(bool s)
    {
        // Skips when unchanged, so repeated select events leave the highlight alone.
        if (s == selected)
            return;
        
        selected = s;
        selectedGO.SetActive(selected);
    }

    public void OnSelect(BaseEventData eventData)
    {
        SetSelected(true);
        // The callback runs even if the row was already selected.
        _onSelect?.Invoke(_lobby);
    }
    
    public void OnDeselect(BaseEventData eventData)
    {
        SetSelected(false);
    }
}
