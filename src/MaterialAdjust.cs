/*
 * Writes shader overrides from a serialized list to materials, using only the entries whose
 * videoQuality equals the current video quality setting. It runs once in Start and again on every
 * settings change event. Values go to the referenced Material objects themselves, so every
 * renderer using those materials is affected.
 */
using System;
using UnityEngine;

public class MaterialAdjust : MonoBehaviour
{
    [Serializable]
    public class Adjustment
    {
        public Material material;
        public byte videoQuality;
        public string parameter;
        public Type type;
        public float floatValue;
        public Color colorValue;

        public enum Type
        {
            Float,
            Color
        }
    }

    public Adjustment[] adjustments;

    private void Start()
    {
        // Applying before subscribing makes the current quality take effect immediately.
        OnSettingsChange(false);
        AppSettingsManager.Instance.onSettingsChange += OnSettingsChange;
    }

    private void OnDestroy()
    {
        AppSettingsManager.Instance.onSettingsChange -= OnSettingsChange;
    }

    private void OnSettingsChange(bool obj)
    {
        var q = AppSettingsManager.Instance.appSettings.video.quality;

        foreach (var adjust in adjustments)
        {
            // Entries for other qualities are skipped, not reset, so values from an earlier
            // quality remain unless a matching entry overwrites them.
            if (q == adjust.videoQuality)
            {
                if (adjust.type == Adjustment.Type.Float)
                {
                    adjust.material.SetFloat(adjust.parameter, adjust.floatValue);
                }
                else if (adjust.type == Adjustment.Type.Color)
                {
                    adjust.material.SetColor(adjust.parameter, adjust.colorValue);
                }
            }
        }
    }
}
