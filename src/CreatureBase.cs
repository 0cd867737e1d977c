/*
 * Server-driven state machine base for networked creatures. On the server, Start enables the
 * machine, and SetState records each transition, notifies onState listeners and runs OnState,
 * while clients disable the component and only react to synced values. Health changes synced
 * through the Vulnerable hp variable route into OnHit or OnDeath on every instance. The Death
 * coroutine then sets the synced loot flag, whose change handler sets up the hold-to-loot
 * interaction and moves the creature to Disappear, which sinks and despawns it. LootServerRpc
 * grants the drop to the requesting client once and clears the flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.AI;
using DG.Tweening;
using UnityEngine.Localization;
using Unity.Netcode.Components;
using IngameDebugConsole;
using static UnityEngine.UI.GridLayoutGroup;

public abstract class CreatureBase : NetworkBehaviour
{
    /// <summary>
    /// Invoked with the old and the new state while CurrentState still holds the old one, so
    /// listeners can compare both.
    /// </summary>
    public Action<State, State> onState; // Произошёл ли переход между состояниями

    [Header("Walk")]
    [SerializeField] protected float walkRadius = 10f;
    [SerializeField] protected float walkSpeed = 4f;

    [Header("Loot")]
    [SerializeField] protected LootItem[] lootItems;
    /// <summary>
    /// Synced to every instance. Turning true opens looting and turning false closes it, and either
    /// change drives the creature to Disappear through OnIsLootAvailableChanged.
    /// </summary>
    [SerializeField] protected NetworkVariable<bool> isLootAvailable;
    /// <summary>
    /// Minimum and maximum money rolled on loot; the zero vector disables the money drop.
    /// </summary>
    [SerializeField] protected Vector2Int lootMoney;

    [Header("Death")]
    [SerializeField] protected float despawnTime = 60f;

    [Header("Sound")]
    [SerializeField] protected Transform _soundEmitterTransform;
    [SerializeField] protected SoundEvent _attackSoundEvent;
    [SerializeField] protected SoundEvent _damageSoundEvent;
    [SerializeField] protected SoundEvent _deathSoundEvent;
    [SerializeField] protected SoundEvent _moodLoopSoundEvent;

    public enum State
    {
        Undefined,
        Idle,
        Walk,
        RunAway,
        Chase,
        Tired,
        Attack,
        DigIn,
        Death,
        Disappear,
        SpecialAttack,
        WalkToSpecificPoint,
        BossAttack1,
        BossAttack2,
        BossAttack3,
        BossAttack4,
    }
    [field: SerializeField] public State CurrentState { get; private set; }
    [field: SerializeField] public State PrevState { get; private set; }
    /// <summary>
    /// Once false, SetState accepts only Disappear; OnEnable and Reset recompute it from hp.
    /// </summary>
    [SerializeField] protected bool alive = true;

    protected static bool debugLog;
    protected WaitForSeconds waitIdle;
    protected WaitForSeconds waitSecond;
    protected Vector2 idleTime = new Vector2(5f, 10f);
    protected bool canWalk = true;
    protected bool hpRegen = false;
    protected Vector3 _dir;
    protected Vector3 spawnPoint, destPoint;
    protected Coroutine _stateCoroutine;
    protected bool _stateRunning = false; // Индикатор остановки главной корутины перехода в состояние
    protected bool _started = false;
    protected float defaultAcceleration;
    protected FMOD.Studio.EventInstance _moodLoopEventInstance;
    protected bool _isMoodLoopEventStarted = false;
    protected Interactive _interactive;
    protected Vulnerable _vulnerable;
    protected Rigidbody _rb;
    protected NavMeshAgent _agent;
    protected Animator _animator;
    protected NetworkAnimator _networkAnimator;
    protected Collider[] _colliders;
    protected Vector3 _specificWalkPoint;

    protected virtual void Awake()
    {
        debugLog = DebugLog.Instance.enemyMelee;

        _interactive = GetComponent<Interactive>();
        _vulnerable = GetComponent<Vulnerable>();
        _rb = GetComponent<Rigidbody>();
        _agent = GetComponent<NavMeshAgent>();
        _animator = GetComponentInChildren<Animator>();
        _networkAnimator = GetComponentInChildren<NetworkAnimator>();
        _colliders = GetComponentsInChildren<Collider>();

        _interactive.onInteract += OnInteract;
        defaultAcceleration = _agent.acceleration;

        // Sounds fall back to the creature's own transform when no emitter is assigned.
        if (_soundEmitterTransform == null) _soundEmitterTransform = transform;

        // The wait objects are created only on the server, so on clients they stay null.
        if (!NetworkManager.Singleton.IsServer) return;

        waitIdle = new WaitForSeconds(0.25f);
        waitSecond = new WaitForSeconds(1f);
    }

    protected virtual void Start()
    {
        if (!NetworkManager.Singleton.IsServer) // На клиенте всё что со стейтами делать не нужно
        {
            enabled = false;
            return;
        }

        // Calling Rebind and then Update(0) returns the animator to its default pose before the
        // first state is set.
        _animator.Rebind();
        _animator.Update(0);

        // Must come before SetState, which ignores every call while _started is false.
        _started = true;
        SetState(State.Idle);
        SetAnimatorMoveSpeed(0);

        // The spawn point is the creature's position projected onto the terrain.
        spawnPoint = SpawnManager.Instance.GetTerrainPoint(transform.position);
    }

    protected void OnEnable()
    {
        // Skipped on clients and on the first enable, which runs before Start. Later re-enables
        // restore the animator and re-derive alive from hp, so a creature with zero hp stays dead.
        if (!NetworkManager.Singleton.IsServer || !_started) return;

        _animator.Rebind();
        _animator.Update(0);
        alive = _vulnerable.hp.Value > 0;
        SetState(State.Idle);
        SetAnimatorMoveSpeed(0);
    }

    public override void OnNetworkSpawn()
    {
        base.OnNetworkSpawn();

        // Navigation runs only on the server instance.
        _agent.enabled = IsServer;

        isLootAvailable.OnValueChanged += OnIsLootAvailableChanged;
        _vulnerable.hp.OnValueChanged += OnHpChanged;

        // The mood loop plays on every instance; the returned flag guards later parameter changes
        // and the stop.
        _isMoodLoopEventStarted = SoundManager.Instance.Play(_moodLoopSoundEvent, _soundEmitterTransform, out _moodLoopEventInstance);
    }

    public override void OnNetworkDespawn()
    {
        base.OnNetworkDespawn();

        _interactive.onInteract -= OnInteract;
        isLootAvailable.OnValueChanged -= OnIsLootAvailableChanged;
        _vulnerable.hp.OnValueChanged -= OnHpChanged;

        if (_isMoodLoopEventStarted) _moodLoopEventInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
    }

    // Родитель - SpawnManager
    public void Reset()
    {
        _animator.Rebind();
        _animator.Update(0);

        // Same restore sequence as OnEnable, but without the server and started checks.
        alive = _vulnerable.hp.Value > 0;
        SetState(State.Idle);
        SetAnimatorMoveSpeed(0);
    }

    public virtual void WalkToSpecificPoint(Vector3 newSpecificPoint, bool canWalkAfterReachPoint = true)
    {
        // Stored for use after the point is reached.
        canWalk = canWalkAfterReachPoint;
        _specificWalkPoint = newSpecificPoint;
        SetState(State.WalkToSpecificPoint);
    }

    protected void OnIsLootAvailableChanged(bool previousvalue, bool newvalue)
    {
        // Если лут доступен - даем взаимодействие с лутом
        if (newvalue)
        {
            LocalizedString text = new LocalizedString("Interactive", "InteractiveLoot");
            _interactive.SetInteractParams(Interactive.Event.UseHold, true, text.GetLocalizedString());
        }
        // Если лут недоступен - делаем взаимодействие невозможным
        else
        {
            _interactive.SetInteractParams(Interactive.Event.UseHold, false, "");
        }

        // Both opening and closing loot request Disappear; the second request is a no-op because
        // the state is already Disappear. On clients _started stays false, so the call does
        // nothing there.
        SetState(State.Disappear);
    }

    private void OnInteract(Interactive.Event e, ushort did, uint iid)
    {
        // Only a hold interaction while loot is still available reaches the server.
        if (e == Interactive.Event.UseHold && isLootAvailable.Value) LootServerRpc();
    }

    protected void SetState(State newState)
    {
        // Repeating the current state is a no-op and fires no event.
        if (!_started || CurrentState == newState) return;
        if (!alive && newState != State.Disappear) return;

        onState?.Invoke(CurrentState, newState);

        PrevState = CurrentState;
        CurrentState = newState;
        OnState();
    }

    protected virtual void OnState()
    {
        if (!_isMoodLoopEventStarted) return;

        // Only crossings between the two groups change the parameter: Walk to Chase sets 1 and
        // Attack to Idle sets 0. Chase to Attack, or moves through states in neither group such as
        // RunAway, leave it unchanged.
        if (IsStateCalm(PrevState) && IsStateAngry(CurrentState))
        {
            _moodLoopEventInstance.setParameterByName("creature_mood", 1);
        }
        else if (IsStateCalm(CurrentState) && IsStateAngry(PrevState))
        {
            _moodLoopEventInstance.setParameterByName("creature_mood", 0);
        }
    }

    private void OnHpChanged(ushort p, ushort n)
    {
        // Rising hp, as from HpRegen, is ignored. A drop to zero counts as death and any other
        // drop as a hit. This runs on every instance, so the sounds play everywhere.
        if (n > p) return;
        else if (n == 0) OnDeath();
        else OnHit();
    }

    protected virtual void OnHit()
    {
        SoundManager.Instance.Play(_damageSoundEvent, _soundEmitterTransform.position);
    }

    protected virtual void OnDeath()
    {
        SoundManager.Instance.Play(_deathSoundEvent, _soundEmitterTransform.position);

        if (_isMoodLoopEventStarted)
        {
            _moodLoopEventInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
            _isMoodLoopEventStarted = false;
        }

        SetState(State.Death);

        int layer = LayerMask.NameToLayer("NonCollidingInteractive");
        gameObject.layer = layer;
        foreach (Collider col in _colliders) col.gameObject.layer = layer;
    }

    // Лут
    [ServerRpc(RequireOwnership = false)]
    protected void LootServerRpc(ServerRpcParams serverRpcParams = default)
    {
        // Checked again on the server, so a request arriving after a completed loot gets nothing.
        if (!isLootAvailable.Value) return;

        // The looter is taken from the RPC sender, since any client may call it.
        ulong clientId = serverRpcParams.Receive.SenderClientId;
        if (!ContainerManager.Instance.GetPlayerContainer(clientId, out ContainerNet pContainer))
        {
            Debug.Log($"{nameof(CreatureBase)}.{nameof(LootServerRpc)} GetPlayerContainer clientId={clientId}");
            return;
        }

        // Дроп вещей
        foreach (var item in lootItems)
        {
            // Each item rolls independently: with a dropChance of 0.3 it drops when the roll is
            // 0.3 or below.
            if (UnityEngine.Random.value > item.dropChance) continue;

            Item stack = new Item(item.itemData);
            // A positive override replaces the amount set by the Item constructor.
            if (item.amountOverride > 0) stack.amount = item.amountOverride;
            pContainer.AddNewItem(stack, PlayerManager.Instance.GetPlayerDropPos(clientId));
        }

        // Дроп денег
        if (lootMoney != Vector2Int.zero)
        {
            // The integer Range excludes its upper bound, so lootMoney (3, 7) yields 3 to 6.
            int money = UnityEngine.Random.Range(lootMoney.x, lootMoney.y);
            if (money > 0)
            {
                GameStatus.Instance.AddMoney((ulong)money);
                SoundManager.Instance.PlayOnClient(SoundEvent.MoneyLoot, clientId);
            }
        }

        // Clearing the flag closes the interaction on every instance through
        // OnIsLootAvailableChanged.
        isLootAvailable.Value = false;
    }

    protected void SetAnimatorMoveSpeed(float newValue)
    {
        // Tweens MoveSpeed to the target over 0.1 s instead of jumping; SetLink kills the tween
        // with the GameObject.
        DOTween.To(() => _animator.GetFloat("MoveSpeed"), (val) => _animator.SetFloat("MoveSpeed", val), newValue, 0.1f).SetLink(gameObject);

    }

    // Восстановление хп
    protected virtual IEnumerator HpRegen()
    {
        hpRegen = true;

        // Adds 1 hp per second while hp is below hpInit and the state is Idle or Walk. From 95 of
        // 100 this takes five seconds, and leaving those states stops it early.
        while (_vulnerable.hp.Value < _vulnerable.hpInit && (CurrentState == State.Idle || CurrentState == State.Walk))
        {
            _vulnerable.hp.Value++;
            yield return waitSecond;
        }

        hpRegen = false;
    }

    protected virtual IEnumerator Death()
    {
        // Physics and navigation stop, and alive turns false, so from here on SetState refuses
        // every state except Disappear.
        _rb.isKinematic = true;
        _stateRunning = true;
        _agent.isStopped = true;
        _agent.enabled = false;
        alive = false;
        _networkAnimator.SetTrigger("Kill");

        yield return new WaitForSeconds(1);

        if (IsServer)
        {
            // Loot counts as possible when any item is listed or the money maximum is positive.
            // Otherwise the handler is called directly, because the flag is already false and no
            // change event would fire; the handler disables the interaction and starts Disappear.
            if (lootItems.Length > 0 || lootMoney.y > 0) // Если возможен дроп
            {
                isLootAvailable.Value = true;
            }
            else
                OnIsLootAvailableChanged(false, false);
        }

        _stateRunning = false;
    }

    protected virtual IEnumerator Disappear()
    {
        _stateRunning = true;

        // The body stays for despawnTime seconds, then sinks 2 units over 3 seconds before the
        // network object is despawned.
        yield return new WaitForSeconds(despawnTime);

        transform.DOMove(transform.position + Vector3.down * 2, 3).SetLink(gameObject);

        yield return new WaitForSeconds(3);

        _vulnerable.networkObject.Despawn();

        _stateRunning = false;
    }

    protected bool IsStateCalm(State state)
    {
        return state == State.Idle || state == State.Walk || state == State.WalkToSpecificPoint || state == State.Tired;
    }

    protected bool IsStateAngry(State state)
    {
        return state == State.Chase || state == State.Attack;
    }

    private void OnDisable() {
        // Disabling marks the creature dead, so SetState ignores everything except Disappear until
        // OnEnable or Reset recomputes alive.
        alive = false;
    }

    public void SetSpawnPoint(Vector3 v) {
        spawnPoint = v;
    }
}
