/*
 * Lets a parent object handle collision enter, exit and stay events reported for a child collider.
 */
using UnityEngine;

public interface IParentCollider
{
    void OnChildCollisionEnter(Collider child, Collision collision);
    void OnChildCollisionExit(Collider child, Collision collision);
    void OnChildCollisionStay(Collider child, Collision collision);
}
