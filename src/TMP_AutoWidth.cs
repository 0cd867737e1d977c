/*
 * Resizes its RectTransform to fit a TextMeshPro text's preferred size plus _addSize, keeping the
 * current height when _keepHeight is set. It resizes on each enable, and after a locale change at
 * the end of that frame, so the new text is in place before it is measured. Without a text
 * component it resizes nothing but still listens for locale changes.
 */
using UnityEngine;
using UnityEngine.Localization.Settings;
using TMPro;

public class TMP_AutoWidth : MonoBehaviour
{
    private RectTransform _rt;
    [SerializeField] private TextMeshProUGUI _tmp;
    [SerializeField] private Vector2 _addSize;
    [SerializeField] private bool _keepHeight = true;
    private bool _hasTmp;

    private void Awake()
    {
        _rt = GetComponent<RectTransform>();
        // Uses the serialized text if one is assigned, else one on the same object.
        if (_tmp != null || TryGetComponent(out _tmp))
        {
            _hasTmp = true;
        }

        LocalizationSettings.SelectedLocaleChanged += OnSelectedLocaleChanged;
    }

    private void OnDestroy()
    {
        LocalizationSettings.SelectedLocaleChanged -= OnSelectedLocaleChanged;
    }

    void OnEnable()
    {
        if (_hasTmp)
        {
            // Example: preferred 120x30 plus _addSize 20x10 gives 140x40; with _keepHeight the
            // height stays at its current value instead of 40.
            Vector2 s = _tmp.GetPreferredValues() + _addSize;
            if (_keepHeight) s.y = _rt.sizeDelta.y;
            _rt.sizeDelta = s;
        }
    }

    private void OnSelectedLocaleChanged(UnityEngine.Localization.Locale obj)
    {
        // A coroutine cannot start on an inactive object; an inactive one is resized by OnEnable
        // when it next turns on.
        if (gameObject.activeInHierarchy)
            StartCoroutine(UpdC());
    }

    private System.Collections.IEnumerator UpdC()
    {
        yield return new WaitForEndOfFrame();
        if (_hasTmp)
        {
            Vector2 s = _tmp.GetPreferredValues() + _addSize;
            if (_keepHeight) s.y = _rt.sizeDelta.y;
            _rt.sizeDelta = s;
        }
    }
}
