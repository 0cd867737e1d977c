/*
 * Keeps a singleton registry of customer tables and their feed places, and hands out increasing
 * feed-place ids. Places are added and removed one at a time, or all of a table's places are
 * removed together. Callers can look a place up by id or pick a random place that still has free
 * food slots.
 */
using System.Collections.Generic;
using System.Linq;
using Unity.Netcode;
using UnityEngine;

public class FeedPlacesManager : NetworkBehaviour
{
    public static FeedPlacesManager Instance;

    private List<TableFeedPlace> feedPlaces = new List<TableFeedPlace>();
    public List<TableFeedPlace> FeedPlaces { get => feedPlaces; private set => feedPlaces = value; }
    public List<CustomerTable> tables = new List<CustomerTable>();

    private int lastFeedPlaceId;

    private void Awake()
    {
        Instance = this;
    }

    public void HandleRemoveTable(CustomerTable table)
    {
        for (int i = 0; i < table.FeedPlaces.Count; i++)
            FeedPlaces.Remove(table.FeedPlaces[i]);

        tables.Remove(table);
    }

    public int GetLastFeedPlaceId()
    {
        // Pre-increment, so the first id handed out is 1 and ids are never reused within this
        // manager's lifetime.
        lastFeedPlaceId++;

        return lastFeedPlaceId;
    }

    public void AddFeedPlaceToList(TableFeedPlace feedPlace)
    {
        FeedPlaces.Add(feedPlace);
    }

    public void RemoveFeedPlaceFromList(TableFeedPlace feedPlace)
    {
        FeedPlaces.Remove(feedPlace);
        // After a removal, reports the current simultaneous customer count from CustomersManager
        // as a game event.
        Game.Instance.InvokeGameEvent(GameEvent.SimultaneousCustomerCount, 0, CustomersManager.Instance.GetSimultaneousCustomerCount(GameEvent.SimultaneousCustomerCount, 0));
    }

    public TableFeedPlace GetFeedPlaceData(int feedPlaceId)
    {
        // List.Find returns null when no place has this id.
        return FeedPlaces.Find(x => x.id.Value == feedPlaceId);
    }
    
    public int GetRandomFreeFeedPlaceId()
    {
        // Returns -1 when no place has free food slots; otherwise Random.Range's exclusive upper
        // bound keeps the index inside freePlaces.
        List<TableFeedPlace> freePlaces = FeedPlaces.FindAll(x => x.IsHasFreeFoodPlaces());
        if (freePlaces.Count == 0)
            return -1;

        int random = Random.Range(0, freePlaces.Count);
        return freePlaces[random].id.Value;
    }
}
