/*
 * Ties a table's feed places to the shared FeedPlacesManager: on the server it gives each place an
 * id, registers the table and sets whether its furniture may be removed, and on despawn it asks
 * the manager to drop the table. Busy places are those holding a customer id.
 */
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

public class CustomerTable : NetworkBehaviour
{
   public List<TableFeedPlace> FeedPlaces
   {
      get { return feedPlaces; }
      private set { feedPlaces = value; }
   }

   public TableSpeakManager SpeakManager { get; private set; }

   [SerializeField] private List<TableFeedPlace> feedPlaces = new List<TableFeedPlace>();

   [SerializeField] private Furniture furniture;

   void Awake()
   {
      SpeakManager = GetComponent<TableSpeakManager>();
   }

   void Start()
   {
      if (IsServer)
      {
         InitializeFreeFeedPlaces();
         FeedPlacesManager.Instance.tables.Add(this);
         
         // Runs after registration so the furniture's removal flag starts in step with the places.
         CheckRemoveAvailability();
      }
   }

   public override void OnNetworkDespawn()
   {
      base.OnNetworkDespawn();
      FeedPlacesManager.Instance.HandleRemoveTable(this);
   }

   public void CheckRemoveAvailability() {
      // The furniture can be removed only while no feed place holds a customer.
      furniture.isRemoveAvailable.Value = GetBusyFeedPlaces().Count == 0;
   }

   void InitializeFreeFeedPlaces()
   {
      for (int i = 0; i < FeedPlaces.Count; i++)
      {
         // Each place takes its id from the manager; GetFeedPlaceById matches on this id.
         FeedPlaces[i].id.Value = FeedPlacesManager.Instance.GetLastFeedPlaceId();
      }
   }

   public List<TableFeedPlace> GetBusyFeedPlaces()
   {
      // A place counts as busy when its customer id differs from the default, which for a numeric
      // id is 0, a value GenId never issues.
      return FeedPlaces.FindAll(x => x.currentCustomerId.Value != default);
   }

   public TableFeedPlace GetFeedPlaceById(int feedPlaceId)
   {
      // List.Find gives the element type's default when no place matches.
      return FeedPlaces.Find(x => x.id.Value == feedPlaceId);
   }
}
