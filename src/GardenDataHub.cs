/*
 * Asset that gathers PlantData assets into one array edited in the inspector.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "PlantsDataHub", menuName = "DataHub/PlantsDataHub")]
public class GardenDataHub : ScriptableObject
{
    public PlantData[] plantData;
}
