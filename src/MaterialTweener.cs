/*
 * Makes a renderer's emission pulse. Start gives the renderer its own material copy, reads its
 * emission colour and tweens a multiplier of it from startIntensity to endIntensity over duration,
 * back and forth.
 */
using DG.Tweening;
using UnityEngine;

public class MaterialTweener : MonoBehaviour
{
    [SerializeField]
    private MeshRenderer meshRenderer;
    [SerializeField]
    private Color baseEmissionColor;

    [SerializeField]
    private float startIntensity = 1f;
    [SerializeField]
    private float endIntensity = 5f;
    [SerializeField]
    private float duration = 1f;

    void Start()
    {
        meshRenderer.material = new Material(meshRenderer.material);
        Material m = meshRenderer.material;
        baseEmissionColor = m.GetColor("_EmissionColor");
        // Emission is the base colour times the intensity; a base of (1, 0.5, 0) at intensity 5
        // gives (5, 2.5, 0).
        m.SetColor("_EmissionColor", baseEmissionColor * startIntensity);
        m.EnableKeyword("_EMISSION");
        DOTween.To(() => startIntensity, x =>
        {
            m.SetColor("_EmissionColor", baseEmissionColor * x);
        }, endIntensity, duration).SetLoops(-2, LoopType.Yoyo);
    }
}
