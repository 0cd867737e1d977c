/*
 * Server-driven homing projectile that steers toward its target transform each physics step and
 * damages that player by distance rather than by raycast. On spawn it first flies a short burst at
 * startImpulseSpeed toward a randomly offset aim point, then restores its normal speed and offset.
 * It ends within 1.5 units of the target or after maxFlyTime, despawning its network object.
 */
using System.Collections;
using UnityEngine;
using Unity.Netcode;

public class HomingHostileProjectile : ProjectileBase
{
    [SerializeField]
    protected GameObject destroyParticle;
    [SerializeField]
    private float rotationSpeed = 1000;
    [SerializeField]
    private float maxFlyTime = 5;

    [SerializeField]
    private float startImpulseDuration = 1.0f;
    [SerializeField]
    private float startImpulseSpeed = 8.0f;
    [SerializeField]
    private float minStartImpulseOffset = -5.0f;
    [SerializeField]
    private float maxStartImpulseOffset = 5.0f;

    private float defaultSpeed;
    private Vector3 defaultOffset;

    private PlayerNet player;

    public override void OnNetworkSpawn()
    {
        base.OnNetworkSpawn();

        if (IsServer == false)
        {
            return;
        }

        _velocity = transform.forward * speed;

        StartCoroutine(StartImpulse());

        // Cached because HandleCollision damages this PlayerNet directly.
        player = target.GetComponent<PlayerNet>();
    }

    IEnumerator StartImpulse()
    {
        defaultSpeed = speed;
        defaultOffset = offset;

        speed = startImpulseSpeed; ;

        var randomX = UnityEngine.Random.Range(minStartImpulseOffset, maxStartImpulseOffset);
        // The vertical offset is drawn from 0 upward only, so the burst never aims below the
        // target; the horizontal offset spans -5 to 5 by default.
        var randomY = UnityEngine.Random.Range(0, maxStartImpulseOffset);

        offset = new Vector3(randomX, randomY, 0);

        yield return new WaitForSeconds(startImpulseDuration);

        speed = defaultSpeed;
        offset = defaultOffset;
    }

    protected override void FixedUpdate()
    {
        if (IsServer == false || target == null || _active == false) return;

        _flyTime += Time.fixedDeltaTime;

        Vector3 newForward = transform.forward;

        Vector3 targetDir = (target.position + offset - transform.position);
        // At a 0.02 s step the default turn limit is 1000 × 0.02 = 20 radians, more than a half
        // turn, so the heading reaches the target direction at once.
        newForward = Vector3.RotateTowards(transform.forward, targetDir, rotationSpeed * Time.fixedDeltaTime, 0.0f);

        // Moves along the previous step's heading; the new heading takes effect next step.
        transform.Translate(Vector3.forward * Time.fixedDeltaTime * speed, Space.Self);
        transform.rotation = Quaternion.LookRotation(newForward);

        HandleCollision();

        if (_flyTime > maxFlyTime)
        {
            Destroy();
        }
    }

    /// <summary>
    /// Separate from the base HandleCollision(p1, p2), which this class's FixedUpdate never calls;
    /// only the master copy deals damage.
    /// </summary>
    protected void HandleCollision()
    {
        if (master)
        {
            if (Vector3.Distance(transform.position, target.position) <= 1.5f)
            {
                var effCont = player.GetComponent<EffectsController>();
                OnHit?.Invoke(effCont);
                player.HitServerRpc((short)damage, EffectsController.EffectType.Physical);

                Destroy();
            }
        }
    }

    protected override void Destroy()
    {
        _active = false;

        if (destroyParticle != null)
        {
            Instantiate(destroyParticle, transform.position, Quaternion.identity);
        }

        GetComponent<NetworkObject>().Despawn();

        if (_impactSoundEvent != SoundEvent.None)
        {
            SoundManager.Instance.Play(_impactSoundEvent, transform.position);
        }
    }
}
