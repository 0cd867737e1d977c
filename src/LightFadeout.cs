/*
 * Fades a light, its emissive materials and optional flare sprites in and out based on the local
 * player's distance and the in-game hour. Once the local player exists, Update compares the hour
 * and distance with the previous frame's state. Only when that state changes does it start a
 * two-second DOTween fade, of the light intensity or of material emission. Each new fade kills the
 * running one and starts from the current value, so a reversal continues smoothly. Flares are
 * recomputed every frame. OnLocalPlayerSpawn has to run first, because it sets the starting state
 * and the camera the flares face.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class LightFadeout : MonoBehaviour
{
    /// <summary>
    /// The player counts as in range once closer than x (30) and counts as out only once farther
    /// than y (40). Between the two the previous state holds, so standing at 35 causes no flicker.
    /// </summary>
    private Vector2 minMaxDist = new Vector2(30f,40f);
    /// <summary>
    /// Flare alpha ramps from 0 at distance x (20) to 1 at y (30), so flares are hidden close up
    /// and fully visible beyond 30.
    /// </summary>
    private Vector2 _flareMinMaxDist = new Vector2(20f,30f);
    /// <summary>
    /// Emission value written for a normalized level of 1; normalized 0.5 writes 10.
    /// </summary>
    private float _maxEmission = 20f;
    [SerializeField] private GameObject[] _flares;
    [SerializeField] private Material[] _emissiveMaterials;
    [SerializeField] private bool _nightOnly;
    
    private static readonly int matEmissiveIntensity = Shader.PropertyToID("_EmissiveIntensity");
    
    private Light _light;
    
    /// <summary>
    /// Light intensity read in Awake; the fades express intensity as a fraction of this value.
    /// </summary>
    private float _defaultIntensity;
    private bool _hasLight;
    
    private bool _isPlayerInRange = false;
    /// <summary>
    /// The on/off decision that was last applied; SetLight is called only when the newly computed
    /// decision differs from it.
    /// </summary>
    private bool _isShouldBeLight = false;
    
    private bool _isNight;
    
    private Tween _lightTween;
    private bool _isLightOn = false;
    private bool _isSettingLight = false;
    
    
    private bool _hasFlares = false;
    private Material[] _flareMaterials;
    
    private Color _flareColor;
    
    private bool _hasEmissiveMaterials = false; 
    private bool _isSettingEmission = false;
    private Tweener _emissionTween;
    

    private Camera _cam;
    
    
    private void Awake()
    {
        if (TryGetComponent(out Light _l))
        {
            _light = _l;
            _defaultIntensity = _l.intensity;
            _hasLight = true;
        }
        else
        {
            // Without a Light the component disables itself, which stops Update.
            enabled = false;
        }
        
        
        if (_flares != null  && _flares.Length > 0)
        {
            var list = new List<Material>();
            
            foreach (var flare in _flares)
            {
                var r = flare.GetComponentInChildren<MeshRenderer>();
                list.Add(r.material);
                // This is overwritten on each pass, so every flare later gets the last flare's
                // color, with only alpha varied.
                _flareColor = r.material.color;
            }
            
            _flareMaterials = list.ToArray();
            _hasFlares = true;
        }
        
        _hasEmissiveMaterials = _emissiveMaterials != null && _emissiveMaterials.Length > 0;
    }

    private void Start()
    {
        PlayerManager.Instance.onLocalPlayerSpawn += OnLocalPlayerSpawn;
        if (PlayerManager.Instance.isLocalPlayerSpawned)
        {
            OnLocalPlayerSpawn();
        }
    }

    private void OnDestroy()
    {
        SetEmissionNormalized(0f);
        if (PlayerManager.Instance != null)
        {
            PlayerManager.Instance.onLocalPlayerSpawn -= OnLocalPlayerSpawn;
        }
    }

    private void Update()
    {
        if (!PlayerManager.Instance.isLocalPlayerSpawned)
        {
            return;
        }
        
        var wasNight = _isNight;
        
        // Night is hour 20 through hour 4 inclusive. Comparing with the previous frame means
        // OnNight runs only on the two transitions, not every frame.
        _isNight = DayNight.Instance.hours.Value <= 4 || DayNight.Instance.hours.Value >= 20;
        if (!wasNight && _isNight)
        {
            OnNight(true);
        }
        else if (wasNight && !_isNight)
        {
            OnNight(false);
        }
            
            
        // Straight-line distance in world units, the same unit the thresholds use.
        var sqrDist = Vector3.Distance(PlayerManager.Instance.localPlayerPosition, transform.position);
        
        if (!_isPlayerInRange && sqrDist < minMaxDist.x)
        {
            _isPlayerInRange = true;
        }
        else if (_isPlayerInRange && sqrDist > minMaxDist.y)
        {
            _isPlayerInRange = false;
        }
        
        // The light is wanted when the player is in range and either the light is not night-only
        // or it is night. For example, a night-only light at noon stays off even with the player
        // beside it.
        var isShouldBeLight = (_nightOnly && _isNight || !_nightOnly) && _isPlayerInRange;
            
        if (!_isShouldBeLight && isShouldBeLight )
        {
            SetLight(true);
            _isShouldBeLight = true;
        }
        else if (_isShouldBeLight && !isShouldBeLight )
        {
            SetLight(false);
            _isShouldBeLight = false;
        }
        
        if (_hasFlares)
        {
            // Flares are updated every frame because their alpha depends continuously on distance
            // and time. Each flare is turned to the camera's forward direction, which uses the
            // _cam set in OnLocalPlayerSpawn.
            FlaresAlphaUpd(sqrDist);
            foreach (var flare  in _flares)
            {
                flare.transform.rotation = Quaternion.LookRotation(_cam.transform.forward, Vector3.up);
            }
        }
    }

    private void OnLocalPlayerSpawn()
    {
        // Unsubscribing first means this setup runs only once, whether it is reached from Start or
        // from the event.
        PlayerManager.Instance.onLocalPlayerSpawn -= OnLocalPlayerSpawn;
        
        _isNight = DayNight.Instance.hours.Value <= 4 || DayNight.Instance.hours.Value >= 20;
        var dist = Vector3.Distance(PlayerMovement.Instance.transform.position, transform.position);
        
        // If the player is out of range, or a night-only light is in daytime, the light starts off
        // at zero intensity, so a later fade-in begins from 0. Otherwise the range flag is set,
        // and the next Update sees the decision change and calls SetLight(true).
        if (dist > minMaxDist.x || _nightOnly && !_isNight)
        {
            _light.enabled = false;
            _light.intensity = 0;
        }
        else
        {
            _isPlayerInRange = true;
        }
            
        
        _cam = Camera.main;

        if (_hasFlares)
        {
            FlaresAlphaUpd(dist);
            foreach (var flare  in _flares)
            {
                flare.transform.rotation = Quaternion.LookRotation(_cam.transform.forward, Vector3.up);
            }
        }

        if (_hasEmissiveMaterials)
        {
            SetEmissionNormalized(0);
        }


        // Update will see no transition now that _isNight is set here, so the night emission fade
        // has to be started explicitly.
        if (_isNight)
        {
            OnNight(true);
        }
    }
    

    private void SetLight(bool v)
    {
        // Killing the running tween prevents its OnComplete, so a half-finished fade-out cannot
        // switch the light off after a fade-in has begun.
        if (_isSettingLight)
        {
            _lightTween.Kill();
            _isSettingLight = false;
        }

        _isSettingLight = true;
        
        if (v)
        {
            // The light is enabled before the fade-in so the ramp is visible. The ramp goes from
            // the current fraction to 1; reversing at 0.4 runs from 0.4 rather than from 0.
            _light.enabled = true;
            _lightTween = DOVirtual.Float(GetCurrentLightIntensityNormalized(), 1f, 2f,
                x => SetLightIntensityNormalized(x)).OnComplete(() => _isSettingLight = false);
            
        }
        else
        {
            _lightTween = DOVirtual.Float(GetCurrentLightIntensityNormalized(), 0f, 2f,
                x => SetLightIntensityNormalized(x)).OnComplete(() =>
                {
                    // The light is switched off only once it reaches zero.
                    _light.enabled = false;
                    _isSettingLight = false;
                });
        }
    }
    
    private void SetFlaresAlpha(float v)
    {
        _flareColor.a = v;
        foreach (var m in _flareMaterials)
        {
            m.color = _flareColor;
        }
    }

    private void FlaresAlphaUpd(float dist)
    {
        // Distance term: at 25 units, (25 - 20) / 10 = 0.5, clamped to the range 0..1.
        var alpha =  Mathf.Clamp((dist - _flareMinMaxDist.x) / (_flareMinMaxDist.y - _flareMinMaxDist.x), 0f, 1f);
        
        var timeAlpha = 0f;
        // Time term: after 20 it rises (22 gives 0.5), before 4 it falls (1 gives 0.75), and from
        // 4 to 20 it is 0, which hides flares by day. The flare alpha is the product of both
        // terms.
        if (DayNight.Instance.dayTime > 20f)
        {
            timeAlpha = (DayNight.Instance.dayTime - 20) / 4f;
        }
        else if (DayNight.Instance.dayTime < 4f)
        {
            timeAlpha = (4 - DayNight.Instance.dayTime) / 4f;
        }
        SetFlaresAlpha(alpha * timeAlpha);
    }
    
    private void SetLightIntensityNormalized(float v)
    {
        _light.intensity = v * _defaultIntensity;
    }

    private float GetCurrentLightIntensityNormalized()
    {
        return _light.intensity / _defaultIntensity;
    }

    private void SetEmissionNormalized(float v)
    {
        foreach (var m in _emissiveMaterials)
        {
            m.SetFloat(matEmissiveIntensity, v * _maxEmission);
        }
    }
    
    
    private float GetCurrentEmissionNormalized()
    {
        if (_hasEmissiveMaterials)
        {
            // Only the first material is read as the current level, so the fades treat all
            // emissive materials as holding the same value.
            return _emissiveMaterials[0].GetFloat(matEmissiveIntensity) / _maxEmission;
        }
        
        return 0;
    }
    
    private void OnNight(bool v)
    {
        if (_isSettingEmission)
        {
            _emissionTween.Kill();
            _isSettingEmission = false;
        }

        _isSettingEmission = true;
        
        if (v)
        {
            _emissionTween = DOVirtual.Float(GetCurrentEmissionNormalized(), 1f, 2f,
                x => SetEmissionNormalized(x)).OnComplete(() => _isSettingEmission = false); 
        }
        else
        {
            _emissionTween = DOVirtual.Float(GetCurrentEmissionNormalized(), 0f, 2f,
                x => SetEmissionNormalized(x)).OnComplete(() =>
            {
                _isSettingEmission = false;
            }); 
        }
    }
}
