/*
 * Runs a server-side state machine for a melee enemy in which each State value maps to one
 * coroutine: SetState records the value, OnStateChanged stops the state coroutine still running
 * and starts the new one. Idle scans living players and moves to ChasePlayer when one is nearer
 * than detectDist, otherwise to Walk after a random wait. Attack triggers the Attack animation
 * every attackPeriod while the target stays within attackDistMax, and the animation's Hit event
 * deals damage through OnAnim. A drop of the networked hp to zero enters Death, which after a
 * second exposes loot; clearing isLootAvailable after looting sends the enemy into Disappear and
 * then despawns it. Non-server instances disable the component in Start but still handle
 * interaction, hp and loot callbacks.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Playables;
using Unity.Netcode;
using Unity.Netcode.Components;
using System;
using DG.Tweening;

public class EnemyMeleeAir : NetworkBehaviour
{
    public float walkRadius = 10f;
    /// <summary>
    /// Static, so every instance shares one flag and each Awake overwrites it from DebugLog.
    /// </summary>
    static bool debugLog = false;
    public float walkSpeed = 4f;
    public float chaseSpeed = 10;
    /// <summary>
    /// x and y are the lower and upper bounds, in seconds, of Idle's random wait before it switches
    /// to Walk; the defaults give a wait between 5 and 10.
    /// </summary>
    Vector2 idleTime = new Vector2(5, 10);
    public float detectDist = 5f;
    public float attackDist = 1.5f; //attacking distance
    /// <summary>
    /// Range used both to keep looping in Attack and to land a hit in OnAnim; with the defaults a
    /// target 2 units away is in range and one 3 units away is not.
    /// </summary>
    public float attackDistMax = 2.5f;
    public float attackPeriod = 2f;
    public short attackPower = 20;
    public float respawnTime = 30f;
    public bool alive = true;

    Interactive _interactive;
    Vulnerable _vulnerable;
    Animator _animator;
    NetworkAnimator _networkAnimator;
    Rigidbody _rb;
    Collider _col;

    Vector3 spawnPoint;
    Vector3 destPoint;
    WaitForSeconds waitIdle;
    WaitForSeconds waitSecond;
    /// <summary>
    /// Prevents Idle from starting a second HpRegen coroutine while one is still running.
    /// </summary>
    bool hpRegen = false;

    PlayerNet chasePlayer;
    Vector3 dirToPlayer;
    float distToPlayer;

    public LayerMask groundLM;
    bool grounded;

    public LootItem[] lootItems;
    /// <summary>
    /// Set true by the server after death when lootItems is not empty, and set false by
    /// LootServerRpc; that drop to false triggers Disappear.
    /// </summary>
    public NetworkVariable<bool> isLootAvailable;
    Collider[] _colliders;

    public bool passive = false;
    public bool hitOnRun = false;

    public State state;
    State prvState;
    public Action<State> onState;
    Coroutine _stateCoroutine;
    /// <summary>
    /// True while a state coroutine has not reached its end, so OnStateChanged only stops a routine
    /// that is still running.
    /// </summary>
    bool _stateRunning = false;
    /// <summary>
    /// SetState does nothing until Start has run on the server, so clients and callbacks firing
    /// before Start never launch state coroutines.
    /// </summary>
    bool _started = false;

    bool _moving;
    Vector3 _destPoint;
    Vector3 _dir;

    /// <summary>
    /// Listeners on onState are notified after the new coroutine has started. A coroutine that
    /// calls SetState at its end has already cleared _stateRunning, so the new call does not stop
    /// it.
    /// </summary>
    public void SetState(State s)
    {
        if (!_started) { return; }
        prvState = state;
        state = s;
        OnStateChanged();
        onState?.Invoke(s);
    }

    public enum State
    {
        Undefined=0,
        Idle,
        Walk,
        ChasePlayer,
        Attack,
        BackToSpawn,
        Death,
        Disappear
    }

    private void Awake()
    {
        debugLog = DebugLog.Instance.enemyMeleeAir;

        _interactive = GetComponent<Interactive>();

        _vulnerable = GetComponent<Vulnerable>();
        _rb = GetComponent<Rigidbody>();
        _col = GetComponent<Collider>();

        _animator = GetComponentInChildren<Animator>();
        _networkAnimator = GetComponentInChildren<NetworkAnimator>();

        // Terrain point under the starting position; it anchors Walk targets and is the
        // BackToSpawn destination.
        spawnPoint = SpawnManager.Instance.GetTerrainPoint(transform.position);

        _interactive.onInteract += OnInteract;

        _colliders = GetComponentsInChildren<Collider>();

        // Clients stop here, so the AnimListener hit handler and the cached waits exist only on
        // the server.
        if (!NetworkManager.Singleton.IsServer)
        {
            return;
        }

        GetComponentInChildren<AnimListener>().onAnim += OnAnim;

        // Cached waits avoid allocating a new WaitForSeconds on every loop pass.
        waitIdle = new WaitForSeconds(0.25f);
        waitSecond = new WaitForSeconds(1f);
    }

    private void Start()
    {
        if (!NetworkManager.Singleton.IsServer)
        {
            enabled = false; return;
        }
        transform.position = spawnPoint;
        // Rebind plus a zero-length Update resets the animator to its default pose after the
        // teleport to spawn.
        _animator.Rebind();
        _animator.Update(0f);

        // Must be set before SetState, which otherwise returns without starting Idle.
        _started = true;
        SetState(State.Idle);
    }

    private void OnEnable()
    {
        // OnEnable also runs before Start on first activation; the _started check leaves that
        // first setup to Start, so this path only handles re-enabling.
        if (!NetworkManager.Singleton.IsServer || !_started) { return; }
        transform.position = spawnPoint;
        _animator.Rebind();
        _animator.Update(0f);

        // If hp is zero, alive stays false and the Idle routine exits at once without choosing a
        // next state.
        alive = _vulnerable.hp.Value > 0;
        SetState(State.Idle);
    }

    public override void OnNetworkSpawn()
    {
        base.OnNetworkSpawn();
        isLootAvailable.OnValueChanged += OnIsLootAvailableChanged;
        _vulnerable.hp.OnValueChanged += OnHpChanged;
    }

    public override void OnNetworkDespawn()
    {
        base.OnNetworkDespawn();
        _interactive.onInteract -= OnInteract;
        isLootAvailable.OnValueChanged -= OnIsLootAvailableChanged;
        _vulnerable.hp.OnValueChanged -= OnHpChanged;
        // _started is true only on the server after Start, which is also the only place where
        // Awake subscribed OnAnim.
        if (!_started) { return; }
        GetComponentInChildren<AnimListener>().onAnim -= OnAnim;
    }

    private void Update()
    {
        if (!alive || !IsServer) { return; }
        // During Attack the enemy turns every frame to face the target, which keeps OnAnim's
        // under-90-degree angle check satisfied.
        if (state == State.Attack)
        {
            _dir = chasePlayer.transform.position - transform.position;
            transform.rotation = Quaternion.LookRotation(_dir);
        }
    }

    private void FixedUpdate()
    {
        if (!alive || !IsServer) { return; }
        RaycastHit hit;
        // The ray starts one unit above the pivot and is one unit long, so grounded is true only
        // when groundLM geometry lies between the pivot and that point.
        var ray = new Ray(transform.position + Vector3.up, Vector3.down);
        var _groundCheck = Physics.Raycast(ray, out hit, 1f, groundLM);
        grounded = _groundCheck;
    }

    void Move(Vector3 point)
    {
        var dir = transform.position - point;
        _rb.AddForce(dir.normalized);
    }

    void OnStateChanged()
    {
        if (debugLog) Debug.Log($"EnemyMelee.OnStateChanged {state}");
        // A value without a case, such as Undefined, only stops the current routine.
        if (_stateRunning && _stateCoroutine != null) { StopCoroutine(_stateCoroutine); }
        switch (state)
        {
            case State.Idle:
                _stateCoroutine = StartCoroutine(Idle());
                break;
            case State.Walk:
                _stateCoroutine = StartCoroutine(Walk());
                break;
            case State.ChasePlayer:
                _stateCoroutine = StartCoroutine(ChasePlayer());
                break;
            case State.Attack:
                _stateCoroutine = StartCoroutine(Attack());
                break;
            case State.BackToSpawn:
                _stateCoroutine = StartCoroutine(BackToSpawn());
                break;
            case State.Death:
                _stateCoroutine = StartCoroutine(Death());
                break;
            case State.Disappear:
                _stateCoroutine = StartCoroutine(Disappear());
                break;
        }
    }

    /// <summary>
    /// Adds one hp per second while hp is below hpInit and the state is Idle or Walk; for example,
    /// from 90 of 100 it takes about ten seconds. OnHpChanged ignores increases, so regeneration
    /// never triggers OnHit.
    /// </summary>
    IEnumerator HpRegen()
    {
        hpRegen = true;
        while(_vulnerable.hp.Value < _vulnerable.hpInit && (state == State.Idle || state == State.Walk)) 
        {
            _vulnerable.hp.Value++;
            yield return waitSecond;
        }
        hpRegen = false;
    }

    /// <summary>
    /// Holds the state whose coroutine is actually executing and is Undefined between routines,
    /// while state holds the last requested value.
    /// </summary>
    public State inState;

    IEnumerator Idle()
    {
        if(!hpRegen) StartCoroutine(HpRegen());
        inState = State.Idle;
        _stateRunning = true;
        _animator.SetInteger("State", 0);
        float startTime = Time.time;
        float randomWaitTime = UnityEngine.Random.Range(idleTime.x, idleTime.y);
        bool nearPlayer = false;
        bool walkTime = false;
        while (alive && !nearPlayer && !walkTime)
        {
            // Sentinel larger than any detection range; with no living player dist stays 999, and
            // only the wait timer can end the loop.
            float dist = 999f;
            foreach (var player in PlayerManager.Instance.players.Values)
            {
                if (player.hp.Value <= 0) continue;
                float newDist = Vector3.Distance(player.transform.position, transform.position);
                if (newDist < dist)
                {
                    dist = newDist;
                    chasePlayer = player;
                }
            }
            // Passive enemies never start chasing by proximity; they switch only through OnHit.
            if (!passive && dist < detectDist)
            {
                nearPlayer = true;
            }
            else if (Time.time - startTime > randomWaitTime)
            {
                walkTime = true;
            }
            // The player scan therefore runs four times a second.
            yield return waitIdle;
        }
        inState = State.Undefined;
        _stateRunning = false;
        // Death can clear alive during the wait, and then no next state is chosen.
        if (alive)
        {
            if (nearPlayer) SetState(State.ChasePlayer);
            if (walkTime) SetState(State.Walk);
        }
    }

    /// <summary>
    /// Tries up to twelve random points within walkRadius of spawn, snapped to terrain, and accepts
    /// the first one more than 2 units from the current position. For example, walkRadius 10 gives
    /// x and z offsets up to 10 units. If every try fails, the enemy returns to Idle.
    /// </summary>
    IEnumerator Walk()
    {
        inState = State.Walk;
        _stateRunning = true;
        _animator.SetInteger("State", 1);

        bool foundPath = false;
        int i = 0;
        while(!foundPath)
        {
            Vector2 rand = UnityEngine.Random.insideUnitCircle * walkRadius;
            destPoint = spawnPoint + new Vector3(rand.x, spawnPoint.y, rand.y);
            destPoint = SpawnManager.Instance.GetTerrainPoint(destPoint);

            if (Vector3.Distance(transform.position, destPoint) > 2f)
            {
                foundPath = true;
            }
            if(i++ > 10)
            {
                break;
            }
        }

        bool reached = false;
        bool alarm = false;
        yield return null;
        inState = State.Undefined;
        _stateRunning = false;
        if (alive && !foundPath)
        {
            if (debugLog) Debug.Log("EnemyMelee.Walk Cant find a point");
            SetState(State.Idle);
        }
        if (alive && reached) SetState(State.Idle);
        if (alive && alarm) SetState(State.ChasePlayer);
    }

    IEnumerator ChasePlayer()
    {
        inState = State.ChasePlayer;
        _stateRunning = true;
        _animator.SetInteger("State", 1);
        dirToPlayer = chasePlayer.transform.position - transform.position;
        distToPlayer = dirToPlayer.magnitude;
        // Targets a point one unit short of the player on the line from the enemy; an enemy at the
        // origin and a player at (5,0,0) give (4,0,0) before terrain snapping.
        destPoint = chasePlayer.transform.position - dirToPlayer.normalized;        
        destPoint = SpawnManager.Instance.GetTerrainPoint(destPoint);

        bool reached = false;
        bool stuck = false;
        yield return null;
        inState = State.Undefined;
        _stateRunning = false;
        if (alive && reached) SetState(State.Attack);
        if (alive && stuck) SetState(State.BackToSpawn);
    }

    IEnumerator BackToSpawn()
    {
        inState = State.BackToSpawn;
        _stateRunning = true;
        _animator.SetInteger("State", 1);
        destPoint = spawnPoint;
        bool reached = false;
        bool alarm = false;
        yield return null;
        inState = State.Undefined;
        _stateRunning = false;
        if (alive && reached) SetState(State.Idle);
        if (alive && alarm) SetState(State.ChasePlayer);
    }

    /// <summary>
    /// With hitOnRun, a hit is checked on entry before the first animation. The loop then triggers
    /// the Attack animation, waits attackPeriod and measures the distance again, exiting on death,
    /// target death or when the target is out of range.
    /// </summary>
    IEnumerator Attack()
    {
        inState = State.Attack;
        _stateRunning = true;
        _animator.SetInteger("State", 0);
        dirToPlayer = chasePlayer.transform.position - transform.position;
        distToPlayer = dirToPlayer.magnitude;
        if(hitOnRun)
        {
            var vec = chasePlayer.transform.position - transform.position;
            var ang = Vector3.Angle(vec, transform.forward);
            if (vec.magnitude <= attackDistMax && ang < 90f)
            {
                chasePlayer.HitClientRpc(attackPower, transform.position, attackDistMax, EffectsController.EffectType.Physical);
            }
            if(debugLog) Debug.Log($"Hit {vec.magnitude}, {ang}");
        }
        while (alive && chasePlayer.hp.Value > 0 && distToPlayer <= attackDistMax)
        {
            _animator.SetFloat("MoveSpeed", 0f);
            _networkAnimator.SetTrigger("Attack");
            yield return new WaitForSeconds(attackPeriod);
            dirToPlayer = chasePlayer.transform.position - transform.position;
            distToPlayer = dirToPlayer.magnitude;
        }
        inState = State.Undefined;
        _stateRunning = false;
        // Leaving range takes priority over the target's death; a target that dies in range sends
        // the enemy back to spawn.
        if (alive && distToPlayer > attackDistMax)
        {
            destPoint = PlayerMovement.Instance.transform.position;
            destPoint = SpawnManager.Instance.GetTerrainPoint(destPoint);
            SetState(State.ChasePlayer);
        }
        else if (alive && chasePlayer.hp.Value <= 0)
        {
            SetState(State.BackToSpawn);
        }
    }
    /// <summary>
    /// Called on the server by AnimListener. A "Hit" event damages chasePlayer only when it is
    /// within attackDistMax and in front; for example, 2 units away at 45 degrees hits with the
    /// defaults, while 3 units away misses.
    /// </summary>
    public void OnAnim(string s)
    {
        if(s == "Hit")
        {
            var vec = chasePlayer.transform.position - transform.position;
            var ang = Vector3.Angle(vec, transform.forward);
            if (vec.magnitude <= attackDistMax && ang < 90f)
            {
                chasePlayer.HitClientRpc(attackPower, transform.position, attackDistMax, EffectsController.EffectType.Physical);
            }
            if (debugLog) Debug.Log($"Hit {vec.magnitude}, {ang}");
        }
    }

    /// <summary>
    /// Only passive enemies that are idle, walking or returning react, chasing the last target Idle
    /// selected.
    /// </summary>
    public void OnHit(ushort dmg)
    {
        if(passive && (state == State.Idle || state == State.Walk || state == State.BackToSpawn))
        {
            SetState(State.ChasePlayer);
        }
    }

    /// <summary>
    /// Also runs on clients through OnHpChanged, where SetState does nothing but the layer change
    /// still applies to this object and every collider cached in Awake.
    /// </summary>
    public void OnDeath()
    {
        SetState(State.Death);
        int layer = LayerMask.NameToLayer("NonCollidingInteractive");
        gameObject.layer = layer;
        foreach(var _col in _colliders)
        {
            _col.gameObject.layer = layer;
        }
    }

    /// <summary>
    /// Clearing alive stops Update and FixedUpdate work and ends the loops of other routines. The
    /// enemy stays in Death until loot is taken.
    /// </summary>
    IEnumerator Death()
    {
        inState = State.Death;
        _stateRunning = true;
        alive = false;
        _networkAnimator.SetTrigger("Kill");

        yield return new WaitForSeconds(1f);
        if (IsServer && lootItems.Length > 0)
        {
            isLootAvailable.Value = true;
        }

        _stateRunning = false;
    }

    /// <summary>
    /// Waits 5 seconds, sinks 2 units over 3 seconds with a DOTween move, then despawns the network
    /// object.
    /// </summary>
    IEnumerator Disappear()
    {
        inState = State.Disappear;
        _stateRunning = true;
        yield return new WaitForSeconds(5f);
        transform.DOMove(transform.position + Vector3.down * 2f, 3f);
        yield return new WaitForSeconds(3f);
        _vulnerable.networkObject.Despawn();
        _stateRunning = false;
    }

    /// <summary>
    /// Increases from regeneration are ignored, zero means death, and any other change reports the
    /// damage; for example, 50 to 30 calls OnHit with 20.
    /// </summary>
    void OnHpChanged(ushort p, ushort n)
    {
        if (n > p)
        {
            return;
        }
        if (n == 0)
        {
            OnDeath();
        }
        else
        {
            OnHit((ushort)(p - n));
        }
    }

    void OnInteract(Interactive.Event e, ushort did, uint iid)
    {
        if(e == Interactive.Event.UseHold)
        {
            // Clients check the flag locally before sending the RPC; the server checks it again.
            if (isLootAvailable.Value)
            {
                LootServerRpc();
            }
        }
    }

    /// <summary>
    /// RequireOwnership false lets any client call this RPC, not only the owner.
    /// </summary>
    [ServerRpc(RequireOwnership =false)]
    void LootServerRpc(ServerRpcParams serverRpcParams = default)
    {
        // Repeated or early requests do nothing because the flag is cleared after the first
        // successful loot.
        if (alive || !isLootAvailable.Value)
        {
            return;
        }
        ulong clientId = serverRpcParams.Receive.SenderClientId;
        if (!ContainerManager.Instance.GetPlayerContainer(clientId, out ContainerNet container))
        {
            Debug.Log($"EnemyMeleeAir.LootServerRpc GetPlayerContainer clientId={clientId}");
            return;
        }
        foreach (var item in lootItems)
        {
            // Each item is rolled independently; dropChance 0.3 drops about 30% of the time, and 1
            // always drops.
            float rand = UnityEngine.Random.value;
            if (rand <= item.dropChance)
            {
                Item itemNew = new Item(item.itemData);
                // An amountOverride of zero or less keeps the amount the Item constructor set.
                if (item.amountOverride > 0) itemNew.amount = item.amountOverride;
                container.AddNewItem(itemNew, PlayerManager.Instance.GetPlayerDropPos(clientId));
            }
        }
        // Clearing the flag fires OnIsLootAvailableChanged, which starts Disappear on the server.
        isLootAvailable.Value = false;
    }

    void OnIsLootAvailableChanged(bool previousvalue, bool newvalue)
    {
        if (newvalue)
        {
            // Going true shows the Loot prompt for a hold interaction; going false hides it.
            _interactive.SetInteractParams(Interactive.Event.UseHold, true, "Loot", 0);
        }
        else
        {
            _interactive.SetInteractParams(Interactive.Event.UseHold, false, "", 0);
            SetState(State.Disappear);
        }
    }
}
