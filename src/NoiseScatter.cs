/*
 * Keeps a pool of prefab instances and places them on integer grid cells, recording each occupied
 * cell in a dictionary handed in through Setup along with this scatter's id. Setup must run before
 * Start, since it creates the pool list and cell maps that Start fills with initAmount inactive
 * instances. Add reuses the object already on a cell or spawns one, and Remove releases it back to
 * the pool. actAmount counts active instances against the optional maxAmount cap.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

[System.Serializable]
public class NoiseScatter 
{
    public float minDist = 49f;
    public float maxDist = 51f;

    public float noiseSize = 1f;
    
    private Dictionary<Vector2Int, int> nsPosId;
    private int id;

    private FastNoiseLite noise;
    
    public int noiseSeed;
    public float noiseCap;

    public float safeRadius;

    public Dictionary<Vector2Int, GameObject> posGO;
    private List<Vector2Int> goToRemove;

    // pool variables
    public GameObject prefab;
    public Transform root;
    public List<GameObject> pool;
    public byte initAmount = 3;
    public byte actAmount = 0;
    public byte maxAmount = 0; // 0 for infinite size

    private Vector2Int _iterV;

    /// <summary>
    /// The dictionary is held by reference, so every cell this scatter adds or removes, tagged with
    /// this id, is visible to anything else holding the same dictionary.
    /// </summary>
    public void Setup(Dictionary<Vector2Int, int> nsPosId, int id)
    {
        this.nsPosId = nsPosId;
        this.id = id;

        noise = new FastNoiseLite(1337);
        noise.SetSeed(12345);
        noise.SetFrequency(noiseSize);
        noise.SetNoiseType(FastNoiseLite.NoiseType.Value);
        posGO = new Dictionary<Vector2Int, GameObject>();
        goToRemove = new List<Vector2Int>();

        pool = new List<GameObject>();
    }


    public void Start()
    {
        Debug.Log("NoiseScatter.Start id=" + id);
        for (byte i = 0; i < initAmount; i++)
        {
            var go = GameObject.Instantiate(prefab, root.position, Quaternion.identity);
            go.SetActive(false);
            go.transform.SetParent(root);
            pool.Add(go);
        }
    }


    public void Update()
    {
        // Purge garbage
        goToRemove.Clear();
        foreach (var key in goToRemove)
        {
            posGO.Remove(key);
            nsPosId.Remove(key);
        };
    }

    private GameObject Add(Vector2Int v, float e)
    {
        if (!posGO.ContainsKey(v)) {
            // Cell (3, -2) is placed at its centre, (3.5, 0, -1.5), and e is used as the yaw in
            // degrees.
            Vector3 xyz = new Vector3(v.x + 0.5f, 0f, v.y + 0.5f);
            GameObject go = Spawn(xyz, Quaternion.Euler(0f, e, 0f));
            posGO.Add(v, go);
            nsPosId.Add(v, id);
        }
        return posGO[v];
    }

    private void Remove(Vector2Int v)
    {
        if (posGO.ContainsKey(v))
        {
            Release(posGO[v]);
            posGO.Remove(v);
            nsPosId.Remove(v);
        }
    }

    private GameObject Spawn(Vector3 pos, Quaternion rot)
    {
        if (maxAmount != 0 && actAmount >= maxAmount)
        {
            Debug.Log("GOPool overwhelmed");
            return null;
        }

        GameObject t;

        // When the active count has reached the pool size, a new instance is created and added to
        // the pool instead of searching the list.
        if (actAmount >= pool.Count)
        {
            t = GameObject.Instantiate(prefab, pos, rot);
            t.transform.SetParent(root);
            pool.Add(t);
            actAmount++;
        }
        else
        {
            // Otherwise the first inactive pooled object is reused; if none is found, null is
            // returned and actAmount is left unchanged.
            t = pool.Find((x) => !x.activeSelf);
            if (t != null)
            {
                t.SetActive(true);
                t.transform.position = pos;
                t.transform.rotation = rot;
                actAmount++;
            }
        }

        return t;
    }

    private void Release(GameObject go)
    {
        go.SetActive(false);
        actAmount--;
    }
}
