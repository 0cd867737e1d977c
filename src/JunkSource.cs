/*
 * Drops random junk near a customer on a repeating timer, and only on the server. After a random
 * wait it checks where the customer is and what they are doing, rolls a chance, and spawns either
 * a junk item of one of the configured mess types or collectible junk at this object's position,
 * then starts the wait again.
 */
using System.Collections;
using Unity.Netcode;
using UnityEngine;

public class JunkSource : NetworkBehaviour
{
    [SerializeField]
    private int minSpawnTime = 15;
    [SerializeField]
    private int maxSpawnTime = 25;
    [SerializeField]
    private int spawnChance = 30;

    [SerializeField]
    private Mess.Type[] messTypes;
    [SerializeField]
    private Customer customer;
    public override void OnNetworkSpawn()
    {
        base.OnNetworkSpawn();
        if (IsServer)
        {
            // With no mess types configured the loop never starts, which keeps the index pick
            // below from drawing from an empty array.
            if (this.messTypes.Length > 0)
            {
                StartCoroutine(this.SpawnJunkAfterDelay());
            }
        }
    }

    private IEnumerator SpawnJunkAfterDelay()
    {
        // The integer overload of Random.Range excludes its upper bound, so with the defaults the
        // wait is a whole number of seconds from 15 to 24.
        yield return new WaitForSeconds(UnityEngine.Random.Range(minSpawnTime, maxSpawnTime));
        if (customer.CurrentFeedPlace != null)
        {
            if (customer.CurrentState.Value == CustomerState.WalkingToFeedPlace || customer.CurrentState.Value == CustomerState.WalkingToExit)
            {
                if (Vector3.Distance(customer.CurrentFeedPlace.transform.position, transform.position) < 15)
                {
                    // The roll is uniform over 0 to 100 inclusive, so a spawnChance of 30 passes
                    // on 30 of 101 values.
                    if (UnityEngine.Random.Range(0, 101) < spawnChance)
                    {
                        int num = UnityEngine.Random.Range(0, 2);
                        // The spawn is held back, frame by frame, until no client is still
                        // connecting.
                        while (Master.Instance.HasConnectingClients())
                            yield return null;
                        if (num == 0)
                        {
                            int index = UnityEngine.Random.Range(0, this.messTypes.Length);
                            MessManager.Instance.SpawnJunkItem(this.messTypes[index], this.transform.position);
                        }
                        else
                            MessManager.Instance.SpawnCollectibleJunk(this.transform.position);
                    }
                }
            }
        }
        // Yielding a fresh run of this coroutine starts the next wait, so the checks repeat
        // whether or not anything spawned.
        yield return SpawnJunkAfterDelay();
    }
}
