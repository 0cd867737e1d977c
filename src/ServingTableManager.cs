/*
 * Scene singleton that maps saved serving-table contents onto slots. Slots are visited table by
 * table, then slot by slot, and GetItemDataIds writes ids in that same order, so a saved array
 * lines up with the slots when it is loaded.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ServingTableManager : MonoBehaviour {
    public static ServingTableManager Instance;

    [SerializeField] private List<ServingTable> servingTables = new List<ServingTable>();

    private void Awake() {
        if (Instance != null) {
            Debug.LogError("Instance duplicate");
            return;
        }

        Instance = this;

        LoadGame();
    }

    private void LoadGame() {
        // Runs only on the server while a save is loading and the saved array holds at least one
        // id.
        if (!Unity.Netcode.NetworkManager.Singleton.IsServer
            || !SaveManager.Instance.isLoadingGame
            || SaveManager.Instance.saveData.servingTable == null
            || SaveManager.Instance.saveData.servingTable.Length == 0) {
            return;
        }

        int counter = 0;
        List<ushort> itemDataIds = SaveManager.Instance.saveData.servingTable.ToList();
        for (int i = 0; i < servingTables.Count; i++)
        {
            for (int j = 0; j < servingTables[i].slots.Count; j++)
            {
                // Remaining slots keep their defaults once saved ids run out, and ids beyond the
                // slot count are ignored; three ids over two tables of two slots fill the first
                // table and the first slot of the second.
                if (counter >= itemDataIds.Count)
                    break;

                servingTables[i].slots[j].initItemDataId = itemDataIds[counter];
                counter++;
            }
        }
    }

    public ushort[] GetItemDataIds() {
        List<ushort> itemDataIds = new List<ushort>();
        for (int i = 0; i < servingTables.Count; i++)
        {
            for (int j = 0; j < servingTables[i].slots.Count; j++)
            {
                // Empty slots are stored as 0, so the array has one entry per slot.
                itemDataIds.Add(servingTables[i].slots[j].itemDataId.Value);
            }
        }

        return itemDataIds.ToArray();
    }
}
