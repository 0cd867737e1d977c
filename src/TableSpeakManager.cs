/*
 * Every switchSpeakerTime seconds the server picks a random occupied seat at this table as speaker
 * and stores its feed place id in a network variable. When that id changes, the server makes every
 * other seated customer look toward the speaker.
 */
using System.Collections;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

public class TableSpeakManager : NetworkBehaviour
{
    /// <summary>
    /// Holds a TableFeedPlace id value, not an index into the busy list.
    /// </summary>
    [SerializeField] private NetworkVariable<int> currentSpeakerFeedPlaceId = new NetworkVariable<int>();
    [SerializeField] private int switchSpeakerTime = 5;
    private CustomerTable table;

    public NetworkVariable<int> CurrentSpeakerFeedPlaceId
    {
        get => currentSpeakerFeedPlaceId;
        private set => currentSpeakerFeedPlaceId = value;
    }

    private void Awake()
    {
        table = GetComponent<CustomerTable>();
        CurrentSpeakerFeedPlaceId.OnValueChanged += OnSpeakerIdChanged;
    }

    public override void OnNetworkSpawn()
    {
        if (IsServer)
            StartCoroutine(StartConversationRepeatedly());
    }

    public override void OnNetworkDespawn()
    {
        base.OnNetworkDespawn();
        CurrentSpeakerFeedPlaceId.OnValueChanged -= OnSpeakerIdChanged;
    }

    private IEnumerator StartConversationRepeatedly()
    {
        yield return new WaitForSeconds(switchSpeakerTime);
        ChangeSpeaker();
        // Each pass waits, changes speaker, then nests a fresh run of itself, so it repeats
        // without end.
        yield return StartConversationRepeatedly();
    }

    private void ChangeSpeaker()
    {
        var feedPlaces = table.GetBusyFeedPlaces();
        if (feedPlaces.Count == 0)
            return;

        // The integer Range excludes the upper bound, e.g. 3 busy seats give 0, 1 or 2.
        var newSpeakerId = Random.Range(0, feedPlaces.Count);
        // Setting the same id as before raises no change, so the look-at pass is skipped.
        CurrentSpeakerFeedPlaceId.Value = feedPlaces[newSpeakerId].id.Value;
    }

    private void OnSpeakerIdChanged(int prevId, int newId)
    {
        // Subscribed on every peer, but only the server turns a change into look-at calls.
        if (!IsServer) return;

        var feedPlaces = table.GetBusyFeedPlaces();
        for (var i = 0; i < feedPlaces.Count; i++)
        {
            if (feedPlaces[i].id.Value != newId)
                feedPlaces[i].CurrentCustomer.LookAtOtherCustomer(newId);
        }
    }
}
