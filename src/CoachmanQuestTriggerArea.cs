/*
 * Boar delivery zone for the horse quest. When a boar on the Interactive layer enters a child
 * collider on the server, it raises a quest event for the horse quest and asks the coachman
 * controller to rebuild the boar dummies. The boar is then removed. The controller writes the
 * network flag that arms the zone: the visual part toggles on all peers and the collider only on
 * the server.
 */
using System;
using Unity.Netcode;
using UnityEngine;

public class CoachmanQuestTriggerArea : NetworkBehaviour, IParentTrigger
{
    [SerializeField] private CoachmanQuestController coachmanQuestController;
    [SerializeField] private QuestData _horseQuestData;
    [SerializeField] private GameObject _triggerAreaGO;
    [SerializeField] private GameObject _triggerAreaCollider;
    [NonSerialized] public NetworkVariable<bool> isTriggerActive = new();

    public override void OnNetworkSpawn()
    {
        base.OnNetworkSpawn();

        // Clients switch off the collider at spawn, so the trigger logic runs only on the server.
        if (!IsServer)
        {
            _triggerAreaCollider.SetActive(false);
        }
        isTriggerActive.OnValueChanged += OnTriggerAreaActive;
        // Applies the current flag immediately, since OnValueChanged fires only on later changes.
        OnTriggerAreaActive(false, isTriggerActive.Value);
    }

    public override void OnNetworkDespawn()
    {
        base.OnNetworkDespawn();
        isTriggerActive.OnValueChanged -= OnTriggerAreaActive;
    }

    public void OnChildTriggerEnter(Collider child, Collider other)
    {
        // For Interactive Layer
        var layer = LayerMask.NameToLayer("Interactive");
        // NameToLayer returns a layer index, so the object's layer index is compared with it.
        if (other.gameObject.layer != layer)
        {
            return;
        }
        
        // boar
        if (other.attachedRigidbody &&
            other.attachedRigidbody.TryGetComponent(out Spawnable spawnable) &&
            spawnable.type == Spawnable.Type.Boar)
        {
            // The horse quest event is raised before SpawnBoars, which reads the horse task value
            // to pick a dummy.
            Game.Instance.InvokeGameEvent(GameEvent.QuestEvent, _horseQuestData.id, (ushort)1);
            coachmanQuestController.SpawnBoars();
            SpawnManager.Instance.RemoveById(spawnable.id.Value);
        }
      
    }

    public void OnChildTriggerExit(Collider child, Collider other)
    {
    }

    public void OnChildTriggerStay(Collider child, Collider other)
    {
    }

    void OnTriggerAreaActive(bool previousvalue, bool newvalue)
    {
        _triggerAreaGO.SetActive(newvalue);  
        // The collider is re-enabled only on the server, which keeps it off on clients.
        if (IsServer)
        {
            _triggerAreaCollider.SetActive(newvalue);
        }
    }
}
