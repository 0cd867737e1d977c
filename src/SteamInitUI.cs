/*
 * On start, shows errWin if the Steam client is not valid; Quit hands off to Master.
 */
using UnityEngine;
using UnityEngine.UI;

public class SteamInitUI : MonoBehaviour
{
    public GameObject errWin;

    void Start()
    {
        if (! Steamworks.SteamClient.IsValid)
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
