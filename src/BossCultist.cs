/*
 * Runs a networked boss enemy as a coroutine state machine. Idle waits for a target, then opens
 * summon portals, starts the special-attack rotation and raises the aggro event. Chase and Attack
 * loop between following and melee. The casts BossAttack1 to BossAttack3 only start animations:
 * their damage comes from server-side animation events routed through OnAnim. BossAttack4 is a
 * heal phase, entered when OnHit crosses one of the HP thresholds built by SetBossHealSteps and
 * sets needHeal, which Chase and Attack check. When no player is left, ResetOnAbsentPlayers drops
 * aggro, restores HP and walks the boss back to its spawn point.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Unity.Netcode;
using UnityEngine;
using Random = UnityEngine.Random;

public class BossCultist : CreatureHostile {
    /// <summary>
    /// Invoked with true when the boss first takes a target (Idle or OnHit) and with false by
    /// ResetOnAbsentPlayers; isAgred keeps repeated aggro from re-raising it.
    /// </summary>
    public System.Action<bool> OnBossIsAgredStateChanged;
    /// <summary>
    /// Compared with Random.Range(0, 101), which returns 0 to 100 inclusive using &lt;=, so a value
    /// of 50 matches 51 of 101 outcomes.
    /// </summary>
    [Range(0, 100)] [SerializeField] private int specialAttackChance;
    /// <summary>
    /// Highest index in the special-attack rotation. With the default of 3 the rotation cycles
    /// BossAttack1 to BossAttack3; the heal BossAttack4 is reached through needHeal instead.
    /// </summary>
    [SerializeField] private int specialAttacksAmount = 3;
    [Header("Projectile")]
    [SerializeField] private ProjectileBase.Type projectile;
    [SerializeField] private Transform projectileSpawnPos;
    [SerializeField] private Vector3 projectileTargetOffset;
    [SerializeField] private float homingProjectileAttackRadius = 15f;
    [Header("Spike")]
    [SerializeField] private NetworkObject spikePrefab;
    [SerializeField] private float spikeAttackRadius = 25f;
    [Header("Explosion")]
    [SerializeField] private List<GameObject> healParticles = new List<GameObject>();
    [SerializeField] private ParticleSystem explosionParticle;
    [SerializeField] private ParticleSystem explosionCircleAreaParticle;
    [SerializeField] private float explosionAttackPower = 25f;
    [SerializeField] private float explosionAttackRadius = 10f;
    [SerializeField] private float explosionAttackStunDuration = 3f;
    [SerializeField] private int explosionAttackStunPercent = 50;
    [SerializeField] private float verticalExplosionForce;
    [SerializeField] private float horizontalExplosionForce;
    [SerializeField] private ushort healthPerPlayer = 750;
    [Header("Healing")]
    [SerializeField] private int healthRegenPerSecond;

    /// <summary>
    /// Starts at 3, so the first special attack is BossAttack3 (explosion); InvokeSpecialAttack
    /// then wraps the index to 1.
    /// </summary>
    private int currentSpecialAttackIndex = 3;
    /// <summary>
    /// HpRegen started during BossAttack4, kept so both BossAttack4 and Death can stop it.
    /// </summary>
    private Coroutine healCoroutine;
    private bool isAgred;
    /// <summary>
    /// Set by OnHit when HP drops to a heal threshold. The Chase and Attack loops exit on it and
    /// switch to BossAttack4, clearing it first.
    /// </summary>
    private bool needHeal;
    /// <summary>
    /// Descending HP thresholds; OnHit consumes them from the front, one per hit.
    /// </summary>
    private List<int> healSteps = new List<int>();
    /// <summary>
    /// BossAttack4 is held here rather than in _stateCoroutine, so OnState's StopCoroutine does not
    /// end the heal phase on a state change; Death stops it explicitly.
    /// </summary>
    private Coroutine bossHealCoroutine;
    /// <summary>
    /// Vertical rise or descent tween of the heal phase, killed if the boss dies mid-flight.
    /// </summary>
    private Tween flyTween;

    protected override void Start() {
        base.Start();
        // With canWalk false, Idle never switches to Walk; Chase and WalkToSpecificPoint change
        // this flag.
        canWalk = false;
    }

    /// <summary>
    /// Stops the running state coroutine and starts the one for the new state. DigIn starts
    /// nothing.
    /// </summary>
    protected override void OnState() {
        if (_debugLog) Debug.Log(string.Format("Enemy.OnStateChanged {0}", CurrentState));
        if (_stateCoroutine != null) StopCoroutine(_stateCoroutine);

        switch (CurrentState) {
            case State.Idle:
                _stateCoroutine = StartCoroutine(Idle());
                break;
            case State.Walk:
                _stateCoroutine = StartCoroutine(Walk());
                break;
            case State.Chase:
                _stateCoroutine = StartCoroutine(Chase());
                break;
            case State.RunAway:
                _stateCoroutine = StartCoroutine(RunAway());
                break;
            case State.Tired:
                _stateCoroutine = StartCoroutine(Tired());
                break;
            case State.Attack:
                _stateCoroutine = StartCoroutine(Attack());
                break;
            case State.Death:
                _stateCoroutine = StartCoroutine(Death());
                break;
            case State.Disappear:
                _stateCoroutine = StartCoroutine(Disappear());
                break;
            case State.SpecialAttack:
                _stateCoroutine = StartCoroutine(SpecialAttack());
                break;
            case State.WalkToSpecificPoint:
                _stateCoroutine = StartCoroutine(WalkToSpecificPoint());
                break;
            case State.BossAttack1:
                _stateCoroutine = StartCoroutine(BossAttack1());
                break;
            case State.BossAttack2:
                _stateCoroutine = StartCoroutine(BossAttack2());
                break;
            case State.BossAttack3:
                _stateCoroutine = StartCoroutine(BossAttack3());
                break;
            case State.BossAttack4:
                // Stored apart from _stateCoroutine; see bossHealCoroutine.
                bossHealCoroutine = StartCoroutine(BossAttack4());
                break;
            case State.DigIn:
                break;
        }
    }

    /// <summary>
    /// Polls each waitIdle for a target, checking vulnerables before players, and ends once one is
    /// found or the idle wait runs out while canWalk is set.
    /// </summary>
    protected override System.Collections.IEnumerator Idle() {
        _stateRunning = true;
        RemoveChasedPlayer();
        _animator.SetInteger("State", 0);

        float startTime = Time.time;
        float randomWaitTime = Random.Range(idleTime.x, idleTime.y);
        bool hasTarget = false;
        bool walkTime = false;
        while (alive && !hasTarget && !walkTime) {
            if (!Passive) {
                if (HasChaseVulnerable(out var vulnerable)) {
                    SetChasedVulnerable(vulnerable);
                    hasTarget = true;
                }
                else if (HasChasePlayer(out var player)) {
                    SetChasedPlayer(player);
                    hasTarget = true;
                }
            }

            if (canWalk && !hasTarget) {
                if (Time.time - startTime > randomWaitTime) {
                    walkTime = true;
                }
            }

            SetAnimatorMoveSpeed(_agent.velocity.magnitude / chaseSpeed);
            yield return waitIdle;
        }

        _stateRunning = false;

        if (alive) {
            if (hasTarget) {
                // On acquiring a target the boss opens summons for 10 seconds and goes straight to
                // a special attack, which itself ends in Chase.
                StartCoroutine(SpawnSummons(10));

                InvokeSpecialAttack();

                if (!isAgred) {
                    isAgred = true;
                    OnBossIsAgredStateChanged?.Invoke(isAgred);
                }
            }
            else if (walkTime) {
                SetState(State.Walk);
            }
        }
    }

    /// <summary>
    /// Dying during the heal phase first stops the heal, kills the rise tween and lowers the boss
    /// to the terrain point found 5 units below it, waiting 2.6 s for the landing before the normal
    /// death steps.
    /// </summary>
    protected override System.Collections.IEnumerator Death() {
        if (PrevState == State.BossAttack4) {
            StopCoroutine(bossHealCoroutine);
            flyTween.Kill();
            float terrainPointY = SpawnManager.Instance.GetTerrainPoint(transform.position - new Vector3(0, 5, 0)).y;
            transform.DOMoveY(terrainPointY, 1.6f).SetEase(Ease.InOutBack);

            if (healCoroutine != null) {
                StopCoroutine(healCoroutine);
            }

            _networkAnimator.SetTrigger("FlyDown");
            ToggleHealParticlesClientRpc(false);
            yield return new WaitForSeconds(2.6f);
        }

        _rb.isKinematic = true;
        _stateRunning = true;
        // The agent may have been disabled by BossAttack4, so it is enabled long enough to stop
        // it, then disabled.
        _agent.enabled = true;
        _agent.isStopped = true;
        _agent.enabled = false;
        alive = false;
        _networkAnimator.SetTrigger("Kill");

        yield return new WaitForSeconds(1f);

        // Loot and quest state are changed only on the server.
        if (IsServer) {
            CaveQuestController.Instance.DisableLeverCloseBehaviour();

            if (lootItems.Length > 0)
                isLootAvailable.Value = true;
            else
                OnIsLootAvailableChanged(false, false);
        }

        _stateRunning = false;
    }

    /// <summary>
    /// Paths toward the chased target each frame while it is farther than attackDist. Exits when in
    /// range, after chaseTimeUntilTired seconds, when a heal is pending, or when the target is
    /// lost.
    /// </summary>
    protected override System.Collections.IEnumerator Chase() {
        _stateRunning = true;

        bool reached = false;
        bool tired = false;
        float chaseTime = 0;
        canWalk = true;

        _agent.isStopped = false;
        _agent.speed = chaseSpeed;
        destPoint = _hasChasedTarget ? _chasedTarget.position : spawnPoint;
        destPoint = SpawnManager.Instance.GetTerrainPoint(destPoint);
        _agent.SetDestination(destPoint);
        _animator.SetInteger("State", 1);

        while (alive && !reached && !tired && !needHeal && _hasChasedTarget) {
            if (!_agent.pathPending) {
                SetAnimatorMoveSpeed(_agent.velocity.magnitude / chaseSpeed);

                if (Vector3.Distance(_chasedTarget.position, transform.position) > attackDist) {
                    destPoint = _chasedTarget.position;
                    destPoint = SpawnManager.Instance.GetTerrainPoint(destPoint);
                    _agent.SetDestination(destPoint);
                    yield return null;
                }
                else {
                    reached = true;
                }
            }

            chaseTime += Time.deltaTime;
            if (chaseTime > chaseTimeUntilTired) {
                tired = true;
                chaseTime = 0;
            }

            yield return null;
        }

        _stateRunning = false;

        if (alive) {
            // A pending heal takes priority over attacking.
            if (needHeal) {
                needHeal = false;
                SetState(State.BossAttack4);
            }
            else if (reached) {
                // Random.Range(0, 5) gives 0 to 4, so one in five arrivals starts a special attack
                // and the rest melee.
                int randomAttack = Random.Range(0, 5);
                if (randomAttack == 0) {
                    InvokeSpecialAttack();
                }
                else {
                    SetState(State.Attack);
                }
            }
            else if (tired) {
                // When the chase times out, a special attack is used while players remain in the
                // boss room; otherwise the boss resets.
                if (CaveQuestController.Instance.GetPlayersInBossRoom().Count > 0) {
                    InvokeSpecialAttack();
                }
                else {
                    StartCoroutine(ResetOnAbsentPlayers());
                }
            }
        }
    }

    /// <summary>
    /// Stands still and swings once per attackPeriod while the target stays within attackDistMax
    /// and lives. After each swing it rolls specialAttackChance to end the loop.
    /// </summary>
    protected override System.Collections.IEnumerator Attack() {
        _stateRunning = true;
        bool isSpecialAttack = false;
        _animator.SetInteger("State", 0);
        _agent.isStopped = true;

        // 999 is a "no target" distance, so the loop is skipped for any attackDistMax below it.
        float distToTarget = 999;
        if (_hasChasedTarget) distToTarget = (_chasedTarget.position - transform.position).magnitude;

        while (alive && distToTarget <= attackDistMax && _hasChasedTarget && !needHeal && !isSpecialAttack) {
            if (_hasChasedVulnerable) {
                _hasChasedVulnerable = _chasedVulnerable != null && _chasedVulnerable.hp.Value > 0;
            }

            if (_hasChasedPlayer) {
                _hasChasedPlayer = _chasedPlayer.hp.Value > 0;
            }

            if (_hasChasedVulnerable || _hasChasedPlayer) {
                SetAnimatorMoveSpeed(0);
                // The integer Random.Range upper bound is exclusive, so with
                // attackAnimationsAmount 3 the trigger is "Attack 1" to "Attack 3".
                int attackAnimation = Random.Range(1, attackAnimationsAmount + 1);
                _networkAnimator.SetTrigger("Attack " + attackAnimation);
                SoundManager.Instance.PlayServerRpc(SoundEvent.BossAttackMelee, _soundEmitterTransform.position);
                yield return new WaitForSeconds(attackPeriod);

                if (Random.Range(0, 101) <= specialAttackChance) isSpecialAttack = true;
            }

            // A dead vulnerable or player clears the target flags, which ends the loop; a player
            // death also retargets through OnPlayerDeath.
            if (_hasChasedVulnerable) {
                if (_chasedVulnerable.hp.Value > 0) {
                    distToTarget = Vector3.Distance(_chasedVulnerable.transform.position, transform.position);
                }
                else {
                    _hasChasedVulnerable = false;
                    _hasChasedTarget = false;
                    RemoveChasedVulnerable(_chasedVulnerable);
                }
            }
            else if (_hasChasedPlayer) {
                if (_chasedPlayer.hp.Value > 0) {
                    distToTarget = Vector3.Distance(_chasedPlayer.transform.position, transform.position);
                }
                else {
                    _hasChasedPlayer = false;
                    _hasChasedTarget = false;
                    OnPlayerDeath(_chasedPlayer);
                }
            }
        }

        _stateRunning = false;

        // The next state is picked in priority order: heal, then chase a target that moved out of
        // range, then a rolled special attack.
        if (alive) {
            if (needHeal) {
                needHeal = false;
                SetState(State.BossAttack4);
            }
            else if (_hasChasedTarget && distToTarget > attackDistMax) {
                destPoint = _chasedTarget.position;
                SetState(State.Chase);
            }
            else if (isSpecialAttack) {
                InvokeSpecialAttack();
            }
        }
    }

    /// <summary>
    /// Adds healthRegenPerSecond times the player count each second until HP reaches hpInit. The
    /// count is read once, so with 10 regen and 3 players each tick adds 30.
    /// </summary>
    protected override System.Collections.IEnumerator HpRegen() {
        int playersCount = PlayerManager.Instance.players.Count;
        while (_vulnerable.hp.Value < _vulnerable.hpInit) {
            _vulnerable.hp.Value += (ushort)(healthRegenPerSecond * playersCount);
            yield return waitSecond;
        }
    }

    /// <summary>
    /// Restores full HP; used when the boss resets after losing all players.
    /// </summary>
    private void SetMaxHp() {
        _vulnerable.hp.Value = _vulnerable.hpMax.Value;
    }

    /// <summary>
    /// Shows or hides the heal particle objects on every client.
    /// </summary>
    [ClientRpc]
    private void ToggleHealParticlesClientRpc(bool newValue) {
        foreach (var particle in healParticles) {
            particle.SetActive(newValue);
        }
    }

    /// <summary>
    /// Walks at walkSpeed to _specificWalkPoint projected onto the terrain, then returns to Idle
    /// with canWalk cleared.
    /// </summary>
    protected override System.Collections.IEnumerator WalkToSpecificPoint() {
        _stateRunning = true;
        RemoveChasedPlayer();
        _animator.SetInteger("State", 1);

        destPoint = SpawnManager.Instance.GetTerrainPoint(_specificWalkPoint);
        // Enabled first so SetDestination works even if the agent was left disabled.
        _agent.enabled = true;
        _agent.SetDestination(destPoint);
        _agent.speed = walkSpeed;
        _agent.isStopped = false;
        canWalk = true;

        bool reached = false;
        while (alive && !reached) {
            if (!_agent.pathPending) {
                // Arrival requires the agent to be on the NavMesh and within its stopping
                // distance.
                if (_agent.isOnNavMesh && _agent.remainingDistance <= _agent.stoppingDistance) {
                    reached = true;
                }

                SetAnimatorMoveSpeed(_agent.velocity.magnitude / chaseSpeed);
            }

            if (!reached) {
                yield return waitIdle;
            }
        }

        _stateRunning = false;

        if (alive) {
            canWalk = false;
            SetState(State.Idle);
        }
    }

    /// <summary>
    /// Only the server runs the base death handling and closes the summon portals.
    /// </summary>
    protected override void OnDeath() {
        if (!IsServer) return;

        base.OnDeath();
        CaveSpawnManager.Instance.SetPortalsClientRpc(false);
    }

    /// <summary>
    /// Maps the rotation index to the state named "BossAttack" plus the index. For example, index 3
    /// gives BossAttack3, then 4 exceeds the default amount 3 and wraps to 1.
    /// </summary>
    private void InvokeSpecialAttack() {
        Enum.TryParse("BossAttack" + currentSpecialAttackIndex, out State bossAttack);
        SetState(bossAttack);
        currentSpecialAttackIndex++;
        if (currentSpecialAttackIndex > specialAttacksAmount) {
            currentSpecialAttackIndex = 1;
        }
    }

    /// <summary>
    /// Starts the projectile cast; projectiles are launched by OnAnim when the animation sends
    /// "BossAttack1". The 2.5 s wait covers the cast before returning to Chase.
    /// </summary>
    protected virtual System.Collections.IEnumerator BossAttack1() {
        _stateRunning = true;
        _animator.SetInteger("State", 0);
        _agent.isStopped = true;
        SetAnimatorMoveSpeed(0f);
        _networkAnimator.SetTrigger("BossAttack1");
        SoundManager.Instance.PlayServerRpc(SoundEvent.BossFireballCast, _soundEmitterTransform.position);

        yield return new WaitForSeconds(2.5f);

        _stateRunning = false;
        SetState(State.Chase);
    }

    /// <summary>
    /// Spike cast; OnAnim spawns the spikes on the "BossAttack2" event, and Chase resumes after 3
    /// s.
    /// </summary>
    protected virtual System.Collections.IEnumerator BossAttack2() {
        _stateRunning = true;
        _animator.SetInteger("State", 0);
        _agent.isStopped = true;
        SetAnimatorMoveSpeed(0f);
        _networkAnimator.SetTrigger("BossAttack2");
        SoundManager.Instance.PlayServerRpc(SoundEvent.BossSpikeCast, _soundEmitterTransform.position);

        yield return new WaitForSeconds(3f);

        _stateRunning = false;
        SetState(State.Chase);
    }

    /// <summary>
    /// Explosion cast; OnAnim applies damage and knockback on the "BossAttack3" event, and Chase
    /// resumes after 3.5 s.
    /// </summary>
    protected virtual System.Collections.IEnumerator BossAttack3() {
        _stateRunning = true;
        _animator.SetInteger("State", 0);
        _agent.isStopped = true;
        SetAnimatorMoveSpeed(0f);
        _networkAnimator.SetTrigger("BossAttack3");
        SoundManager.Instance.PlayServerRpc(SoundEvent.BossAttackExplosion, _soundEmitterTransform.position);

        yield return new WaitForSeconds(3.5f);

        _stateRunning = false;
        SetState(State.Chase);
    }

    /// <summary>
    /// Heal phase: rises 5 units over 2.6 s, regenerates and opens summons for 10 s, then descends
    /// and resumes Chase.
    /// </summary>
    protected virtual System.Collections.IEnumerator BossAttack4() {
        _stateRunning = true;
        _animator.SetInteger("State", 0);
        _agent.isStopped = true;
        // The agent is disabled so the tween, not the agent, drives the position while flying.
        _agent.enabled = false;
        SetAnimatorMoveSpeed(0f);
        _networkAnimator.SetTrigger("BossAttack4");
        flyTween = transform.DOMoveY(transform.position.y + 5f, 2.6f).SetEase(Ease.InOutBack);

        yield return new WaitForSeconds(2.6f);

        healCoroutine = StartCoroutine(HpRegen());
        ToggleHealParticlesClientRpc(true);

        StartCoroutine(SpawnSummons(10));

        yield return new WaitForSeconds(10f);

        if (healCoroutine != null) {
            StopCoroutine(healCoroutine);
        }

        _networkAnimator.SetTrigger("FlyDown");
        ToggleHealParticlesClientRpc(false);
        // The descent is relative to the current height, mirroring the 5-unit rise.
        flyTween = transform.DOMoveY(transform.position.y - 5f, 1.6f).SetEase(Ease.InOutBack);

        yield return new WaitForSeconds(2.6f);

        // The agent is re-enabled only after landing, before chasing again.
        _agent.enabled = true;
        _agent.isStopped = false;

        _stateRunning = false;
        SetState(State.Chase);
    }

    /// <summary>
    /// Opens the summon portals on clients, spawns summons, and closes the portals after waitTime
    /// seconds.
    /// </summary>
    private System.Collections.IEnumerator SpawnSummons(int waitTime) {
        if (CurrentState == State.Death) {
            yield return null;
        }
        CaveSpawnManager.Instance.SetPortalsClientRpc(true);
        CaveSpawnManager.Instance.SpawnSummons();

        yield return new WaitForSeconds(waitTime);

        CaveSpawnManager.Instance.SetPortalsClientRpc(false);
    }

    /// <summary>
    /// Animation events are acted on only on the server. "Hit" damages the target only if it is
    /// within attackDistMax and inside attackAngle of the facing direction, preferring a live
    /// vulnerable over a player.
    /// </summary>
    protected override void OnAnim(string animString) {
        if (!IsServer) return;

        if (animString == "Hit" && _hasChasedTarget) {
            Vector3 toChasedTarget = _chasedTarget.position - transform.position;
            float angle = Vector3.Angle(toChasedTarget, transform.forward);

            if (toChasedTarget.magnitude <= attackDistMax && angle < attackAngle) {
                if (_hasChasedVulnerable && _chasedVulnerable.hp.Value > 0) {
                    _chasedVulnerable.Hit((ushort)attackPower);
                }
                else if (_hasChasedPlayer && _chasedPlayer.hp.Value > 0) {
                    _chasedPlayer.HitClientRpc(attackPower, transform.position, attackDistMax, EffectsController.EffectType.Physical);
                }

                if (_debugLog) {
                    Debug.Log(string.Format("Hit {0}, {1}", toChasedTarget.magnitude, angle));
                }
            }
        }

        if (animString == "BossAttack1") {
            SpawnProjectiles();
        }

        if (animString == "BossAttack2") {
            SpawnSpikes();
        }

        if (animString == "BossAttack3") {
            Explosion();
        }
    }

    /// <summary>
    /// Damages each boss-room player within explosionAttackRadius and knocks them back. The
    /// horizontal direction is scaled by horizontalExplosionForce and the vertical part is replaced
    /// by verticalExplosionForce, so a player due east gets (h, v, 0).
    /// </summary>
    private void Explosion() {
        foreach (PlayerNet player in CaveQuestController.Instance.GetPlayersInBossRoom()) {
            if (Vector3.Distance(player.transform.position, transform.position) <= explosionAttackRadius) {
                player.HitClientRpc((short)explosionAttackPower, transform.position, explosionAttackRadius, EffectsController.EffectType.Physical);
                Vector3 direction = (player.transform.position - transform.position).normalized;
                direction.y = verticalExplosionForce;
                direction.x *= horizontalExplosionForce;
                direction.z *= horizontalExplosionForce;
                player.AddForceToPlayerClientRpc(direction);
            }
        }

        // The shake reaches twice the damage radius.
        ShakeManager.Instance.InvokeShake(transform.position, explosionAttackRadius * 2);

        PlayExplosionParticlesClientRpc();
    }

    /// <summary>
    /// Launches one homing projectile per boss-room player within range, aimed at that player's
    /// transform plus projectileTargetOffset.
    /// </summary>
    private void SpawnProjectiles() {
        foreach (PlayerNet player in CaveQuestController.Instance.GetPlayersInBossRoom()) {
            if (Vector3.Distance(player.transform.position, transform.position) <= homingProjectileAttackRadius) {
                CDEManager.Instance.LaunchHomingProjectile(projectile, projectileSpawnPos.position, transform.rotation, player.transform, projectileTargetOffset);
            }
        }
    }

    /// <summary>
    /// Spawns one spike under each boss-room player within spikeAttackRadius, with a sound at each
    /// player.
    /// </summary>
    private void SpawnSpikes() {
        foreach (PlayerNet player in CaveQuestController.Instance.GetPlayersInBossRoom()) {
            if (Vector3.Distance(player.transform.position, transform.position) <= spikeAttackRadius) {
                SpawnSpike(player.transform);
                SoundManager.Instance.PlayServerRpc(SoundEvent.BossSpikeAppear, player.transform.position);
            }
        }
    }

    /// <summary>
    /// Instantiated locally, then Spawn replicates it through Netcode; it is reached only through
    /// the server-only OnAnim.
    /// </summary>
    private void SpawnSpike(Transform targetPosition) {
        var position = SpawnManager.Instance.GetTerrainPoint(targetPosition.position);
        var spike = Instantiate(spikePrefab, position, Quaternion.identity);
        spike.Spawn();
    }

    [ClientRpc]
    private void PlayExplosionParticlesClientRpc() {
        explosionParticle.Play();
    }

    /// <summary>
    /// Only the exit of the currently chased player matters: the boss retargets the nearest
    /// remaining player or resets if none is left.
    /// </summary>
    public void OnPlayerExitBossRoom(PlayerNet player) {
        if (player == _chasedPlayer) {
            RemoveChasedPlayer();
            if (GetNearestPlayer(out var chasePlayer, out _)) {
                SetChasedPlayer(chasePlayer);
            }
            else {
                StartCoroutine(ResetOnAbsentPlayers());
            }
        }
    }

    /// <summary>
    /// Being hit in a non-attacking state, or while attacking a vulnerable, retargets the nearest
    /// player. The first such hit also starts a special attack and summons.
    /// </summary>
    protected override void OnHit() {
        if (CurrentState == State.Idle || CurrentState == State.Walk ||
            CurrentState == State.WalkToSpecificPoint || CurrentState == State.Tired ||
            CurrentState == State.Chase || (CurrentState == State.Attack && _hasChasedVulnerable)) {
            if (GetNearestPlayer(out var player, out _)) {
                SetChasedPlayer(player);
                if (!isAgred) {
                    InvokeSpecialAttack();
                    StartCoroutine(SpawnSummons(10));
                    isAgred = true;
                    OnBossIsAgredStateChanged?.Invoke(isAgred);
                }
            }
        }

        // Only one threshold is consumed per hit. With thresholds 2250, 1500 and 750, a hit down
        // to 1400 consumes 2250, and the next hit consumes 1500.
        if (healSteps.Count > 0 && _vulnerable.hp.Value <= healSteps[0]) {
            healSteps.RemoveAt(0);
            needHeal = true;
        }

        _animator.SetTrigger("Hit");
    }

    /// <summary>
    /// Pushes the regen ceiling used by HpRegen to clients, truncating to ushort.
    /// </summary>
    [ClientRpc]
    public void UpdateInitHpClientRpc(int newValue) {
        var updatedValue = (ushort)newValue;
        _vulnerable.hpInit = updatedValue;
    }

    /// <summary>
    /// Forgets the dead player as a danger and retargets the nearest live player in the boss room,
    /// or resets if none remains.
    /// </summary>
    public override void OnPlayerDeath(PlayerNet p) {
        RemoveDangerTo(p);
        if (GetNearestPlayer(out var player, out _))
            SetChasedPlayer(player);
        else
            StartCoroutine(ResetOnAbsentPlayers());
    }

    /// <summary>
    /// Considers only living players inside the boss room. 999 marks "none", and a player whose
    /// distance throws is logged and skipped because its distance stays 999.
    /// </summary>
    protected override bool GetNearestPlayer(out PlayerNet playerNet, out float distToPlayer) {
        float minDist = 999;
        var players = CaveQuestController.Instance.GetPlayersInBossRoom();
        PlayerNet nearestPlayer = null;

        foreach (PlayerNet p in players) {
            float dist = 999;
            if (p.hp.Value != 0) {
                try {
                    dist = Vector3.Distance(p.transform.position, transform.position);
                }
                catch (Exception e) {
                    Debug.Log(string.Format("CreatureHostile.GetNearestPlayer {0}, {1}, {2}", p == null, p.transform == null, transform == null));
                    Debug.LogError(e.Message);
                }

                if (dist < minDist) {
                    minDist = dist;
                    nearestPlayer = p;
                }
            }
        }

        // Any player closer than 998 units counts as found.
        if (minDist < 998) {
            playerNet = nearestPlayer;
            distToPlayer = minDist;
            return true;
        }

        distToPlayer = 999;
        playerNet = null;
        return false;
    }

    /// <summary>
    /// Drops aggro and all targets and sets spawnPoint as the walk target. After one second it
    /// restores full HP and walks back.
    /// </summary>
    private System.Collections.IEnumerator ResetOnAbsentPlayers() {
        isAgred = false;
        OnBossIsAgredStateChanged?.Invoke(isAgred);
        _chasedPlayer = null;
        _hasChasedPlayer = false;
        _chasedVulnerable = null;
        _hasChasedVulnerable = false;
        _chasedTarget = null;
        _hasChasedTarget = false;
        _specificWalkPoint = spawnPoint;
        yield return new WaitForSeconds(1f);
        SetMaxHp();
        SetState(State.WalkToSpecificPoint);
    }

    /// <summary>
    /// Builds thresholds at 75%, 50% and 25% with integer math. For example, 3000 gives a step of
    /// 750 and thresholds 2250, 1500, 750.
    /// </summary>
    public void SetBossHealSteps(int maxHealth) {
        int healStep = 25 * maxHealth / 100;

        healSteps = new List<int> { healStep * 3, healStep * 2, healStep };
    }

    /// <summary>
    /// Max HP is the player count times healthPerPlayer. For example, 4 players times 750 gives
    /// 3000, and the ushort cast wraps products above 65535.
    /// </summary>
    public void ScaleHpByPlayersCount() {
        ushort hp = (ushort)(PlayerManager.Instance.players.Count * healthPerPlayer);
        SetBossHealSteps(hp);
        _vulnerable.hpMax.Value = hp;
        _vulnerable.hp.Value = hp;
        // Also sets hpInit on clients, which HpRegen regenerates up to.
        UpdateInitHpClientRpc(hp);
    }
}
