/*
 * Keeps one Steam client session alive across scenes for single-player play. Awake initializes the
 * client and sets the Steam-solo transport type, Start waits for a valid client before storing the
 * player name, Update pumps Steam callbacks every frame, and OnDestroy shuts the client down.
 */
using System;
using System.Collections;
using Steamworks;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SteamSolo : MonoBehaviour
{
	private bool _debugLog;

	public uint steamAppId;

    void Awake()
    {
		_debugLog = !DebugLog.Instance.logNothing && (DebugLog.Instance.logAll || DebugLog.Instance.netManager);

		// Persisting keeps callbacks running and delays Shutdown until this object is destroyed.
		DontDestroyOnLoad(gameObject);

		try
		{
        	SteamClient.Init(steamAppId, false);
		}
		catch (Exception e)
		{
			Debug.LogError(string.Format("SteamSolo.Awake - Caught an exeption during initialization of Steam client: {0}", e));
		}

		Master.Instance.netTransportType = Master.NetTransportType.SteamSolo;
    }

    IEnumerator Start()
    {
        yield return new WaitUntil(() => SteamClient.IsValid);

		Debug.Log("SteamSolo.Start " + SteamClient.Name);

		Master.Instance.platformPlayerName = SteamClient.Name;

		// Fixing load when in Game scene
		if (SceneManager.GetActiveScene().name != Master.Instance.mainMenuSceneName)
		{
			Master.Instance.LoadMenu();
		}
    }

    void Update()
    {
        SteamClient.RunCallbacks();
    }

	void OnDestroy() 
	{
		SteamClient.Shutdown();
	}
}
