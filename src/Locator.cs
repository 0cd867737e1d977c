/*
 * Places on-screen markers over the tavern and over other players, shown or hidden by the locator
 * input. Updates start only after the local player spawns and its camera is captured, and stop
 * when it despawns; each of those handlers unsubscribes itself after the first call. Each player
 * spawn or despawn relabels every player marker through the player's slot in playerIndex. Markers
 * are placed in LateUpdate and appear only for targets beyond a distance threshold that lie inside
 * the camera view.
 */
using UnityEngine;
using TMPro;

public class Locator : MonoBehaviour
{
    private bool _debugLog;
    [SerializeField] private RectTransform _tavernRt;
    [SerializeField] private RectTransform[] _playersRt;
    [SerializeField] private TextMeshProUGUI[] _pTmp;
    [SerializeField] private Vector3 _tavernPos;
    private Camera _cam;
    private bool _canUpd;
    private float _tavernDistToHide = 100f;
    private float _playerDistToHide = 20f;
    private bool _show;

    private void Awake()
    {
        // Logs when logAll or questMarksUI is on, unless logNothing is set.
        _debugLog = !DebugLog.Instance.logNothing && (DebugLog.Instance.logAll || DebugLog.Instance.questMarksUI);
    }

    private void Start()
    {
        PlayerManager.Instance.onLocalPlayerSpawn += OnLocalPlayerSpawn;
        PlayerManager.Instance.onLocalPlayerDespawn += OnLocalPlayerDespawn;
        PlayerManager.Instance.onPlayerSpawn += OnPlayer;
        PlayerManager.Instance.onPlayerDespawn += OnPlayer;
    }

    private void OnEnable()
    {
        // The camera may not exist yet when the object is enabled; OnLocalPlayerSpawn sets it
        // later.
        if (PlayerMovement.Instance != null) _cam = PlayerMovement.Instance.mainCamera;
    }

    private void OnDestroy()
    {
        PlayerManager.Instance.onPlayerSpawn -= OnPlayer;
        PlayerManager.Instance.onPlayerDespawn -= OnPlayer;
    }

    private void Update()
    {
        if (_canUpd && PlayerInput.Instance.GetLocatorInputDown())
        {
            _show = !_show;
            // Turning the locator off hides the markers here, since LateUpdate stops placing them
            // and they would otherwise stay on screen.
            if (!_show)
            {
                _tavernRt.gameObject.SetActive(false);
                foreach (var pRt in _playersRt) pRt.gameObject.SetActive(false);
            }
        }
    }

    private void LateUpdate()
    {
        if (_canUpd && _show)
        {
            RenderTavern();
            RenderPlayers();
        }
    }

    private void OnLocalPlayerSpawn()
    {
        if (_debugLog) Debug.Log("QuestMarksUI.OnLocalPlayerSpawn");
        // Removes itself, so only the first local spawn is handled.
        PlayerManager.Instance.onLocalPlayerSpawn -= OnLocalPlayerSpawn;
        _cam = PlayerMovement.Instance.mainCamera;
        _canUpd = true;
    }

    private void OnLocalPlayerDespawn()
    {
        if (_debugLog) Debug.Log("QuestMarksUI.OnLocalPlayerDespawn");
        PlayerManager.Instance.onLocalPlayerDespawn -= OnLocalPlayerDespawn;
        _canUpd = false;
    }

    /// <summary>
    /// The argument is unused; all players are relabeled on each event, and players whose slot
    /// exceeds the label array are skipped.
    /// </summary>
    private void OnPlayer(PlayerNet playerNet)
    {
        foreach (var g in PlayerManager.Instance.players)
        {
            if (PlayerManager.Instance.playerIndex.ContainsKey(g.Key) &&
                PlayerManager.Instance.playerIndex[g.Key] < _pTmp.Length)
            {
                int n = PlayerManager.Instance.playerIndex[g.Key];
                _pTmp[n].text = PlayerManager.Instance.GetPlayerName(g.Key);
            }
        }
    }

    private void RenderTavern()
    {
        // Hidden first and shown again only if every check below passes.
        _tavernRt.gameObject.SetActive(false);
        Vector3 p = _tavernPos;
        // The tavern marker shows only beyond 100 units, and players only beyond 20.
        if (Vector3.Distance(PlayerMovement.Instance.transform.position, p) > _tavernDistToHide)
        {
            Vector3 posV = _cam.WorldToViewportPoint(p);
            // A viewport position strictly between 0 and 1 on both axes with z > 0 means the point
            // is on screen and in front of the camera.
            if (posV.x > 0f && posV.x < 1f && posV.y > 0f && posV.y < 1f && posV.z > 0f)
            {
                RectTransform rt = _tavernRt;
                rt.gameObject.SetActive(true);
                Vector2 posF = RectTransformUtility.WorldToScreenPoint(_cam, p);
                // Converts the screen point into this transform's local space, used as the
                // marker's anchored position.
                Vector2 anchoredPos = transform.InverseTransformPoint(posF);
                rt.anchoredPosition = anchoredPos;
            }
        }
    }

    private void RenderPlayers()
    {
        // All player markers are hidden each frame, and only those passing the checks are shown
        // again.
        foreach (var rt in _playersRt) rt.gameObject.SetActive(false);
        foreach (var g in PlayerManager.Instance.players)
        {
            if (PlayerManager.Instance.playerIndex.ContainsKey(g.Key) &&
                PlayerManager.Instance.playerIndex[g.Key] < _playersRt.Length)
            {
                int n = PlayerManager.Instance.playerIndex[g.Key];
                Vector3 p = g.Value.transform.position;
                if (Vector3.Distance(PlayerInventory.Instance.transform.position, p) > _playerDistToHide)
                {
                    Vector3 posV = _cam.WorldToViewportPoint(p);
                    if (posV.x > 0f && posV.x < 1f && posV.y > 0f && posV.y < 1f && posV.z > 0f)
                    {
                        RectTransform rt = _playersRt[n];
                        rt.gameObject.SetActive(true);
                        Vector2 posF = RectTransformUtility.WorldToScreenPoint(_cam, p);
                        Vector2 anchoredPos = transform.InverseTransformPoint(posF);
                        rt.anchoredPosition = anchoredPos;
                    }
                }
            }
        }
    }
}
