/*
 * A networked health component. A client calls Hit, which checks invinsible, remaining hp and the
 * weapon rules locally, then asks the server by RPC to check again and subtract the damage. The
 * server alone writes hp, hpMax, invinsible and isActive. Every peer reacts to hp decreases
 * through OnValueChanged, running hit effects and, at zero, death handling. On death the server
 * drops loot, raises a game event, plays a sound and then despawns or deactivates the object,
 * while all peers run onDeath and can turn their colliders into triggers.
 */
using System;
using System.Linq;
using Unity.Netcode;
using UnityEngine;

public class Vulnerable : NetworkBehaviour {
    /// <summary>
    /// If left unassigned, Awake looks for this on the same object, then on a parent.
    /// </summary>
    public NetworkObject networkObject;
    
    public ushort hpInit;
    
    /// <summary>
    /// Only the server writes this; each decrease reaches OnHpValueChanged on every peer.
    /// </summary>
    public NetworkVariable<ushort> hp;

    [HideInInspector]
    public NetworkVariable<ushort> hpMax;

    public bool initInvinsible;
    
    public NetworkVariable<bool> invinsible;
    public NetworkVariable<bool> isActive;

    public Action<Vulnerable, ushort> onHit;
    public Action<Vulnerable> onDeath; //server only

    /// <summary>
    /// These flags are cached once in Awake, so particle references assigned later are not noticed.
    /// </summary>
    bool _useHitParticle;
    public GameObject hitParticle;

    bool _useHitParticleDefaultPos;
    public Transform hitParticleDefaultPos;

    bool _useDeathParticle;
    public GameObject deathParticle;

    bool _useDeathParticleDefaultPos;
    public Transform deathParticleDefaultPos;

    public bool despawnOnDeath;
    public bool deactivateOnDeath;
    
    [SerializeField] bool _switchToTriggerOnDeath;

    public GameEvent deathGameEvent;
    public ushort gameEventObjectType; //GameEvent.ObjectType

    public bool ignorePlayerWeapon;
    bool _hasSpecialWeapon;
    public ItemData[] specialWeapon;

    [Header("Loot drop")]
    public LootItem[] dropItems;
    public bool dropCommonLoot; //drop the loot from ItemManager based on player's inventory content
    public Transform dropLootSpawnPos;

    [SerializeField] SoundEvent _hitSoundEvent;
    [SerializeField] SoundEvent _deathSoundEvent;

    void Awake() {
        if (networkObject == null) networkObject = GetComponent<NetworkObject>();
        if (networkObject == null) networkObject = GetComponentInParent<NetworkObject>();
        
        // An empty or null list means any weapon can hit.
        _hasSpecialWeapon = specialWeapon != null && specialWeapon.Length > 0;
        
        _useHitParticle = hitParticle != null;
        _useDeathParticle = deathParticle != null;

        // The default-position hit particle is spawned in OnHit; without a default position, a hit
        // particle appears only through SpawnHitParticleClientRpc.
        _useHitParticleDefaultPos = _useHitParticle && hitParticleDefaultPos != null;
        _useDeathParticleDefaultPos = _useDeathParticle && deathParticleDefaultPos != null;
    }

    void OnEnable() {
        // On the server, enabling resets hp, for example when isActive turns true again after
        // deactivateOnDeath.
        if (IsServer) hp.Value = hpInit;
    }

    public override void OnNetworkSpawn() {
        base.OnNetworkSpawn();
        
        if (IsServer) isActive.Value = true;
        // Both callbacks run on server and clients alike, so the hit and death handling below runs
        // on each peer.
        hp.OnValueChanged += OnHpValueChanged;
        isActive.OnValueChanged += OnActive;

        // Clients only receive these initial values through synchronisation.
        if (!IsServer) return;
        hpMax.Value = hpInit;
        hp.Value = hpInit;
        invinsible.Value = initInvinsible;
    }

    public override void OnNetworkDespawn() {
        base.OnNetworkDespawn();
        hp.OnValueChanged -= OnHpValueChanged;
        isActive.OnValueChanged -= OnActive;
        
        // This runs on every despawn, not only after death, because OnDeath skips death particles
        // when despawnOnDeath is set.
        if (despawnOnDeath) SpawnDeathParticles();
    }

    void OnHpValueChanged(ushort prevValue, ushort newValue) {
        // Only drops count as hits, for example hp 10 to 4 gives OnHit(6), while healing or a
        // reset to hpInit is ignored.
        if (newValue >= prevValue) return;

        OnHit((ushort) (prevValue - newValue));

        if (newValue == 0) OnDeath();
    }

    void OnActive(bool prevValue, bool newValue) {
        // Every peer mirrors the replicated flag onto the GameObject.
        gameObject.SetActive(newValue);
    }
    
    //called from generic weapons like sword, shield
    public void Hit(ushort damage, ushort weaponDataId = 0) {
        //some targets may we don't wanna weapon hit us, but actions like explode powder keg
        if (!invinsible.Value && hp.Value > 0 && CheckWeapon(weaponDataId)) HitServerRpc(damage, weaponDataId);

         // The sound plays whether or not the hit passed the checks above.
         if (_hitSoundEvent != default) {
             SoundManager.Instance.Play(_hitSoundEvent, transform.position);
             SoundManager.Instance.PlayServerRpc(_hitSoundEvent, transform.position, true);
         }
    }

    //called from avalanche
    public void Hit(ushort damage, ushort weaponDataId, Vector3 dir, Vector3 point, Vector3 normal) {
        if (!invinsible.Value && hp.Value > 0 && CheckWeapon(weaponDataId)) HitServerRpc(damage, weaponDataId, dir, point, normal);
        
        if (_hitSoundEvent != default) {
            SoundManager.Instance.Play(_hitSoundEvent, transform.position);
            SoundManager.Instance.PlayServerRpc(_hitSoundEvent, transform.position, true);
        }
    }

    [ServerRpc(RequireOwnership = false)]
    public void HitServerRpc(ushort dmg, ushort weaponDataId = 0) {
        if (NetworkManager == null || !NetworkManager.IsListening) return;
        // The server checks again, because the caller's view of hp and invinsible may be out of
        // date.
        if (invinsible.Value || hp.Value == 0 || !CheckWeapon(weaponDataId)) return;
        
        ForceHitServerRpc(dmg);
    }

    [ServerRpc(RequireOwnership = false)]
    public void HitServerRpc(ushort dmg, ushort weaponDataId, Vector3 dir, Vector3 point, Vector3 normal) {
        if (NetworkManager == null || !NetworkManager.IsListening) return;
        if (invinsible.Value || hp.Value == 0 || !CheckWeapon(weaponDataId)) return;
        ForceHitServerRpc(dmg);
        SpawnHitParticleClientRpc(dir, point, normal);
    }

    [ServerRpc(RequireOwnership = false)]
    public void ForceHitServerRpc(ushort dmg) {
        if (NetworkManager == null || !NetworkManager.IsListening) return;

        // This avoids unsigned wraparound: hp 10 with dmg 3 leaves 7, while dmg 12 or 10 goes to
        // the zero branch.
        if (dmg < hp.Value) {
            hp.Value -= dmg;
            return;
        }

        hp.Value = 0;
    }

    void OnHit(ushort damage) {
        // Contact-point particles come separately from SpawnHitParticleClientRpc.
        if (_useHitParticleDefaultPos) Instantiate(hitParticle, hitParticleDefaultPos.position, hitParticleDefaultPos.rotation);

        onHit?.Invoke(this, damage);
    }

    public void Kill() {
        // Setting hp to zero triggers OnDeath on each peer through the value-changed callback.
        if (!IsServer) return;
        if (!IsSpawned) return;
        hp.Value = 0;
    }
    
    /// <summary>
    /// instant death (instances with a mesh, raft, animals etc.)
    /// </summary>
    void OnDeath() {
        // Loot, the game event, the death sound and despawn or deactivation happen once, on the
        // server.
        if (IsServer) {
            DropItems();

            if (deathGameEvent != default) Game.Instance.InvokeGameEvent(deathGameEvent, gameEventObjectType, 1);

            if (_deathSoundEvent != default) SoundManager.Instance.PlayServerRpc(_deathSoundEvent, transform.position, false);
            
            // despawnOnDeath takes priority, and deactivateOnDeath applies only when it is off.
            if (despawnOnDeath) networkObject.Despawn();
            else if (deactivateOnDeath) isActive.Value = false;
        }

        // By the code, this is invoked on every peer that sees hp reach zero.
        onDeath?.Invoke(this);

        if (_switchToTriggerOnDeath) {
            foreach (var c in GetComponents<Collider>()) {
                c.isTrigger = true;
            }
        }
        
        // When despawnOnDeath is set, OnNetworkDespawn spawns these particles instead.
        if (!despawnOnDeath) SpawnDeathParticles();
    }

    /// <summary>
    /// A weaponDataId of 0 marks a non-weapon source. For example, with ignorePlayerWeapon any id
    /// above 0 fails, and with specialWeapon ids 3 and 5, id 5 hits, id 7 is rejected and id 0
    /// hits.
    /// </summary>
    bool CheckWeapon(ushort weaponDataId) {
        //can not hit by the player's weapon
        if (weaponDataId > 0 && ignorePlayerWeapon) return false;
        
        //never hit by special ones defined by the player
        if (!_hasSpecialWeapon || weaponDataId == 0) return true;

        //need special weapon to hit
        return weaponDataId > 0 && specialWeapon.Any(sw => sw.id == weaponDataId);
    }

    void DropItems() {
        if (dropItems.Length > 0) {
            foreach (var lootItem in dropItems) {
                // A dropChance of 0.25 drops the item when the random value is at most 0.25, about
                // a quarter of the time.
                if (UnityEngine.Random.value > lootItem.dropChance) continue;
                var item = new Item(lootItem.itemData);
                
                // An amountOverride of 0 keeps the amount Item gives for that data.
                if (lootItem.amountOverride > 0) item.amount = lootItem.amountOverride;
                
                CollectibleManager.Instance.Spawn(item, transform.position, transform.rotation);
            }    
        }

        if (dropCommonLoot) {
            var item = ItemManager.Instance.GetCommonLootItem();

            // A dataId of 0 means no common loot item was chosen.
            if (item.dataId > 0) {
                var spawnPos = dropLootSpawnPos != null ? dropLootSpawnPos.position : transform.position;
                CollectibleManager.Instance.Spawn(item, spawnPos, transform.rotation);
            }
        }
    }

    void SpawnDeathParticles() {
        if (_useDeathParticleDefaultPos) {
            Instantiate(deathParticle, deathParticleDefaultPos.position, deathParticleDefaultPos.rotation);
        }
        else if (_useDeathParticle) {
            Instantiate(deathParticle, transform.position, transform.rotation);
        }
    }

    [ClientRpc]
    void SpawnHitParticleClientRpc(Vector3 dir, Vector3 point, Vector3 normal) {
        if (NetworkManager == null || !NetworkManager.IsListening) return;
        if (!_useHitParticle) return;
        
        // Zero vectors serve as "not given", falling back to this object's position and to
        // identity rotation.
        var position = point == Vector3.zero ? transform.position : point;
        var rotation = dir == Vector3.zero ? Quaternion.identity : Quaternion.LookRotation(dir, normal);
        Instantiate(hitParticle, position, rotation);
    }
}
