/*
 * Runs a fishing minigame in which the player steers one rotating piece to stay within 15 degrees
 * of a randomly swinging fish piece. OnEnable locks the cursor, loads the difficulty chosen in
 * PlayerInventory and starts a coroutine that keeps rotating the fish. Each frame, Update turns
 * the player piece from mouse or gamepad input, then raises or drains HoldTime depending on
 * alignment. Reaching holdTimeToWin fires OnFishPullOut, and reaching zero fires OnFishBroke.
 * Either outcome calls CloseScreen, whose deactivation triggers OnDisable to stop the coroutine
 * and free the cursor.
 */
using System;
using UnityEngine;
using TMPro;
using DG.Tweening;
using System.Collections;


public class FishingUI : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so whichever instance awoke last is the one referenced.
    /// </summary>
    public static FishingUI Instance;

    public Action OnFishPullOut;
    public Action OnFishBroke;

    [System.Serializable]
    public class FishingDifficult
    {
        public string name;
        public int minAmplitude;
        public int maxAmplitude;
        public float minTime;
        public float maxTime;
        public int holdTime;
    }


    public FishingData fishingData;

    [SerializeField] private float playerPieceSensitivity = 7;
    [SerializeField] private Transform playerPiece;
    [SerializeField] private Transform fishPiece;
    [SerializeField, Space] private float initHoldTime = 2.5f;
    /// <summary>
    /// Overwritten from the current difficulty's holdTime on every enable, so the 7 only applies
    /// before the first InitializeDifficult.
    /// </summary>
    private float holdTimeToWin = 7f;
    [SerializeField, Space] private TextMeshProUGUI fillText;
    [SerializeField] private Gradient gradient;
    private Tween moveTween;


    public float HoldTime { get; private set; }

    /// <summary>
    /// The player piece's heading in radians; OnEnable does not reset it, so a new session starts
    /// from the last heading.
    /// </summary>
    private float angle;
    private float amplitude;
    private FishingData.FishingDifficulty _currentDifficulty;

    /// <summary>
    /// For a gamepad this keeps the last stick vector above the threshold, so the piece keeps
    /// turning after the stick returns to centre.
    /// </summary>
    Vector3 _input;


    void Awake()
    {
        Instance = this;
    }

    void OnEnable()
    {
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
        HoldTime = initHoldTime;
        _input = Vector3.zero;

        InitializeDifficult();

        StartCoroutine(ChangeFishMovementDirection());
    }

    private void OnDisable()
    {
        StopAllCoroutines();

        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }

    private void Update()
    {
        UpdatePlayerPiecePosition();
        UpdateFillProcess();

        UpdateFillText();
    }

    private void InitializeDifficult()
    {
        _currentDifficulty = fishingData.GetFishingDifficultyByIndex(PlayerInventory.Instance.lastFishingDifficulty);
        holdTimeToWin = _currentDifficulty.holdTime;
    }

    IEnumerator ChangeFishMovementDirection()
    {
        amplitude = UnityEngine.Random.Range(_currentDifficulty.minAmplitude, _currentDifficulty.maxAmplitude);
        float time = UnityEngine.Random.Range(_currentDifficulty.minTime, _currentDifficulty.maxTime);

        // This local angle is separate from the angle field; the target is absolute, the current z
        // plus a random amplitude.
        float angle = fishPiece.rotation.eulerAngles.z + amplitude;

        moveTween = fishPiece.DORotate(new Vector3(0, 0, angle), time).SetEase(Ease.InOutBack)
            .SetLink(fishPiece.gameObject);
        yield return new WaitForSeconds(time);
        // Waits on a fresh copy of itself, so the fish keeps changing direction until
        // StopAllCoroutines runs in OnDisable.
        yield return ChangeFishMovementDirection();
    }

    void UpdateFillProcess()
    {
        // DeltaAngle takes the shortest way round, e.g. player at 350 and fish at 5 gives 15,
        // which still counts as aligned.
        var anlge01 = Mathf.Abs(Mathf.DeltaAngle(playerPiece.transform.eulerAngles.z, fishPiece.eulerAngles.z));

        if (anlge01 <= 15)
        {
            HoldTime += Time.deltaTime;

            if (HoldTime >= holdTimeToWin)
            {
                OnFishPullOut?.Invoke();
                HoldTime = initHoldTime;
                CloseScreen();
            }
        }
        else
        {
            HoldTime -= Time.deltaTime;

            if (HoldTime <= 0)
            {
                OnFishBroke?.Invoke();
                HoldTime = initHoldTime;
                CloseScreen();
            }
        }
    }

    public void CloseScreen()
    {
        PlayerInventory.Instance.SetState(PlayerInventory.State.Play);
        gameObject.SetActive(false);
    }

    void UpdateFillText()
    {
        // Percent of the win time, e.g. HoldTime 2.5 with holdTimeToWin 7 shows 36%.
        fillText.text = Mathf.RoundToInt((HoldTime / holdTimeToWin) * 100).ToString() + "%";
        // Colour uses a fixed 10-second scale, independent of holdTimeToWin.
        fillText.color = gradient.Evaluate(HoldTime / 10f);
    }

    void UpdatePlayerPiecePosition()
    {
        if (PlayerInput.Instance.isGamepadActive)
        {
            var gamepadAxis = new Vector3(Input.GetAxis("LeftHorizontal"), -Input.GetAxis("LeftVertical"));
            // Small stick deflections are ignored and the previous input is kept.
            if (gamepadAxis.magnitude > 0.5)
            {
                _input = gamepadAxis;
            }
        }
        else
        {
            _input = new Vector3(Input.GetAxis("MouseX"), Input.GetAxis("MouseY"));
        }

        var sensitivity = playerPieceSensitivity;
        if (PlayerInput.Instance.isGamepadActive) sensitivity /= 2;

        // The input nudges a vector of length sensitivity, so higher sensitivity means slower
        // turning; e.g. angle 0, sensitivity 7, input (0,7) gives direction (7,7) and a new angle
        // of 45 degrees.
        var direction = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0) * sensitivity + _input;
        angle = Mathf.Atan2(direction.y, direction.x);
        // Rotating about -forward turns the piece opposite to the mathematical angle.
        playerPiece.transform.localRotation = Quaternion.AngleAxis(angle * Mathf.Rad2Deg, -Vector3.forward);
    }
}
