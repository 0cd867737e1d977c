/*
 * Relays trigger enter, stay and exit events on this collider to the nearest IParentTrigger above
 * it, tagged with this collider. If none is found, it logs and deactivates its object.
 */
using UnityEngine;

public class ChildTrigger : MonoBehaviour
{
    IParentTrigger _pt;
    Collider _col;

    void Awake()
    {
        _pt = GetComponentInParent<IParentTrigger>();

        if (_pt == null)
        {
            Debug.Log("ChildTrigger null");
            gameObject.SetActive(false);
        }

        _col = GetComponent<Collider>();
    }

    void OnTriggerEnter(Collider other)
    {
        _pt.OnChildTriggerEnter(_col, other);
    }

    void OnTriggerExit(Collider other)
    {
        _pt.OnChildTriggerExit(_col, other);
    }

    void OnTriggerStay(Collider other)
    {
        _pt.OnChildTriggerStay(_col, other);
    }
}
