/*
 * Shows a floating health-change number. Initialize sets a signed, coloured value. OnEnable scales
 * the popup in from 0.1 and lifts it to startFlyHeight, then HideItem drifts it to endFlyHeight
 * and destroys it, fading the text after fadeDuration. With defaults, the text fades between 1.3 s
 * and 2.3 s and the object is destroyed at 3.3 s.
 */
using DG.Tweening;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class HealthDamagePopup : MonoBehaviour
{
    [SerializeField] RectTransform rectTransform;
    [SerializeField] TextMeshProUGUI valueText;
    [SerializeField] float startAnimationTime = 0.3f;
    [SerializeField] float endAnimationTime = 3f;
    [SerializeField] float fadeDuration = 1f;
    [SerializeField] Color positiveValueColor;
    [SerializeField] Color negativeValueColor;
    [SerializeField] float startFlyHeight = 50f;
    [SerializeField] float endFlyHeight = 150f;
    private void OnEnable()
    {
        ShowItem();
    }

    /// <summary>
    /// Negative values show a minus and their magnitude in the negative colour; zero and positive
    /// values show a plus, so 0 displays as +0.
    /// </summary>
    public void Initialize(int value)
    {
        if (value < 0)
        {
            valueText.text = "-" + Mathf.Abs(value).ToString();
            valueText.color = negativeValueColor;
        }
        else
        {
            valueText.text = "+" + value.ToString();
            valueText.color = positiveValueColor;
        }
    }

    private void ShowItem()
    {
        // SetLink ties each tween to this object, so the tweens are killed if it is destroyed
        // early.
        rectTransform.DOScale(1f, startAnimationTime).SetEase(Ease.OutBack).From(0.1f, true).SetLink(gameObject);
        rectTransform.DOLocalMoveY(startFlyHeight, startAnimationTime).SetLink(gameObject).OnComplete(() => StartCoroutine(HideItem()));
    }

    private IEnumerator HideItem()
    {
        rectTransform.DOLocalMoveY(endFlyHeight, endAnimationTime).SetLink(gameObject).OnComplete(() => Destroy(gameObject));
        // The fade starts fadeDuration into the drift and runs alongside the rest of the move.
        yield return new WaitForSeconds(fadeDuration);
        valueText.DOFade(0f, fadeDuration).SetLink(gameObject);
    }
}
