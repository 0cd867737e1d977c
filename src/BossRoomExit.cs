/*
 * On the server only, tells the assigned boss cultist when a player leaves this trigger on its
 * forward side.
 */
using UnityEngine;

public class BossRoomExit : MonoBehaviour
{
    [HideInInspector] public BossCultist bossCultist;
    private void OnTriggerExit(Collider other)
    {
        if (Utils.TryGetComponentInParent<PlayerNet>(other, out PlayerNet playerNet))
        {
            // Local z above zero means the player ended up in front of the exit, not back inside.
            var isTrueExit = transform.InverseTransformPoint(playerNet.transform.position).z > 0f;
            var isServer = Unity.Netcode.NetworkManager.Singleton.IsServer;
            if (isTrueExit && isServer) bossCultist.OnPlayerExitBossRoom(playerNet);
        }
    }
}
