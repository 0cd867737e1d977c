/*
 * Applies video settings to the post-processing volume and plays a looping "drunk" distortion
 * effect. Awake applies the current settings, Start subscribes to later changes and OnDestroy
 * unsubscribes; SetDrunk drives chromatic aberration and lens distortion with tweens.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

public class GlobalVolumeSettings : MonoBehaviour
{
    public static GlobalVolumeSettings Instance;

    private Volume _volume;
    private ChromaticAberration chromaticAberration;
    private LensDistortion lensDistortion;

    private Tween caTween, distTween;

    void Awake()
    {
        Instance = this;
        _volume = GetComponent<Volume>();

        // Applied in Awake, before the subscription in Start, so the volume matches the settings
        // from the first frame.
        OnVideoApply(AppSettingsManager.Instance.appSettings.video);

        _volume.profile.TryGet(out chromaticAberration);
        _volume.profile.TryGet(out lensDistortion);
    }

    void Start()
    {
        AppSettingsManager.Instance.onVideoApply += OnVideoApply;
    }

    void OnDestroy()
    {
        AppSettingsManager.Instance.onVideoApply -= OnVideoApply;
    }

    private void OnVideoApply(AppSettings.Video video)
    {
        // Each effect is changed only if the profile contains it.
        if (_volume.profile.TryGet(out Bloom bloom)) bloom.active = video.bloom;
        if (_volume.profile.TryGet(out DepthOfField depthOfField)) depthOfField.active = video.depthOfField;
        if (_volume.profile.TryGet(out ColorAdjustments colorAdjustments)) colorAdjustments.postExposure.value = video.postExposure; 
    }

    /// <summary>
    /// On true, chromatic aberration swings between 0 and 1 over 3 seconds and lens distortion
    /// between 0 and -0.85 over 5 seconds, repeating without end; on false, both ease from their
    /// current values to 0 over 1 second.
    /// </summary>
    public void SetDrunk(bool newValue)
    {
        if (newValue)
        {
            // Killing the running tweens first keeps two tweens from writing the same intensity at
            // once.
            caTween.Kill();
            distTween.Kill();

            caTween = DOTween.To(() => chromaticAberration.intensity.value, v => chromaticAberration.intensity.value = v, 1, 3).From(0).SetLoops(-1, LoopType.Yoyo);
            distTween = DOTween.To(() => lensDistortion.intensity.value, v => lensDistortion.intensity.value = v, -0.85f, 5).From(0).SetLoops(-1, LoopType.Yoyo);
        }
        else
        {
            caTween.Kill();
            distTween.Kill();

            caTween = DOTween.To(() => chromaticAberration.intensity.value, v => chromaticAberration.intensity.value = v, 0, 1);
            distTween = DOTween.To(() => lensDistortion.intensity.value, v => lensDistortion.intensity.value = v, 0, 1);
        }
    }


}
