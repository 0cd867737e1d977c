/*
 * Shows hit-direction markers and a blood overlay for the local player. After PlayerManager
 * reports the local player spawn, each onGetHitFx event takes an inactive marker from a pool,
 * activates it and rotates it toward the hit angle. Markers fade themselves out and go inactive,
 * which returns them to the pool. When hp is under 50, Update fades the overlay's alpha from 1 to
 * 0 over bloodBgDuration.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Unity.Netcode;
using DG.Tweening;
using UnityEngine.Rendering;

public class GetHitDir : MonoBehaviour
{
    [SerializeField] GetHitDirElement prefab;

    /// <summary>
    /// Markers are reused by their activeSelf flag, and the pool grows when all are showing.
    /// </summary>
    List<GetHitDirElement> _pool;

    [SerializeField] Image bloodBG;
    [SerializeField] float bloodBgDuration = 1f;

    private void Awake()
    {
        _pool = new List<GetHitDirElement>();
        // Two markers are created up front at this object's local origin.
        for (int i = 0; i < 2; i++)
        {
            GetHitDirElement el = Instantiate(prefab, transform, true);
            el.transform.localPosition = Vector3.zero;
            _pool.Add(el);
        }

    }
    private void Start()
    {
        PlayerManager.Instance.onLocalPlayerSpawn += OnLocalPlayerSpawn;
    }
    private void OnDestroy()
    {
        if (PlayerManager.Instance.isLocalPlayerSpawned)
            PlayerNet.Instance.onGetHitFx -= OnGetHitFx;
    }
    private void OnLocalPlayerSpawn()
    {
        PlayerNet.Instance.onGetHitFx += OnGetHitFx;
        // Unsubscribes after the first spawn, so later spawn events do not add another hit
        // handler.
        PlayerManager.Instance.onLocalPlayerSpawn -= OnLocalPlayerSpawn;
    }
    private void OnGetHitFx(float angle)
    {
        GetHitDirElement el = GetEl();
        el.gameObject.SetActive(true);
        RectTransform rect = el.transform as RectTransform;
        // The hit angle is negated for the image's z rotation.
        rect.rotation = Quaternion.Euler(rect.rotation.x, rect.rotation.y, -angle); //rot img z
        if (PlayerNet.Instance.hp.Value < 50) // Blood BG
            StartBloodBG();
    }
    private GetHitDirElement GetEl()
    {
        foreach (GetHitDirElement el in _pool)
        {
            if (!el.gameObject.activeSelf)
                return el;
        }
        // When every marker is busy, a new one is added and stays in the pool.
        GetHitDirElement newEl = Instantiate(prefab, transform);
        _pool.Add(newEl);
        return newEl;
    }

    private void Update()
    {
        if (_isBloodBGActive)
        {
            // Alpha falls linearly to 0: with a duration of 1, it is 0.75 after 0.25 s.
            _bloodBgTime += Time.deltaTime;
            if (_bloodBgTime < bloodBgDuration)
            {
                _color.a = (bloodBgDuration - _bloodBgTime) / bloodBgDuration;
                bloodBG.color = _color;
            }
            else
            {
                // When time runs out, alpha is clamped to exactly 0 and the overlay stops
                // updating.
                _color.a = 0f;
                bloodBG.color = _color;
                _isBloodBGActive = false;
            }
        }
    }
    private float _bloodBgTime;
    private Color _color;
    /// <summary>
    /// Each low-hp hit restarts the overlay at full white and opacity.
    /// </summary>
    private void StartBloodBG()
    {
        _color = Color.white;
        bloodBG.color = _color;
        _bloodBgTime = 0;
        _isBloodBGActive = true;
    }
    bool _isBloodBGActive;
}
