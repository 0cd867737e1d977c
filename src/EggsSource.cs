/*
 * On the server, repeatedly waits a random time, then drops itemAmount of a random spawnItems
 * entry near this object through CollectibleManager. After each spawn the coroutine yields a new
 * instance of itself to keep cycling.
 */
using System.Collections;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

public class EggsSource : NetworkBehaviour
{
    [SerializeField] private List<ItemData> spawnItems = new List<ItemData>();
    [SerializeField] private int maxSpawnTime = 60;
    [SerializeField] private int minSpawnTime;
    [SerializeField] private int itemAmount = 2;
    [SerializeField] private float spawnRadiusOffset = 1.5f;

    private void Start()
    {
        if (IsServer)
        {
            StartCoroutine(SpawnItemAfterDelay());
        }
    }

    private IEnumerator SpawnItemAfterDelay()
    {
        // The int overload excludes its maximum, so the defaults give whole-second delays from 0
        // to 59.
        var delay = Random.Range(minSpawnTime, maxSpawnTime);
        yield return new WaitForSeconds(delay);

        SpawnItem();

        yield return SpawnItemAfterDelay();
    }

    private void SpawnItem()
    {
        var itemData = spawnItems[Random.Range(0, spawnItems.Count)];
        var item = new Item(itemData);
        item.amount = (ushort)itemAmount;

        var posOffset = new Vector3(Random.Range(-spawnRadiusOffset, spawnRadiusOffset), 0, Random.Range(-spawnRadiusOffset, spawnRadiusOffset));

        CollectibleManager.Instance.Spawn(item, transform.position + posOffset, transform.rotation);
    }
}
