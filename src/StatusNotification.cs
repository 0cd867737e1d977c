/*
 * Shows a percentage popup that animates a number and a fill bar from the previous value to a new
 * one, then hides itself after a delay. ShowStatusNotification stores the target and plays the
 * Animator clip. UpdateNotification restarts the count tweens through UpdateText. When the count
 * tween finishes, a coroutine waits hideDelay seconds, shrinks the object and deactivates it, then
 * fires OnNotificationHide.
 */
using System.Collections;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System;

public class StatusNotification : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI valueText;
    [SerializeField] private Animator animator;
    [SerializeField] private Gradient colorGradient;
    [SerializeField] private Image fillBar;

    [SerializeField] private int hideDelay = 6;

    /// <summary>
    /// currentValue is what the tweens move and the text shows. prevValue and newValue are the
    /// start and end of each animation.
    /// </summary>
    private int prevValue;
    private int currentValue;
    private int newValue;

    private bool needUpdateValue;
    private Coroutine hideCoroutine;
    
    private Tween barFillTween;
    private Tween valueTween;

    public Action OnNotificationHide;

    private bool isHiding;
    
    private void FixedUpdate()
    {
        // The text is redrawn only between UpdateText and the start of the hide wait, so a
        // finished count is not rewritten.
        if (needUpdateValue) {
            valueText.text = currentValue + "%";
        }
    }

    public void ShowStatusNotification(int newValue) {
        prevValue = currentValue;
        this.newValue = newValue;
        animator.Play("Notification");
    }

    public void UpdateNotification(int newValue) {
        // Updates that arrive during the shrink-out are dropped, so the popup cannot restart while
        // it is disappearing.
        if(isHiding) return;
        
        prevValue = currentValue;
        this.newValue = newValue;

        // Cancels a pending hide so the new value gets its own full delay once its count finishes.
        if (hideCoroutine != null) {
            StopCoroutine(hideCoroutine);
        }
        
        barFillTween.Kill();
        valueTween.Kill();
        
        UpdateText();
        
    }

    public void UpdateText()
    {
        // Values are mapped to 0–1 for the fill amount and gradient. For example, 45 gives 0.45.
        float prev = (prevValue/100.0f);
        float now = (newValue/ 100.0f);
        
        // Value size setup
        valueTween =  DOTween.To(
            () => currentValue,
            val => currentValue = val,
            newValue,
            1f
        )
        .From(prevValue).SetLink(gameObject).OnComplete(() => {
            StartHideCoroutine();
        });

        // Value bar fill
        barFillTween = fillBar.DOFillAmount(now, 1f).From(prev).SetLink(gameObject);
    
        // Set color
        Color c = colorGradient.Evaluate(now);
        // The colour tween is not stored, so UpdateNotification does not kill it. A newer colour
        // tween is simply started on top.
        fillBar.DOColor(c, 1f);
        
        needUpdateValue = true;
    }

    private void StartHideCoroutine() {
        // StartCoroutine cannot run on an inactive object, so the hide is skipped if the popup has
        // already been turned off.
        if(gameObject.activeSelf) hideCoroutine = StartCoroutine(HideAfterDelay());
    }

    private IEnumerator HideAfterDelay() {
        needUpdateValue = false;
        yield return new WaitForSeconds(hideDelay);
        // Set only after the wait, so updates during the delay still reset the timer.
        isHiding = true;

        transform.DOScale(0, 1f).SetEase(Ease.InBack).OnComplete(Hide);
    }

    private void Hide() {
        // Listeners are notified before deactivation. isHiding is cleared afterwards, so the popup
        // accepts updates again once it is re-shown.
        OnNotificationHide?.Invoke();
        gameObject.SetActive(false);
        isHiding = false;
    }
}
