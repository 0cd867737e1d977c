/*
 * Lets a parent object handle trigger enter, exit and stay overlaps reported by a child collider.
 */
using UnityEngine;

public interface IParentTrigger
{
    void OnChildTriggerEnter(Collider child, Collider other);
    void OnChildTriggerExit(Collider child, Collider other);
    void OnChildTriggerStay(Collider child, Collider other);
}
