/*
 * Shows a repair progress panel for a BreakPoint. OnActive, driven by the break point's isActive
 * change event, turns this component and so its Update on or off. Update shows the panel with a
 * clamped fill while repair progress is above zero.
 */
using UnityEngine;
using UnityEngine.UI;

public class BreakPointUI : MonoBehaviour
{
    [SerializeField]
    private BreakPoint _breakPoint;
    [SerializeField]
    private GameObject _ui;
    [SerializeField]
    private Image _progressBar;

    private bool _isBpActive;
    void Awake()
    {
        // Subscribed in Awake rather than OnEnable, so the handler keeps firing while OnActive has
        // this component disabled; Awake still runs when the GameObject is active but the
        // component is not.
        _breakPoint.isActive.OnValueChanged += OnActive;
    }

    void OnActive(bool previousvalue, bool newvalue)
    {
        _isBpActive = newvalue;
        enabled = newvalue;
        if (!newvalue)
        {
            // Update stops running once enabled is false, so the panel has to be hidden here or it
            // would stay visible.
            _ui.SetActive(false);
        }
    }

	void OnDestroy()
	{
        _breakPoint.isActive.OnValueChanged -= OnActive;
    }

    // Update is called once per frame
    void Update()
    {
        if (_breakPoint.repairProgress > 0)
        {
            if (!_ui.activeInHierarchy)
            {
                _ui.SetActive(true);
            }
            // fillAmount takes 0 to 1, so a progress of 1.3 shows a full bar.
            _progressBar.fillAmount = Mathf.Clamp(_breakPoint.repairProgress, 0, 1);
        } 
        else
        {
            if (_ui.activeInHierarchy)
            {
                _ui.SetActive(false);
            }
        }
    }
}
