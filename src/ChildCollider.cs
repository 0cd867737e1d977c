/*
 * Forwards collision enter, stay and exit callbacks to the nearest IParentCollider on this object
 * or its parents. It passes its own collider so the receiver can tell which part was hit. Without
 * a receiver it logs and deactivates its object.
 */
using UnityEngine;

public class ChildCollider : MonoBehaviour
{
    Collider col;
    IParentCollider pc;

    void Awake()
    {
        pc = GetComponentInParent<IParentCollider>();

        if (pc == null)
        {
            Debug.Log("ChildTrigger null");
            gameObject.SetActive(false);
        }

        col = GetComponent<Collider>();
    }

    void OnCollisionEnter(Collision collision)
    {
        pc.OnChildCollisionEnter(col, collision);
    }

    void OnCollisionExit(Collision collision)
    {
        pc.OnChildCollisionExit(col, collision);
    }

    void OnCollisionStay(Collision collision)
    {
        pc.OnChildCollisionStay(col, collision);
    }
}
