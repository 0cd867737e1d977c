/*
 * Switches the info window between four tab panels. The state value is used as an index into the
 * panel, button and label arrays, which must line up in order with the enum. OnEnable plays the
 * open sound and picks the tab matching the current PlayerInventory state. Button clicks and the
 * gamepad R1/L1 shoulder buttons change the tab through SetState.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InfoUI : MonoBehaviour
{
    public enum State : byte { Inventory, Recipes, Quests, Status }

    [SerializeField] RectTransform[] statePanels;
    [SerializeField] Button[] stateButtons;
    [SerializeField] TextMeshProUGUI[] stateButtonTexts;
    [SerializeField] Color buttonFontColor;
    [SerializeField] Color buttonSelFontColor;

    [SerializeField] RectTransform selUnderline;

    [SerializeField] ContainerUI invBP;
    [SerializeField] public GameObject newSignRecipes;
    [SerializeField] public GameObject newSignQuests;

    [SerializeField] private GameObject _gpHint;

    public State state;
    /// <summary>
    /// Set on enable so that the first tab change after opening plays no page sound on top of the
    /// open sound.
    /// </summary>
    private bool _isStateChangeOnEnable;

    public void SetState(State s)
    {
        state = s;
        OnState(state);
    }
    public void SetState(int s)
    {
        // The int is cast through byte, so a value outside 0 to 3 gives an enum value with no
        // name.
        state = (State)(byte)s;
        OnState(state);
    }
    private void OnState(State s)
    {
        // The underline first snaps to the first button, then moves to the selected one below.
        // Only its x changes.
        Vector3 p = selUnderline.position;
        p.x = stateButtons[0].transform.position.x;
        selUnderline.position = p;
        
        // The loop bound is statePanels.Length, so stateButtons and stateButtonTexts need at least
        // as many entries.
        for (byte i = 0; i < statePanels.Length; i++)
        {
            statePanels[i].gameObject.SetActive(false);
            stateButtons[i].interactable = true;
            stateButtonTexts[i].color = buttonFontColor;
        }
        byte ind = (byte)s;
        statePanels[ind].gameObject.SetActive(true);
        // The bag's grid is bound while its tab is active, so its cells find their labels.
        if (s == State.Inventory)
            invBP.SetContainer(PlayerInventory.Instance.inventory, false);
        // The current tab's button is made non-interactable and recoloured to mark it.
        stateButtons[ind].interactable = false;
        stateButtonTexts[ind].color = buttonSelFontColor;

        p.x = stateButtons[ind].transform.position.x;
        selUnderline.position = p;

        if (_isStateChangeOnEnable)
            _isStateChangeOnEnable = false;
        else
            SoundManager.Instance.Play(SoundEvent.Page);
    }
    private void Awake()
    {
        for (byte i = 0; i < stateButtons.Length; i++)
        {
            // Copies the loop counter so each listener keeps its own index instead of sharing the
            // loop variable.
            int b = i;
            stateButtons[i].onClick.AddListener(() => SetState(b));
        }
    }
    private void OnEnable()
    {
        _isStateChangeOnEnable = true;
        SoundManager.Instance.Play(SoundEvent.InvOpen);
        newSignQuests.SetActive(PlayerUI.Instance.hasNewQuests);
        newSignRecipes.SetActive(PlayerUI.Instance.hasNewRecipes);
        _gpHint.SetActive(PlayerInput.Instance.isGamepadActive);

        // When the inventory state matches none of these tabs, no tab is set, the flag stays set,
        // and the next tab change plays no page sound.
        if (PlayerInventory.Instance.state == PlayerInventory.State.Inventory)
            SetState(State.Inventory);
        else if (PlayerInventory.Instance.state == PlayerInventory.State.Recipes)
            SetState(State.Recipes);
        else if (PlayerInventory.Instance.state == PlayerInventory.State.Quests)
            SetState(State.Quests);
        else if (PlayerInventory.Instance.state == PlayerInventory.State.Status)
            SetState(State.Status);
    }
    private void OnDisable()
    {
        SoundManager.Instance.Play(SoundEvent.InvClose);
    }

    private void Start()
    {
        Vector3 p = selUnderline.position;
        p.x = stateButtons[0].transform.position.x;
        selUnderline.position = p;
    }

    private void OnDestroy()
    {
    }

    private void Update()
    {
        if (PlayerInput.Instance.isGamepadActive)
        {
            if (Input.GetButtonDown("R1"))
            {
                // R1 steps forward and L1 steps back, wrapping: with four panels, Status (3) plus
                // R1 goes to Inventory (0).
                int _s = (byte)state;
                _s++;
                if (_s > statePanels.Length - 1)
                    _s = 0;
                SetState(_s);
            }
            else if (Input.GetButtonDown("L1"))
            {
                int _s = (byte)state;
                _s--;
                if (_s < 0)
                    _s = statePanels.Length - 1;
                SetState(_s);
            }
        }
    }
}
