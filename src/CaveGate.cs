/*
 * Moves a gate over one second between local height zero and an opened height whenever any listed
 * lever's networked state changes, the latest change winning.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class CaveGate : MonoBehaviour
{
    [SerializeField] private float openedYPosition;
    [SerializeField] private Transform gateObject;
    [SerializeField] private List<Lever> levers = new List<Lever>();

    private Tween gateTween;

    private void Start()
    {
        foreach (var lever in levers)
        {
            lever.state.OnValueChanged += OnLeverActivate;
            // Applies each lever's current state at start, so the gate settles on the last lever's
            // state.
            OnLeverActivate(lever.state.Value, lever.state.Value);
        }
    }

    private void OnLeverActivate(bool prevState, bool newState)
    {
        ToggleGate(newState);
    }

    public void ToggleGate(bool isOpen)
    {
        // Stops any running move so a new toggle starts cleanly mid-motion.
        gateTween.Kill();
        var targetY = isOpen ? openedYPosition : 0f;
        gateTween = gateObject.DOLocalMoveY(targetY, 1f);

        SoundManager.Instance.PlayServerRpc((SoundEvent)50020, transform.position);
    }

    private void OnDestroy()
    {
        foreach (var lever in levers)
        {
            lever.state.OnValueChanged -= OnLeverActivate;
        }
    }
}
