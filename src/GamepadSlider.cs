/*
 * Adjusts a Slider from the gamepad while the slider is selected and the d-pad or left stick is
 * held left or right. A continuous slider moves at a rate that grows with hold time. A
 * whole-number slider steps at a fixed interval, with steps that grow with hold time. Releasing
 * resets both timers.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class GamepadSlider : MonoBehaviour, ISelectHandler, IEventSystemHandler, IDeselectHandler
{
    Slider _slider;
    bool _isSelected;
    float _stepPerSecond;
    float _stepTimer;
    float _holdTimer;

    void Awake()
    {
        _slider = GetComponent<Slider>();
        // The base rate covers the full range in 20 seconds; for example, a range of 0 to 1 gives
        // 0.05 per second.
        _stepPerSecond = (_slider.maxValue - _slider.minValue) / 20f; // по нулям из-за целых чисел (настройки видеорежима)
    }

    void OnEnable()
    {
        _isSelected = EventSystem.current.currentSelectedGameObject == gameObject;
    }

    void Update()
    {
        if (!AppSettingsManager.Instance.appSettings.input.disableGamepad)
        {
            if (_isSelected)
            {
                if (GetDpadLeft() || GetLSLeft())
                {
                    // Hold time drives the acceleration in both modes.
                    _holdTimer += Time.deltaTime;

                    float v = _slider.value;
                    if (_slider.wholeNumbers)
                    {
                        _stepTimer -= Time.deltaTime;
                        // _stepTimer starts at zero, so the first step happens on the first held
                        // frame and then one every 0.1 s.
                        if (_stepTimer <= 0f)
                        {
                            // Step size is 1 plus whole seconds held: after 2.3 s, each step is 3.
                            v -= 1 + Mathf.FloorToInt(_holdTimer);
                            
                            _stepTimer = _stepCd;
                        }
                    }
                    else
                    {
                        // The rate scales by 1 + hold * 5; with a range of 0 to 1, after 1 s held
                        // it is 0.05 * 6 = 0.3 per second.
                        v -= _stepPerSecond * (1f + _holdTimer * _stepAccMul) * Time.deltaTime;
                    }
                    // Clamped explicitly so that accelerated moves stop at the ends.
                    _slider.value = Mathf.Clamp(v, _slider.minValue, _slider.maxValue);
                }
                else if (GetDpadRight() || GetLSRight())
                {
                    _holdTimer += Time.deltaTime;

                    float v = _slider.value;
                    if (_slider.wholeNumbers)
                    {
                        _stepTimer -= Time.deltaTime;
                        if (_stepTimer <= 0f)
                        {
                            v += 1 + Mathf.FloorToInt(_holdTimer);
                            
                            _stepTimer = _stepCd;
                        }
                    }
                    else
                    {
                        v += _stepPerSecond * (1f + _holdTimer * _stepAccMul) * Time.deltaTime;
                    }
                    _slider.value = Mathf.Clamp(v, _slider.minValue, _slider.maxValue);
                }
                else
                {
                    // With neither direction held, the next press starts slow and steps at once.
                    _stepTimer = 0f;
                    _holdTimer = 0f;
                }
            }
        }
    }

    float _stepAccMul = 5f; // on hold
    float _stepCd = .1f;

    public void SetSelected(bool s)
    {
        if (s == _isSelected) return;
        
        _isSelected = s;
    }
    public void OnSelect(BaseEventData eventData)
    {
        SetSelected(true);
    }
    public void OnDeselect(BaseEventData eventData)
    {
        SetSelected(false);
        // Clears the step delay so the first step after reselecting is immediate.
        _stepTimer = 0f;
    }
    /// <summary>
    /// Unlike the toggle and dropdown helpers, these are level tests that return true on every
    /// frame the axis is past 0.5, which hold-to-repeat needs.
    /// </summary>
    public bool GetDpadLeft()
    {
        return Input.GetAxis("DpadHorizontal") < -.5f;
    }
    public bool GetDpadRight()
    {
        return Input.GetAxis("DpadHorizontal") > .5f;
    }
    public bool GetLSLeft()
    {
        return Input.GetAxis("LeftHorizontal") < -.5f;
    }
    public bool GetLSRight()
    {
        return Input.GetAxis("LeftHorizontal") > .5f;
    }
}
