/*
 * Drives the first-person camera's local motion. Each frame it adds a walking head-bob and, while
 * drunk, a swaying rotation, both scaled by the horizontal speed read from the parent
 * PlayerMovement, then publishes the camera's world position to PlayerManager. DOTween shakes turn
 * the bob off when they start and turn it back on when they complete. SetTransform and
 * UnsetTransform glide the camera over one second to another transform or back to its parent,
 * suspending the bob meanwhile. LateUpdate can override rotation to face a target, and the field
 * of view follows the video settings event.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class PlayerCamera : MonoBehaviour
{
    /// <summary>
    /// Singleton assigned in Awake; a second instance logs errors and leaves Instance pointing at
    /// the first one.
    /// </summary>
    public static PlayerCamera Instance;

    public bool enableBob = true;
    public float walkingBobbingSpeed = 14f;
    public float bobbingAmount = 0.005f;

    [SerializeField] float damageShakeStrength = 10f;
    [SerializeField] float shakeStrength = 0.5f;
    [SerializeField] float musketShootShakeStrength = 0.05f;

    [SerializeField] float drunkBobbingSpeed = 1f;
    /// <summary>
    /// Per-second drop of drunkBobbingAmount while walking drunk; SetDrunk derives it so the sway
    /// reaches zero after a given time.
    /// </summary>
    float drunkBobbingAmountDecreaseSpeed = 0.1f;
    /// <summary>
    /// Current sway amplitude: degrees per unit of horizontal speed, fed to Quaternion.Euler in
    /// DrunkBob.
    /// </summary>
    float drunkBobbingAmount = 2f;
    [SerializeField] float drunkMulH = 2f;

    bool _debugLog;
    Camera _cam;
    PlayerMovement _playerMovement;
    Transform _parent;

    public bool haveTarget;
    public Transform target;

    /// <summary>
    /// Resting local height captured in Awake; Bob oscillates around it and eases back to it when
    /// idle.
    /// </summary>
    private float defaultPosY;
    private float timer = 0;

    private bool _enableLookAt;
    public Transform lookAtTransform;

    private Tween shakeTween;

    bool isDrunk, wasDrunk;
    float drunkTimer;

    Coroutine _smoothRoutine;
    bool _smoothing;
    /// <summary>
    /// Holds enableBob from the first of overlapping Smooth runs, so a restarted glide does not
    /// capture the false the previous run set.
    /// </summary>
    bool _bobBeforeSmooth;

    void Awake()
    {
        _debugLog = !DebugLog.Instance.logNothing && (DebugLog.Instance.logAll || DebugLog.Instance.playerCamera);

        if (Instance != null)
        {
            Debug.LogError("PlayerCamera");
            Debug.LogError("Instance duplicate");
            return;
        }

        Instance = this;
        _parent = transform.parent;
        _playerMovement = GetComponentInParent<PlayerMovement>();
        _cam = GetComponent<Camera>();
        defaultPosY = transform.localPosition.y;
    }

    private void Start()
    {
        AppSettingsManager.Instance.onVideoApply += OnVideoApply;
        // Applied once at start so the field of view matches the current settings before any later
        // apply event arrives.
        OnVideoApply(AppSettingsManager.Instance.appSettings.video);
    }

    private void OnDestroy()
    {
        AppSettingsManager.Instance.onVideoApply -= OnVideoApply;
    }

    private void Update()
    {
        if (enableBob)
        {
            Bob();
        }

        if (isDrunk)
        {
            DrunkBob();
        }

        // Published after Bob and DrunkBob have moved the transform, so readers get this frame's
        // final position.
        PlayerManager.Instance.localPlayerCameraPosition = transform.position;
    }

    void LateUpdate()
    {
        if (_enableLookAt)
        {
            // LateUpdate runs after Update, so this rotation replaces any drunk sway applied this
            // frame.
            transform.LookAt(lookAtTransform);
        }
    }

    void OnVideoApply(AppSettings.Video video)
    {
        _cam.fieldOfView = video.fov;
    }

    public void DoShakeOnDamage(int damage)
    {
        // Scales the punch by damage: 25 gives 0.5, so a 5 degree tilt over 0.25 s; 5 clamps up to
        // 0.2 and 100 clamps down to 1.
        float mul = Mathf.Clamp(damage / 50f, 0.2f, 1f);

        enableBob = false;
        // Finishing the previous tween snaps it to its end values so a new shake starts from a
        // settled transform.
        if (shakeTween != null) shakeTween.Complete();
        // Random.Range with int arguments excludes the maximum, so the roll factor is an integer
        // from -3 to 2 before scaling.
        shakeTween = transform.DOPunchRotation(new Vector3(damageShakeStrength * mul, 0, Random.Range(-3, 3) * mul), 0.5f * mul, 10, 1).SetLink(gameObject).SetEase(Ease.OutBack).From(true).OnComplete(() => enableBob = true);
    }

    public void DoShake()
    {
        enableBob = false;
        if (shakeTween != null) shakeTween.Complete();
        shakeTween = transform.DOShakePosition(0.6f, shakeStrength, 15, 100f, false, true, ShakeRandomnessMode.Harmonic).SetLink(gameObject).From(true).OnComplete(() => enableBob = true);
    }

    public void DoShake(float duration, float strength)
    {
        enableBob = false;
        if (shakeTween != null) shakeTween.Complete();
        shakeTween = transform.DOShakePosition(duration, strength, 15, 100f, false, true, ShakeRandomnessMode.Harmonic).SetLink(gameObject).From(true).OnComplete(() => enableBob = true);
    }

    /// <summary>
    /// Vertical offset is a sine wave whose amplitude grows with horizontal speed: at speed 4 with
    /// bobbingAmount 0.005 it swings ±0.02 units, and timer advances 14 radians per second, about
    /// 2.2 cycles. When idle, timer resets so the next step starts at zero offset, while the height
    /// eases back to defaultPosY.
    /// </summary>
    void Bob()
    {
        var velocity = _playerMovement.characterVelocity;
        // Ignore vertical movement.
        velocity.y = 0f;
        if (velocity.magnitude > 0.1f)
        {
            timer += Time.deltaTime * walkingBobbingSpeed;
            transform.localPosition = new Vector3(transform.localPosition.x, defaultPosY + Mathf.Sin(timer) * bobbingAmount * velocity.magnitude, transform.localPosition.z);
        }
        else
        {
            timer = 0;
            transform.localPosition = new Vector3(transform.localPosition.x, Mathf.Lerp(transform.localPosition.y, defaultPosY, Time.deltaTime * walkingBobbingSpeed), transform.localPosition.z);
        }
    }

    /// <summary>
    /// Pitch oscillates at twice the yaw frequency, and yaw is additionally multiplied by
    /// drunkMulH. The amplitude decays only while moving; reaching zero clears isDrunk, which stops
    /// Update from calling this method.
    /// </summary>
    void DrunkBob()
    {
        Vector3 velocity = _playerMovement.characterVelocity;
        // Ignore vertical movement.
        velocity.y = 0f;

        drunkTimer += Time.deltaTime * drunkBobbingSpeed;
        if (velocity.magnitude > 0.1f)
        {
            Vector3 angle = transform.localRotation.eulerAngles;
            if (isDrunk)
            {
                drunkBobbingAmount -= drunkBobbingAmountDecreaseSpeed * Time.deltaTime;
                if (drunkBobbingAmount < 0f)
                {
                    drunkBobbingAmount = 0;
                    isDrunk = false;
                }

                // Example: amount 2 at speed 3 gives pitch ±6 degrees and, with drunkMulH 2, yaw
                // ±12 degrees.
                float angleZ = Mathf.Sin(drunkTimer * 2) * drunkBobbingAmount * velocity.magnitude;
                float angleY = Mathf.Sin(drunkTimer) * drunkBobbingAmount * velocity.magnitude * drunkMulH;
                transform.localRotation = Quaternion.Euler(angleZ, angleY, 0f);
            }
            else
            {
                if (wasDrunk)
                {
                    transform.localRotation = Quaternion.identity;
                }
            }

            wasDrunk = isDrunk;
        }
        else
        {
            drunkTimer = 0;
            // Standing still zeroes pitch and roll at once but lets yaw drift back toward 0
            // gradually.
            Vector3 ang = new Vector3(0, Mathf.LerpAngle(transform.localRotation.eulerAngles.y, 0f, Time.deltaTime), 0f);
            transform.localRotation = Quaternion.Euler(ang);
        }
    }

    public void SetTransform(Transform t)
    {
        // Stopping the running glide keeps a single coroutine writing the transform.
        if (_smoothRoutine != null) StopCoroutine(_smoothRoutine);
        _smoothRoutine = StartCoroutine(Smooth(t));
    }

    public void UnsetTransform()
    {
        if (_smoothRoutine != null) StopCoroutine(_smoothRoutine);
        _smoothRoutine = StartCoroutine(Smooth(_parent));
    }

    public void ResetTransform()
    {
        transform.localPosition = Vector3.zero;
        transform.localRotation = Quaternion.identity;
    }

    /// <summary>
    /// Interpolates world pose from where the camera was when called toward t's current pose each
    /// frame, so a moving target is followed. At 0.5 s of a 1 s glide the camera sits halfway. The
    /// loop ends by snapping exactly to t.
    /// </summary>
    IEnumerator Smooth(Transform t, float time = 1f)
    {
        if (!_smoothing) _bobBeforeSmooth = enableBob;
        _smoothing = true;
        enableBob = false;

        float smoothTime = 0.0f;
        Vector3 strartPos = transform.position;
        Quaternion startRot = transform.rotation;

        if (_debugLog)
        {
            Debug.Log($"PlayerCamera.Smooth begin {transform.position}=={strartPos}, {transform.position}");
        }

        while (smoothTime < time)
        {
            transform.position = Vector3.Lerp(strartPos, t.position, smoothTime / time);
            transform.rotation = Quaternion.Lerp(startRot, t.rotation, smoothTime / time);
            smoothTime += Time.deltaTime;
            yield return null;
        }

        transform.position = t.position;
        transform.rotation = t.rotation;

        // When gliding home to the parent, the local offset is zeroed so the camera sits exactly
        // on the parent again.
        if (t.gameObject.GetInstanceID() == _parent.gameObject.GetInstanceID())
        {
            if (_debugLog)
            {
                Debug.Log($"- reset");
            }
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
        }

        enableBob = _bobBeforeSmooth;
        _smoothing = false;

        if (_debugLog)
        {
            Debug.Log($"PlayerCamera.Smooth end {strartPos}, {transform.position}=={transform.position}");
        }
    }

    public void SetLookAt(Transform t)
    {
        lookAtTransform = t;
        _enableLookAt = true;
    }

    public void SetLookAt()
    {
        _enableLookAt = false;
        transform.localRotation = Quaternion.identity;
    }

    public void SetDrunk(float val, float time)
    {
        isDrunk = true;
        drunkBobbingAmount = val;
        // Example: val 2 and time 10 give a decrease of 0.2 per second, so the sway fades over 10
        // seconds of walking.
        drunkBobbingAmountDecreaseSpeed = val / time;
    }

    /// <summary>
    /// Sobering: the sway that is left fades out over time seconds of walking.
    /// </summary>
    public void SetDrunk(float time)
    {
        // Example: 1.5 remaining with time 5 sets a decrease of 0.3 per second.
        drunkBobbingAmountDecreaseSpeed = drunkBobbingAmount / time;
    }
}
