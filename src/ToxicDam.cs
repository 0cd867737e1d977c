/*
 * Makes a dam that poisons players standing in its trigger and that breaks when its wooden parts
 * die. On the server, players who match the layer mask and tag are registered by their collider's
 * instance ID. While they stay inside, they take damage each time damagePeriod has passed. Each
 * wooden part's death deals one hit to the main vulnerable.
 */
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

public class ToxicDam : NetworkBehaviour
{
    [SerializeField] private LayerMask _layerMask;
    public Vulnerable mainVulnerable;
    public float damagePerSecond = 10f;
    public float damagePeriod = 0.25f;
    public float regenPerSecond = 10f;

    public Vulnerable[] woodVulnerables;

    private bool isInitialized;
    /// <summary>
    /// Both dictionaries are keyed by the collider's GameObject instance ID and exist only on the
    /// server.
    /// </summary>
    private Dictionary<int, PlayerNet> players;
    /// <summary>
    /// Holds the time of entry, then the time of the last hit, so it acts as the tick timer.
    /// </summary>
    private Dictionary<int, float> playerEnterTime;

    private void Awake()
    {
        if (!NetworkManager.Singleton.IsServer) return;
        
        players = new Dictionary<int, PlayerNet>();
        playerEnterTime = new Dictionary<int, float>();
    }

    public override void OnNetworkSpawn()
    {
        base.OnNetworkSpawn();

        if (!NetworkManager.Singleton.IsServer) return;

        foreach (var woodVulnerable in woodVulnerables)
        {
            woodVulnerable.onDeath += OnWoodDeath;
        }

        isInitialized = true;
    }

    /// <summary>
    /// Any wooden part dying deals a hit of 1 to the main vulnerable.
    /// </summary>
    private void OnWoodDeath(Vulnerable vulnerable)
    {
        mainVulnerable.Hit(1, 0);
    }

    public override void OnNetworkDespawn()
    {
        base.OnNetworkDespawn();

        if (!isInitialized) return;
        
        foreach (var woodVulnerable in woodVulnerables)
        {
            woodVulnerable.onDeath -= OnWoodDeath;
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (!NetworkManager.Singleton.IsServer) return;

        // Shifting 1 by the layer index gives that layer's bit; a zero AND with the mask means the
        // layer is not included.
        if (((1 << other.gameObject.layer) & _layerMask) == 0) return;
        if (!other.gameObject.CompareTag("Player") && !other.gameObject.CompareTag("PlayerTP")) return;

        if (players.ContainsKey(other.gameObject.GetInstanceID())) return;
        
        PlayerRegister(other);
    }

    private void OnTriggerStay(Collider other)
    {
        if (!NetworkManager.Singleton.IsServer) return;
        
        if (((1 << other.gameObject.layer) & _layerMask) == 0) return;
        if (!other.gameObject.CompareTag("Player") && !other.gameObject.CompareTag("PlayerTP")) return;

        var instanceId = other.gameObject.GetInstanceID();
        // A player not yet registered, such as one whose PlayerNet lookup failed on entry, is
        // retried here and takes no damage this frame.
        if (!players.ContainsKey(instanceId))
        {
            PlayerRegister(other);
            return;
        }

        // With the defaults, 10 per second times a 0.25-second period is 2.5, floored to 2 poison
        // damage per tick. No damage is dealt once the player's hp is 0.
        if (Time.time - playerEnterTime[instanceId] > damagePeriod && players[instanceId].hp.Value > 0)
        {
            var dmg = (short)Mathf.FloorToInt(damagePerSecond * damagePeriod);
            players[instanceId].HitServerRpc(dmg, EffectsController.EffectType.Poison);
            playerEnterTime[instanceId] = Time.time;
        }
    }

    /// <summary>
    /// Looks for PlayerNet on the collider's object first, then through
    /// Utils.TryGetComponentInParent with 3. If neither finds it, nothing is stored.
    /// </summary>
    private void PlayerRegister(Collider other)
    {
        var instanceId = other.gameObject.GetInstanceID();
        
        if (!players.ContainsKey(instanceId))
        {
            if (other.gameObject.TryGetComponent<PlayerNet>(out var playerNet) ||
                Utils.TryGetComponentInParent<PlayerNet>(other, out playerNet, 3))
            {
                players.Add(instanceId, playerNet);
                playerEnterTime.Add(instanceId, Time.time);
            }
        }
    }

    /// <summary>
    /// Toggles the invinsible value on every wooden part. The main vulnerable is left alone, so it
    /// can only be reached through wood deaths.
    /// </summary>
    public void SetInvulnerability(bool newValue)
    {
        foreach (var woodVulnerable in woodVulnerables)
        {
            woodVulnerable.invinsible.Value = newValue;
        }
    }
}
