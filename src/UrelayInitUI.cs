/*
 * Listens to UrelayManager's onAuth from Start until it is destroyed and opens errWin when
 * authentication reports false; Quit hands off to Master.
 */
using UnityEngine;
using UnityEngine.UI;

public class UrelayInitUI : MonoBehaviour
{
    public GameObject errWin;    // UGSWarning window

    void Start()
    {
        // Subscribing in Start means a result reported before Start runs is not seen.
        UrelayManager.Instance.onAuth += OnAuth;
    }

    void OnDestroy()
    {
        UrelayManager.Instance.onAuth -= OnAuth;
    }

    void OnAuth(bool v)
    {
        if (! v)
        {
            errWin.SetActive(true);
        }
    }

    // Called from UI
    public void Quit()
    {
        Master.Instance.Quit();
    }
}
