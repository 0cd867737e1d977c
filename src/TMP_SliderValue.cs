/*
 * Mirrors a slider's value into a text label, on enable and on every change.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class TMP_SliderValue : MonoBehaviour
{
    [SerializeField] private Slider _slider;
    [SerializeField] private TextMeshProUGUI _tmp;

    void Awake()
    {
        _slider.onValueChanged.AddListener(a => OnSliderValueChanged());
    }

    void OnDestroy()
    {
        // Removes every listener on the slider, not only the one added in Awake.
        _slider.onValueChanged.RemoveAllListeners();
    }

    void OnEnable()
    {
        OnSliderValueChanged();
    }

    void OnSliderValueChanged()
    {
        // Whole-number sliders, and values within float tolerance of an integer, print plainly;
        // other values print with one decimal, for example 0.37 as "0.4".
        bool isInt = _slider.wholeNumbers || Mathf.Approximately(_slider.value % 1, 0);
        _tmp.text = isInt ? _slider.value.ToString() : _slider.value.ToString("n1");
    }
}
