/*
 * Each activation fades the marker image from _maxOpacity to transparent over duration, then
 * deactivates the object so GetHitDir can reuse it.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class GetHitDirElement : MonoBehaviour
{
    [SerializeField] Image image;
    [SerializeField] float duration = 1f;
    float _maxOpacity = 0.9f;

    private void OnEnable()
    {
        image.DOFade(0f, duration).SetLink(gameObject).From(_maxOpacity, true).OnComplete(() => gameObject.SetActive(false));
    }


}
