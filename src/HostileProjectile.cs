/*
 * Enemy projectile that raycasts each movement step and damages a player or, failing that, a
 * Vulnerable it hits.
 */
using UnityEngine;

public class HostileProjectile : ProjectileBase
{
    protected override void HandleCollision(Vector3 p1, Vector3 p2)
    {
        var velocity = p2 - p1;
        var ray = new Ray(p1, velocity);
        var rayLen = velocity.magnitude;

        // Other hits, or any hit on a copy that isn't master, leave the projectile flying.
        if (Physics.Raycast(ray, out var hit, rayLen, interactiveLM, QueryTriggerInteraction.Ignore))
        {
            if (master && Utils.TryGetComponentInParent<PlayerNet>(hit.collider, out var playerNet))
            {
                var effCont = playerNet.GetComponent<EffectsController>();
                OnHit?.Invoke(effCont);
                // Passes a point two units behind the projectile along its heading.
                playerNet.HitClientRpc((short)damage,
                    transform.position - (transform.forward * 2));

                Destroy();
            }
            else if (master && hit.collider.TryGetComponent<Vulnerable>(out var vulnerable))
            {
                vulnerable.HitServerRpc(damage, 0);
                Destroy();
            }
        }
    }
}
