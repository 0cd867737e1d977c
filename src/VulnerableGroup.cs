using Unity.Netcode;
using UnityEngine;

/// <summary>
/// The Vulnerables under this object, which a quest controller sets up together on the server
/// before they spawn: allDead or maxAliveCount (the rest are deactivated at Start, after the scene's
/// objects have spawned) and their invincibility.
/// </summary>
public class VulnerableGroup : MonoBehaviour
{
    public bool allDead;
    public byte maxAliveCount = byte.MaxValue;

    private bool _debugLog;
    private Vulnerable[] _vulnerables;

    void Awake()
    {
        _debugLog = !DebugLog.Instance.logNothing && (DebugLog.Instance.logAll || DebugLog.Instance.vulnerableGroup);
    }

    void Start()
    {
        if (!NetworkManager.Singleton.IsServer) return;

        var vulnerables = GetVulnerables();
        int aliveCount = allDead ? 0 : Mathf.Min(maxAliveCount, vulnerables.Length);
        for (int i = aliveCount; i < vulnerables.Length; i++)
        {
            vulnerables[i].isActive.Value = false;
        }

        if (_debugLog) Debug.Log($"VulnerableGroup.Start {name} count={vulnerables.Length}, alive={aliveCount}");
    }

    public Vulnerable[] GetVulnerables()
    {
        if (_vulnerables == null) _vulnerables = GetComponentsInChildren<Vulnerable>(true);
        return _vulnerables;
    }

    /// <summary>
    /// Spawned ones change now; the others take it as their initial value when they spawn.
    /// </summary>
    public void SetInvinsible(bool value)
    {
        if (_debugLog) Debug.Log($"VulnerableGroup.SetInvinsible {name} {value}");

        foreach (var vulnerable in GetVulnerables())
        {
            vulnerable.initInvinsible = value;
            if (vulnerable.IsSpawned) vulnerable.invinsible.Value = value;
        }
    }
}
