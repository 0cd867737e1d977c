/*
 * Server-side boss spike hazard. After spawning, it waits, then hides the warning area on every
 * client. It rises past its resting height, settles, and deals timed poison damage to players
 * standing in it until it sinks and despawns. Both coroutines start together, so AppearAfterDelay
 * must set ySpawnPos before DisappearAfterDelay reads it: 1.5 s against 5.8 s with the defaults.
 * Players are tracked in two dictionaries keyed by the collider object's instance ID.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Unity.Netcode;
using UnityEngine;

public class BossCultistSpikes : NetworkBehaviour
{
    [SerializeField]
    private LayerMask _layerMask;

    [SerializeField]
    private float appearDelay = 1.5f;
    [SerializeField]
    private float appearDuration = 0.2f;
    [SerializeField]
    private float appearYOffset = 1f;

    [SerializeField]
    private float YOffset = 1f;

    [SerializeField]
    private short appearDamage = 20;

    [SerializeField]
    private bool periodicBehaviour;
    [Header("Periodic")]
    [SerializeField]
    private float appearPeriodicYOffset = .5f;
    [SerializeField]
    private int damagePerSecond = 20;
    [SerializeField]
    private float damagePeriod = 0.25f;

    [SerializeField]
    private float disappearDelay = 6;
    [SerializeField]
    private GameObject areaVisual;

    /// <summary>
    /// Entries are added by PlayerRegister and never removed here, so each collider object takes
    /// appearDamage at most once per spike.
    /// </summary>
    Dictionary<int, PlayerNet> players;
    /// <summary>
    /// Holds the registration time, then the time of the latest poison tick; the next tick waits
    /// until damagePeriod has passed.
    /// </summary>
    Dictionary<int, float> playerEnterTime;

    private float ySpawnPos;

    private void Awake()
    {
        players = new Dictionary<int, PlayerNet>();
        playerEnterTime = new Dictionary<int, float>();
    }

    public override void OnNetworkSpawn()
    {
        base.OnNetworkSpawn();

        if (IsServer)
        {
            StartCoroutine(AppearAfterDelay());
            StartCoroutine(DisappearAfterDelay());
        }
    }

    [ClientRpc]
    public void DisableCircleVisualClientRpc()
    {
        areaVisual.SetActive(false);
    }

    IEnumerator DisappearAfterDelay()
    {
        // Starts sinking appearDuration early so the move back to ySpawnPos ends as the object
        // despawns, at disappearDelay (6 s by default).
        yield return new WaitForSeconds(disappearDelay - appearDuration);

        transform.DOMoveY(ySpawnPos, appearDuration);

        yield return new WaitForSeconds(appearDuration);

        GetComponent<NetworkObject>().Despawn();
    }

    IEnumerator AppearAfterDelay()
    {
        yield return new WaitForSeconds(appearDelay);

        DisableCircleVisualClientRpc();

        ySpawnPos = transform.position.y;

        float appearTargetY = transform.position.y + appearYOffset;
        float periodicTargetY = transform.position.y + appearPeriodicYOffset;

        Sequence sequence = DOTween.Sequence();

        sequence.Append(transform.DOMoveY(appearTargetY, appearDuration).SetEase(Ease.OutBack));
        sequence.Append(transform.DOMoveY(periodicTargetY, appearDuration));

        // Waits out both tweens (0.4 s by default) before OnTriggerStay may deal poison damage.
        yield return new WaitForSeconds(appearDuration * 2);

        periodicBehaviour = true;
    }

    private void OnTriggerEnter(Collider other)
    {
        if (NetworkManager.Singleton.IsServer == false) return;

        // Keeps only colliders whose layer bit is set in _layerMask; an object on layer 8 needs
        // bit 256.
        if ((_layerMask.value & ((1 << other.gameObject.layer))) == 0) return;

        if (!other.gameObject.CompareTag("Player") && !other.gameObject.CompareTag("PlayerTP"))
            return;

        var id = other.gameObject.GetInstanceID();

        if (players.ContainsKey(id) == false)
        {
            PlayerRegister(other);

            players[id].HitServerRpc(appearDamage, EffectsController.EffectType.Physical);
        }
    }

    private void OnTriggerStay(Collider other)
    {
        if (periodicBehaviour == false)
            return;

        if (NetworkManager.Singleton.IsServer == false) return;

        if ((_layerMask.value & ((1 << other.gameObject.layer))) == 0) return;

        if (!other.gameObject.CompareTag("Player") && !other.gameObject.CompareTag("PlayerTP"))
            return;

        var id = other.gameObject.GetInstanceID();

        if (players.ContainsKey(id) == false)
        {
            PlayerRegister(other);
            // A player first seen here is only registered, so its first tick comes damagePeriod
            // later.
            return;
        }

        if (Time.time - playerEnterTime[id] > damagePeriod && players[id].hp.Value > 0)
        {
            // Per-tick damage from the per-second rate: floor(20 × 0.25) = 5.
            var damage = (short)Mathf.FloorToInt(damagePerSecond * damagePeriod);

            players[id].HitServerRpc(damage, EffectsController.EffectType.Poison);

            playerEnterTime[id] = Time.time;
        }
    }

    void PlayerRegister(Collider other)
    {
        var id = other.gameObject.GetInstanceID();

        if (players.ContainsKey(id) == false)
        {
            // Looks on the collider's object first, then through its parents; if no PlayerNet is
            // found, nothing is stored.
            if (other.gameObject.TryGetComponent<PlayerNet>(out var playerNet) ||
                Utils.TryGetComponentInParent<PlayerNet>(other, out playerNet))
            {
                players.Add(id, playerNet);
                playerEnterTime.Add(id, Time.time);
            }
        }
    }
}
