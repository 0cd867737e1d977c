/*
 * Any collider entering this trigger asks the server to raise the kissed-orc event.
 */
using Unity.Netcode;
using UnityEngine;

public class OrcTower : MonoBehaviour
{
    public HermitQuestController hermitQuestController;

    private void OnTriggerEnter(Collider other)
    {
        hermitQuestController.SendKissedOrcEventServerRpc();
    }
}
