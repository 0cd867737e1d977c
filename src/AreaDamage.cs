/*
 * Deals periodic poison damage on the server to PlayerNet objects whose colliders stay inside this
 * trigger and match _layerMask. A collider is registered once, keyed by its GameObject instance
 * ID, together with a timestamp. OnTriggerStay then hits that player each time more than
 * damagePeriod seconds have passed since the timestamp, and resets the timestamp. On clients
 * nothing runs and the dictionaries stay null.
 */
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

/// <summary>
/// Applies damage coliding with area. Server-only
/// </summary>
public class AreaDamage : MonoBehaviour
{
    [SerializeField] private LayerMask _layerMask;
    public float damagePerSecond = 10;
    public float damagePeriod = 0.25f;

    private Dictionary<int, PlayerNet> players;
    private Dictionary<int, float> playerEnterTime;

    private void Awake()
    {
        if (!NetworkManager.Singleton.IsServer)
        {
            return;
        }

        players = new Dictionary<int, PlayerNet>();
        playerEnterTime = new Dictionary<int, float>();
    }

    private void OnTriggerEnter(Collider other)
    {
        // The bit test drops colliders whose layer is not in _layerMask. The IsServer check comes
        // first, so clients never reach the null dictionaries.
        if (!NetworkManager.Singleton.IsServer || (((1 << other.gameObject.layer) & _layerMask) == 0))
        {
            return;
        }
        if (!players.ContainsKey(other.gameObject.GetInstanceID()))
        {
            PlayerRegister(other);
        }
    }

    private void OnTriggerStay(Collider other)
    {
        if (!NetworkManager.Singleton.IsServer || (((1 << other.gameObject.layer) & _layerMask) == 0))
        {
            return;
        }
        int ID = other.gameObject.GetInstanceID();
        if (!players.ContainsKey(ID))
        {
            PlayerRegister(other);
        }
        else
        {
            // Each hit deals floor(damagePerSecond × damagePeriod): 10 × 0.25 = 2.5 gives 2.
            // Players with hp at 0 or below are skipped but keep their entry.
            if (Time.time - playerEnterTime[ID] > damagePeriod && players[ID].hp.Value > 0)
            {
                short damage = (short)Mathf.FloorToInt(damagePerSecond * damagePeriod);
                players[ID].HitServerRpc(damage, EffectsController.EffectType.Poison);
                playerEnterTime[ID] = Time.time;
            }
        }
    }

    private void PlayerRegister(Collider other)
    {
        int ID = other.gameObject.GetInstanceID();
        if (!players.ContainsKey(ID))
        {
            // A collider with no PlayerNet on it or on its parents is not registered, so the
            // lookup is retried on every stay event.
            if (other.gameObject.TryGetComponent<PlayerNet>(out PlayerNet player))
            {
                players.Add(ID, player);
                playerEnterTime.Add(ID, Time.time);
            }
            else if(Utils.TryGetComponentInParent<PlayerNet>(other, out player, 3))
            {
                players.Add(ID, player);
                playerEnterTime.Add(ID, Time.time);
            }
        }
    }
}
