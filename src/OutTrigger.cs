using UnityEngine;

/// <summary>
/// ChildTrigger for an object outside the receiver's hierarchy: the receiver is set by
/// SetParentTrigger, and trigger events before that go nowhere.
/// </summary>
public class OutTrigger : MonoBehaviour
{
    IParentTrigger _pt;
    Collider _col;

    void Awake()
    {
        _col = GetComponent<Collider>();
    }

    public void SetParentTrigger(IParentTrigger pt)
    {
        _pt = pt;
    }

    void OnTriggerEnter(Collider other)
    {
        _pt?.OnChildTriggerEnter(_col, other);
    }

    void OnTriggerExit(Collider other)
    {
        _pt?.OnChildTriggerExit(_col, other);
    }

    void OnTriggerStay(Collider other)
    {
        _pt?.OnChildTriggerStay(_col, other);
    }
}
