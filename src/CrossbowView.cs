/*
 * Hides the bolt model when the sibling GunTool reports Fire and shows it on Reload, subscribing
 * in Awake and unsubscribing in OnDestroy.
 */
using UnityEngine;

public class CrossbowView : MonoBehaviour {
    private GunTool _gunTool;
    public GameObject boltModel;

    void Awake()
    {
        _gunTool = GetComponent<GunTool>();
        _gunTool.onState += OnGunToolState;
    }

    void OnDestroy()
    {
        _gunTool.onState -= OnGunToolState;
    }

    void OnGunToolState(GunTool.State s)
    {
        // Any other state leaves the bolt as it is.
        if(s == GunTool.State.Fire)
        {
            boltModel.SetActive(false);
        }
        else if(s == GunTool.State.Reload)
        {
            boltModel.SetActive(true);
        }
    }
}
