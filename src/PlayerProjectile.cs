/*
 * Player-fired projectile that raycasts each movement step. On the master copy, it passes the hit
 * direction, point and normal to a Vulnerable found through the struck rigidbody.
 */
using UnityEngine;

public class PlayerProjectile : ProjectileBase
{
    public ushort weaponDataId = 0;

    protected override void HandleCollision(Vector3 p1, Vector3 p2)
    {
        var velocity = p2 - p1;
        var ray = new Ray(p1, velocity);
        var rayLen = velocity.magnitude;

        if (Physics.Raycast(ray, out var hit, rayLen, interactiveLM, QueryTriggerInteraction.Ignore))
        {
            if (master && Utils.TryGetComponentInParent<Interactive>(hit.rigidbody, out var interactive))
            {
                Debug.Log($"- has interactive");

                // Layer is a flag set, and damage needs its Vulnerable bit.
                if ((interactive.layer & Interactive.Layer.Vulnerable) != 0 &&
                    Utils.TryGetComponentInParent<Vulnerable>(interactive, out var vulnerable))
                {
                    Debug.Log($"- has vulnerable");

                    var rayDir = transform.forward;
                    var rayPoint = hit.point;
                    var rayNormal = hit.normal;
                    vulnerable.Hit(damage, weaponDataId, rayDir, rayPoint, rayNormal);
                }
            }

            // Any raycast hit removes the projectile, on every copy, whether or not damage was
            // dealt.
            Destroy();
        }
    }
}
