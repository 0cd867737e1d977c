/*
 * Row for a Steam lobby. Set shows the lobby's "name" data, or "Untitled" when it is empty, plus
 * its member count as current/max, then makes the row interactable. The two-argument Set also
 * keeps a callback that receives the lobby on select. Selection toggles a highlight object, and
 * SetLoading shows a loading indicator that is hidden again each time the row is enabled.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Steamworks.Data;
using TMPro;

public class SteamLobbyListElement : MonoBehaviour, ISelectHandler, IDeselectHandler
{
    [SerializeField] private TextMeshProUGUI _nameText;
    [SerializeField] private TextMeshProUGUI _propText;
    [SerializeField] private GameObject selectedGO;
    [SerializeField] private GameObject loadingGO;
    public Selectable selectable;
    public bool isSelectable = true;
    public bool selected;
    
    // lobby
    private System.Action<Lobby> _onSelect;
    private Lobby _lobby;

    
    void Awake()
    {
        selectable = GetComponent<Selectable>();
    }
     void OnEnable()
     {
         // Reapplies isSelectable, so a row disabled while non-selectable comes back the same way.
         selectable.interactable = isSelectable;
         loadingGO.SetActive(false);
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
        
        string s = lobby.GetData("name");
        _nameText.text = s!="" ? s : "Untitled";
        // Example: 3 members of 8 shows "3/8".
        _propText.text = $"{lobby.MemberCount}/{lobby.MaxMembers}";
        
        // Set always marks the row selectable again.
        selectable.interactable = isSelectable = true;
    }
    
    private void SetSelected(bool s)
    {
        selected = s;
        selectedGO.SetActive(selected);
    }

    // interface ISelectHandler
    public void OnSelect(BaseEventData eventData)
    {
        SetSelected(true);
        _onSelect?.Invoke(_lobby);
    }
    
    // interface IDeselectHandler
    public void OnDeselect(BaseEventData eventData)
    {
        SetSelected(false);
    }

    public void SetLoading(bool s)
    {
        loadingGO.SetActive(s);
    }
}
