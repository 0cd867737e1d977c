/*
 * Keeps cave visuals and ambience in step with which side of the entrance trigger the local player
 * last left by. On the server, it also keeps the owner ids of players inside. Awake gathers the
 * cave interior's enabled renderers and lights, and network spawn hides them on every peer.
 * Crossing the trigger, teleporting and server-side player despawn each update the id list, then
 * give the spawn manager the count before and after the change. The teleport handler is attached
 * only while the local player is in the cave, and it runs the same exit steps that leaving on foot
 * would.
 */
using Unity.Netcode;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CaveEnter : NetworkBehaviour
{
    [SerializeField] private CaveSpawnManager caveSpawnManager;
    [SerializeField] private GameObject caveInside;

    public MeshRenderer[] meshRenderers;
    public Light[] lights;

    /// <summary>
    /// Filled only on the server; Contains checks before Add keep each id at most once.
    /// </summary>
    private List<ulong> entrancedPlayersIds = new List<ulong>();
    /// <summary>
    /// Count before the latest change to the tracked ids, passed to the manager as the previous
    /// count.
    /// </summary>
    private int prevEntrancesCount;

    [InspectorButton("BakeMeshRenderers")] public bool bakeMeshRenderers;
    [InspectorButton("BakeLights")] public bool bakeLights;

    /// <summary>
    /// Keeps only renderers enabled at bake time, since those are the ones later switched on and
    /// off; without the true flag, inactive children are skipped.
    /// </summary>
    private void BakeMeshRenderers()
    {
        var caveMeshRenderers = new List<MeshRenderer>(caveInside.GetComponentsInChildren<MeshRenderer>());

        // Walks backward so RemoveAt doesn't shift entries not yet checked.
        for (var i = caveMeshRenderers.Count - 1; i >= 0; i--)
        {
            if (!caveMeshRenderers[i].enabled) caveMeshRenderers.RemoveAt(i);
        }

        meshRenderers = caveMeshRenderers.ToArray();
    }

    private void BakeLights()
    {
        // Unlike the renderer bake, passes true to include lights on inactive objects.
        var caveLights = new List<Light>(caveInside.GetComponentsInChildren<Light>(true));

        for (var i = caveLights.Count - 1; i >= 0; i--)
        {
            if (!caveLights[i].enabled) caveLights.RemoveAt(i);
        }

        lights = caveLights.ToArray();
    }

    /// <summary>
    /// Rebuilds both arrays from the scene on load, replacing whatever was baked in the inspector.
    /// </summary>
    private void Awake()
    {
        BakeMeshRenderers();
        BakeLights();
    }

    public override void OnNetworkSpawn()
    {
        base.OnNetworkSpawn();

        // The cave starts hidden for everyone; a client shows it only when its own player crosses
        // inward.
        foreach (var meshRenderer in meshRenderers) meshRenderer.enabled = false;
        foreach (var _light in lights) _light.enabled = false;

        if (IsServer)
        {
            // Only the server holds the id list, so only it must drop players who despawn while
            // inside.
            PlayerManager.Instance.onPlayerDespawn += OnClientDisconnect;
        }
    }

    public override void OnNetworkDespawn()
    {
        base.OnNetworkDespawn();

        if (IsServer)
            PlayerManager.Instance.onPlayerDespawn -= OnClientDisconnect;
    }

    private void OnTriggerExit(Collider other)
    {
        if (Utils.TryGetComponentInParent<PlayerNet>(other, out PlayerNet playerNet))
        {
            if (IsServer)
            {
                // Snapshot taken before the list changes so the manager can compare old and new
                // counts.
                prevEntrancesCount = entrancedPlayersIds.Count;
            }

            var playerOwnerId = playerNet.OwnerClientId;

            // Uses world z, not the trigger's local axis: ending at greater z than the trigger
            // counts as leaving the cave, so visuals go off and the id is removed.
            var isInside = playerNet.transform.position.z > transform.position.z;
            if (isInside)
            {
                // Rendering, lighting, reverb and music change only on the client that controls
                // this player.
                if (playerNet == PlayerNet.Instance)
                {
                    foreach (var meshRenderer in meshRenderers) meshRenderer.enabled = false;
                    foreach (var _light in lights) _light.enabled = false;
                    playerNet.onTeleport -= OnPlayerTeleport;
                    DayNight.Instance.ResetEnvLightColor(1f);
                    SoundManager.Instance.SetCaveReverb(false);
                    GameMusic.Instance.SetArea(GameMusic.Area.None);
                }

                if (IsServer)
                {
                    if (entrancedPlayersIds.Contains(playerOwnerId)) entrancedPlayersIds.Remove(playerOwnerId);
                }
            }
            else
            {
                if (playerNet == PlayerNet.Instance)
                {
                    foreach (var meshRenderer in meshRenderers) meshRenderer.enabled = true;
                    foreach (var _light in lights) _light.enabled = true;
                    playerNet.onTeleport += OnPlayerTeleport;
                    DayNight.Instance.SetStaticEnvLightColor(DayNight.Instance.nightEnvLightColor, 1f);
                    SoundManager.Instance.SetCaveReverb(true);
                    GameMusic.Instance.SetArea(GameMusic.Area.Cave);
                }

                if (IsServer)
                {
                    if (!entrancedPlayersIds.Contains(playerOwnerId)) entrancedPlayersIds.Add(playerOwnerId);
                }
            }

            if (IsServer)
            {
                // Called on every server-side crossing, even when nothing changed, e.g. previous 2
                // and new 2 when a tracked player exits inward again.
                caveSpawnManager.CheckOnEntrance(prevEntrancesCount, entrancedPlayersIds.Count);
            }
        }
    }
    
    /// <summary>
    /// A teleport moves the player without crossing the trigger, so this runs the exit steps
    /// directly, resetting light with 0 where walking out uses 1.
    /// </summary>
    private void OnPlayerTeleport(PlayerNet playerNet)
    {
        foreach (var meshRenderer in meshRenderers) meshRenderer.enabled = false;
        foreach (var _light in lights) _light.enabled = false;
        playerNet.onTeleport -= OnPlayerTeleport;
        DayNight.Instance.ResetEnvLightColor(0);

        if (IsServer)
        {
            prevEntrancesCount = entrancedPlayersIds.Count;
            // If the id isn't listed, Remove returns false and the manager still gets equal
            // counts.
            entrancedPlayersIds.Remove(playerNet.OwnerClientId);
            caveSpawnManager.CheckOnEntrance(prevEntrancesCount, entrancedPlayersIds.Count);
        }
    }

    private void OnClientDisconnect(PlayerNet playerNet)
    {
        playerNet.onTeleport -= OnPlayerTeleport;
        prevEntrancesCount = entrancedPlayersIds.Count;
        // Notifies the manager only if the player was inside, e.g. 3 becoming 2.
        if (entrancedPlayersIds.Remove(playerNet.OwnerClientId))
            caveSpawnManager.CheckOnEntrance(prevEntrancesCount, entrancedPlayersIds.Count);
    }

    private IEnumerator DisableCaveAfterDelay()
    {
        yield return new WaitForSeconds(1f);
        caveInside.SetActive(false);
    }
}
