/*
 * Runs a networked day–night cycle. Each instance moves a float hour-of-day clock forward every
 * frame, turns the sun from that hour, and derives light intensities, skybox shader vectors,
 * ambient colour, fog and post-processing values from it. Only the server wraps the clock past 24,
 * counts days and publishes the whole hour through network variables. Clients snap their clock to
 * each new hour, and every hour change can also rebake a reflection probe. Other code can pin or
 * restore the ambient colour through the public methods at the end.
 */
using System;
using DG.Tweening;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using Unity.Netcode;
using Random = UnityEngine.Random;
using Object = System.Object;

public class DayNight : NetworkBehaviour
{
    /// <summary>
    /// Singleton reference. Awake sets it and OnDestroy clears it; a second instance only logs an
    /// error and leaves the first one in place.
    /// </summary>
    public static DayNight Instance;
    private bool _debugLog;
    
    public enum LightState { Down, Up };

    public const float realSecondsInVirtualDay = 1440f;
    /// <summary>
    /// 24 / 1440 gives 1/60 game hour per real second, so one game hour lasts one real minute and a
    /// full day lasts 24 real minutes.
    /// </summary>
    public const float dayTimeSpeed = 24 / realSecondsInVirtualDay; // Игровых часов за одну реальную секунду

    [Header("Time")]
    public float dayTime;
    [HideInInspector]
    public NetworkVariable<uint> day = new NetworkVariable<uint>();
    [HideInInspector]
    public NetworkVariable<byte> hours = new NetworkVariable<byte>();
    /// <summary>
    /// Local display value, not networked: for example, dayTime 13.75 gives 45.
    /// </summary>
    public byte minutes;

    [SerializeField] private Light sunLight;
    [Header("Sun")]
    [SerializeField] private float sunMaximumLightIntensity = 2f;
    /// <summary>
    /// Dot of straight down with the light's forward: 1 when the light points straight down, 0 at
    /// the horizon, negative below it.
    /// </summary>
    private float sunLightAngle;
    private LightState sunState;

    [SerializeField] private Light moonLight;
    [Header("Moon")]
    [SerializeField] private float moonMaximumLightIntensity = 2f;
    private float moonLightAngle;
    private LightState moonState;

    /// <summary>
    /// Shader property IDs are looked up once and reused in UpdateSkyboxShader.
    /// </summary>
    private static int moonDirection = Shader.PropertyToID("_MoonDirection");
    private static int sunDirection = Shader.PropertyToID("_SunDirection");
    
    [Space] [SerializeField]
    private ReflectionProbe reflectionProbe;
    
    [SerializeField] private Volume globalVolume;
    [SerializeField] private Volume darkForestVolume;
    [SerializeField] private Gradient fogGradient;
    [SerializeField] private AnimationCurve whiteBalanceCurve;
    [SerializeField] private AnimationCurve fogIntensityCurve;
    [SerializeField] private AnimationCurve intensityCurve;
    [SerializeField] private Vector4 midtoneDay;
    [SerializeField] private Vector4 midtoneNight;
    private WhiteBalance whiteBalance;
    private WhiteBalance whiteBalanceForest;
    private ShadowsMidtonesHighlights shadowsMidtones;
    private ShadowsMidtonesHighlights shadowsMidtonesForest;

    public bool canChangeFogByTime = false;
    public bool canChangeEnvLightColorByTime = false;
    public Color dayEnvLightColor = Color.grey;
    public Color nightEnvLightColor = new Color(0.25f, 0.25f, 0.25f);

    private void Awake()
    {
        _debugLog = !DebugLog.Instance.logNothing
                    && (DebugLog.Instance.logAll || DebugLog.Instance.dayNight);
        if (_debugLog)
        {
            Debug.Log($"DayNight.Awake");
        }

        if (Instance != null)
        {
            Debug.LogError("Instance duplicate");
            return;
        }
        Instance = this;
    }

    private void Start()
    {
        if (SaveManager.Instance != null && SaveManager.Instance.isLoadingGame)
        {
            // Saved seconds become hours, e.g. 45000 / 3600 = 12.5, so a loaded game resumes at
            // half past noon.
            dayTime = (float)SaveManager.Instance.saveData.dayTimeSeconds / 3600;
        }
        // Update calls Override on all four fields every frame without null checks, so both volume
        // profiles are expected to contain these overrides.
        globalVolume.profile.TryGet(out whiteBalance);
        globalVolume.profile.TryGet(out shadowsMidtones);
        darkForestVolume.profile.TryGet(out whiteBalanceForest);
        darkForestVolume.profile.TryGet(out shadowsMidtonesForest);

        if (!canChangeEnvLightColorByTime)
        {
            return;
        }
        
        // Sets the ambient colour once at start. During dawn, e.g. dayTime 4, t is 0.5, so the
        // colour is halfway from night to day.
        if (dayTime is > 3 and < 5)
        {
            float t = (dayTime - 3) / 2;
            RenderSettings.ambientLight = Color.Lerp(nightEnvLightColor, dayEnvLightColor, t);
        }
        else if (dayTime is > 19 and < 21)
        {
            float t = (dayTime - 19) / 2;
            RenderSettings.ambientLight = Color.Lerp(nightEnvLightColor, dayEnvLightColor, t);
        }
        else if (dayTime is >= 5 and <= 19)
        {
            RenderSettings.ambientLight = dayEnvLightColor;
        }
        else
        {
            RenderSettings.ambientLight = nightEnvLightColor;
        }
    }

    private void OnEnable()
    {
        // Angles are read from the current transforms so the up/down state matches the scene
        // before the first RotateSun runs.
        UpdateLightAngle();
        SetInitialLightState();
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        Instance = null;
    }

    public override void OnNetworkSpawn()
    {
        base.OnNetworkSpawn();
        // The immediate SyncTime call puts a joining client on the server's current hour without
        // waiting for the next change.
        hours.OnValueChanged += SyncTime;
        hours.OnValueChanged += RebakeReflectionProbe;
        SyncTime(hours.Value, hours.Value);
        BakeReflectionProbeOnStart();
    }

    private void Update()
    {
        dayTime += dayTimeSpeed * Time.deltaTime;

        // Used only to split off minutes; the networked hours value is written in FixedUpdate.
        byte newHours = (byte)Mathf.FloorToInt(dayTime);
        minutes = (byte)Mathf.FloorToInt((dayTime - newHours) * 60);

        // Order matters: the angle must be read after this frame's rotation, and the state must be
        // set before the intensity setters read it.
        RotateSun();
        UpdateLightAngle();
        SetLightState();

        SetSunLightIntensity();
        SetMoonLightIntensity();
        UpdateSkyboxShader();

        if (canChangeEnvLightColorByTime)
        {
            UpdEnvLightColorAS();
        }
        
        if (canChangeFogByTime)
        {
            // dayTime / 24 maps the day onto curve time 0..1, so 18:00 evaluates the curves at
            // 0.75.
            RenderSettings.fogColor = fogGradient.Evaluate(dayTime / 24);
            RenderSettings.fogDensity = fogIntensityCurve.Evaluate(dayTime / 24);
        }
        
        RenderSettings.ambientIntensity = intensityCurve.Evaluate(dayTime / 24);

        whiteBalance.temperature.Override(whiteBalanceCurve.Evaluate(dayTime / 24));
        whiteBalanceForest.temperature.Override(whiteBalanceCurve.Evaluate(dayTime / 24));

        if (dayTime <= 12)
        {
            shadowsMidtones.shadows.Override(Vector4.Lerp(midtoneNight, midtoneDay, (dayTime / 24)));
        }
        else
        {
            shadowsMidtones.shadows.Override(Vector4.Lerp(midtoneDay, midtoneNight, (dayTime / 24)));
        }
    }

    private void FixedUpdate()
    {
        if (!IsServer)
        {
            return;
        }

        // A loop, so large jumps are handled: AddTime(50) at 10:00 gives 60, then 36, then 12,
        // adding two days and raising two day events.
        while (dayTime > 24)
        {
            dayTime -= 24;
            day.Value++;
            
            Game.Instance.InvokeGameEvent(GameEvent.Time, 1, (int)day.Value);
        }

        var newHours = (byte)Mathf.FloorToInt(dayTime);
        // Writing only on change makes OnValueChanged fire once per game hour, which drives
        // SyncTime and the probe rebakes.
        if (newHours != hours.Value)
        {
            hours.Value = newHours;
            
            Game.Instance.InvokeGameEvent(GameEvent.Time, 2, newHours);
        }
    }

    public float GetFogDensityByTime()
    {
        return fogIntensityCurve.Evaluate(dayTime / 24);
    }

    private void UpdateLightAngle()
    {
        sunLightAngle = Vector3.Dot(Vector3.down, sunLight.transform.forward);
        moonLightAngle = Vector3.Dot(Vector3.down, moonLight.transform.forward);
    }

    private void SetInitialLightState()
    {
        // The sun counts as up unless its light comes from below the horizon; the moon always
        // takes the opposite state.
        sunState = LightState.Up;
        moonState = LightState.Down;
        if (sunLightAngle < 0)
        {
            sunState = LightState.Down;
            moonState = LightState.Up;
        }
    }

    private void RotateSun()
    {
        if (!Application.isPlaying)
        {
            return;
        }

        float degreeIteration = dayTime % 24; // Ищем наше положение в сутках. Сколько часов прошло в текущем дне?
        
        const int maxSunHeight = 12; // В 12 часов Солнце достигает максимальной высоты
        // Worked values: 6h gives 0.5, 12h gives 1, and 18h gives 1.5.
        float distFromMaxHeight = degreeIteration / maxSunHeight; // Ищем, какую часть выбранная итерация составляет от максимальной высоты
        float distWithScale = distFromMaxHeight - 1; // Откатываем систему координат, чтобы знать, на какую высоту восходит/закатывается Солнце
        float sinOfSunHeight = MathF.Asin(distWithScale); // Ищем арксинус - угол, на который должно будет повернуться Солнце
        // 360 / PI is twice the radian-to-degree factor, so pitch sweeps from -90 to 270 over the
        // day: 0h gives -90, 6h gives 30, 12h gives 90 (straight down), and 18h gives 150.
        float alpha = sinOfSunHeight * 360 / MathF.PI + 90; // Переводим радианы в градусы, чтобы изначально солнце светило над нами, а не с горизонта

        sunLight.transform.localRotation = Quaternion.Euler(alpha, 170, 0);
        
        // Достигается желаемый результат, когда норма высот составляет 1, а рассстояние берётся по абсолютному значению (то есть -1 и 1 равноценны по дистанции в системе координат Солнца)
    }

    private void SetLightState()
    {
        // The state flips only when the angle's sign changes, so an angle of exactly 0 keeps the
        // previous state.
        if (sunLightAngle > 0 && sunState == LightState.Down)
        {
            sunState = LightState.Up;
            moonState = LightState.Down;
        }
        if (sunLightAngle < 0 && sunState == LightState.Up)
        {
            sunState = LightState.Down;
            moonState = LightState.Up;
        }
    }

    private void SetSunLightIntensity()
    {
        if (sunState == LightState.Down)
        {
            sunLight.intensity = 0;
        }
        else
        {
            float coeff = Mathf.Clamp01(sunLightAngle);
            // Ease-out curve: an angle of 0.5 gives 1 - 0.25 = 0.75, which with the default
            // maximum of 2 gives intensity 1.5.
            coeff = 1 - Mathf.Pow(1 - coeff, 2);
            sunLight.intensity = coeff * sunMaximumLightIntensity;
        }
    }
    private void SetMoonLightIntensity()
    {
        if (moonState == LightState.Down)
        {
            moonLight.intensity = 0;
        }
        else
        {
            // Same easing as the sun, applied only while the sun is below the horizon.
            float coeff = Mathf.Clamp01(moonLightAngle);
            coeff = 1 - Mathf.Pow(1 - coeff, 2);
            moonLight.intensity = coeff * moonMaximumLightIntensity;
        }
    }

    private void SyncTime(byte oldHours, byte newHours)
    {
        // Clients snap to the whole hour the server sends, dropping minutes; between server hour
        // changes each machine advances dayTime locally in Update. The server keeps its own minutes.
        if (IsServer) return;
        dayTime = newHours;
    }

    /// <summary>
    /// Перезапекает отражения окружения
    /// </summary>
    private void RebakeReflectionProbe(byte oldHours, byte newHours)
    {
        if (_debugLog)
        {
            Debug.Log($"DayNight.RebakeReflectionProbe");
        }
        if (reflectionProbe == null)
        {
            return;
        }

        // Каждые 4 часа игрового времени (4 реальные минуты): в 2, 6, 10, 14, 18 и 22 часа
        // перерендериваем отражения окружения
        if ((newHours + 2) % 4 == 0)
        {
            reflectionProbe.RenderProbe();
        }
    }

    private void BakeReflectionProbeOnStart()
    {
        if (_debugLog)
        {
            Debug.Log($"DayNight.BakeReflectionProbeOnStart");
        }
        if (reflectionProbe != null)
        {
            // One bake at spawn, so reflections exist before the first hour that triggers a
            // rebake.
            reflectionProbe.RenderProbe();
        }
    }

    private void UpdateSkyboxShader()
    {
        // Directions are negated so the shaders get vectors pointing toward each light.
        Shader.SetGlobalMatrix("_MainLightMatrix", sunLight.transform.localToWorldMatrix);
        Shader.SetGlobalVector(sunDirection, -sunLight.transform.forward);
        Shader.SetGlobalVector(moonDirection, -moonLight.transform.forward);
    }

    public void AddTime(float t)
    {
        // Adds game hours. On the server, FixedUpdate then wraps the clock and raises the day and
        // hour events; on a client the change lasts only until the next hour sync.
        dayTime += t;
    }

    public override void OnNetworkDespawn()
    {
        base.OnNetworkDespawn();
        hours.OnValueChanged -= SyncTime;
    }
    
    private void UpdEnvLightColorAS()
    {
        // Dawn runs from 3 to 5 (night to day) and dusk from 19 to 21 (day to night); e.g. at
        // 20:00 t is 0.5.
        if (dayTime is > 3 and < 5)
        {
            float t = (dayTime - 3) / 2;
            RenderSettings.ambientLight = Color.Lerp(nightEnvLightColor, dayEnvLightColor, t);
        }
        else if (dayTime is > 19 and < 21)
        {
            float t = (dayTime - 19) / 2;
            RenderSettings.ambientLight = Color.Lerp(dayEnvLightColor, nightEnvLightColor, t);
        }
        else if (dayTime is > 5 and < 19)
        {
            RenderSettings.ambientLight = dayEnvLightColor;
        }
        else
        {
            RenderSettings.ambientLight = nightEnvLightColor;
        }
    }

    private Color GetEnvLightColorByTime(float daytime)
    {
        // Uses the same bands as UpdEnvLightColorAS but returns the colour instead of applying it,
        // starting from the night colour.
        Color newColor = nightEnvLightColor;
        if (dayTime is > 3 and < 5)
        {
            float t = (dayTime - 3) / 2;
            newColor = Color.Lerp(nightEnvLightColor, dayEnvLightColor, t);
        }
        else if (dayTime is > 19 and < 21)
        {
            float t = (dayTime - 19) / 2;
            newColor = Color.Lerp(dayEnvLightColor, nightEnvLightColor, t);
        }
        else if (dayTime is > 5 and < 19)
        {
            newColor = dayEnvLightColor;
        }
        return newColor;
    }

    private void UpdEnvLightColorLinear()
    {
        // Changes the ambient colour only inside the 5–7 and 17–19 windows and leaves it as it is
        // at other times.
        if (dayTime is > 5 and < 7)
        {
            float t = (dayTime - 5) / 2;
            RenderSettings.ambientLight = Color.Lerp(nightEnvLightColor, dayEnvLightColor, t);
        }
        else if (dayTime is > 17 and < 19)
        {
            float t = (dayTime - 17) / 2;
            RenderSettings.ambientLight = Color.Lerp(dayEnvLightColor, nightEnvLightColor, t);
        }
    }

    public void SetStaticEnvLightColor(Color c, float duration = 0)
    {
        // A zero duration applies the colour at once; otherwise DOTween animates the ambient
        // colour from its current value to c through the getter and setter.
        if (Mathf.Approximately(duration, 0))
        {
            RenderSettings.ambientLight = c;
        }
        else
        {
            DOTween.To(() => RenderSettings.ambientLight, x => RenderSettings.ambientLight = x, c, duration);
        }
        
        // Clearing the flag stops Update from overwriting the pinned colour each frame.
        canChangeEnvLightColorByTime = false;
    }

    public void ResetEnvLightColor(float duration = 0)
    {
        // The target colour is fixed when the call is made, even though the clock keeps moving
        // during a tween.
        Color envColor = GetEnvLightColorByTime(dayTime);
        if (Mathf.Approximately(duration, 0))
        {
            RenderSettings.ambientLight = envColor;
            canChangeEnvLightColorByTime = true;
        }
        else
        {
            // The flag stays false until the tween completes, so Update does not fight the tween;
            // afterwards Update takes over using the current hour.
            DOTween.To(() => RenderSettings.ambientLight, x => RenderSettings.ambientLight = x, envColor, duration)
                .OnComplete(() =>
                {
                    canChangeEnvLightColorByTime = true;
                });
        }
    }
}
