/*
 * Indexes plant definitions from the data hub by id, tells whether an item is a seed, and hands
 * saved state to garden beds on a server that is loading. Awake builds the dictionary, so
 * GetPlantData works only after Awake has run.
 */
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

public class GardenManager : MonoBehaviour
{
    public static GardenManager Instance;

    private bool _debugLog;

    [Header("Data")]
    public GardenDataHub dataHub;
    private Dictionary<uint, PlantData> _plantData;

    [Header("Garden Beds")]
    public GardenBed[] gardenBeds;

    private void Awake()
    {
        _debugLog = DebugLog.Instance.logNothing ? false : DebugLog.Instance.logAll || DebugLog.Instance.gardenManager;

        if (Instance != null)
        {
            Debug.LogError("Instance duplicate");
            return;
        }

        Instance = this;

        _plantData = new Dictionary<uint, PlantData>();

        for (byte i = 0; i < dataHub.plantData.Length; i++)
        {
            // The first entry with a given id wins; later duplicates are logged and skipped.
            if (!_plantData.ContainsKey(dataHub.plantData[i].id))
            {
                _plantData.Add(dataHub.plantData[i].id, dataHub.plantData[i]);
            }
            else { Debug.LogError($"GardenManager.Awake ERROR: Duplicate Plant data id {dataHub.plantData[i].id}"); }
        }

        if (NetworkManager.Singleton.IsServer && SaveManager.Instance.isLoadingGame)
        {
            LoadGame();
        }
    }

    private void LoadGame()
    {
        if(SaveManager.Instance.saveData.gardenBeds == null || SaveManager.Instance.saveData.gardenBeds.Length == 0)
        {
            return;
        }

        // Beds and saved entries pair up by index: extra saved entries are ignored, and beds past
        // the end of the save or with a null entry keep their defaults.
        for(int i = 0; i < gardenBeds.Length; i++)
        {
            if(SaveManager.Instance.saveData.gardenBeds.Length <= i) break;

            if(SaveManager.Instance.saveData.gardenBeds[i] != null)
            {
                gardenBeds[i].savedGardenBed = SaveManager.Instance.saveData.gardenBeds[i];
            }
        }
    }

    public PlantData GetPlantData(uint id)
    {
        if (_plantData.ContainsKey(id))
            return _plantData[id];

        Debug.LogError($"GardenManager.GetItemData ERROR: No Plant data with this name {id}");
        // An unknown id is logged and returns null, so callers must handle null.
        return null;
    }

    public bool IsSeed(uint itemId)
    {
        for (int i = 0; i < dataHub.plantData.Length; i++)
        {
            // Scans the hub array rather than the dictionary, so plants skipped as duplicate ids
            // still count as seeds.
            if (itemId.Equals(dataHub.plantData[i].seedItem.id))
            {
                return true;
            }
        }

        return false;
    }

	public void SetInteractive(bool v)
	{
        foreach (var gardenBed in gardenBeds)
        {
            // isInactive stores the inverse of v.
            gardenBed.isInactive.Value = !v;
        }
    }
}
