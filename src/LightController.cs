/*
 * Every time the object is enabled, fades its light from 0 up to the set intensity over half a
 * second. The OutBack ease overshoots slightly before settling.
 */
using UnityEngine;
using DG.Tweening;

public class LightController : MonoBehaviour
{
    [SerializeField]
    private Light lightComponent;
    [SerializeField]
    private float lightIntensity;

    private void OnEnable()
    {
        LightUp();
    }

    public void LightUp()
    {
        DOTween.To(() => lightComponent.intensity, x => lightComponent.intensity = x, lightIntensity, 0.5f)
            .From(0)
            .SetEase(Ease.OutBack)
            .SetLink(gameObject);
    }
}
