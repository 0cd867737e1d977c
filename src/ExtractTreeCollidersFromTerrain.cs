/*
 * Places a static cylinder for every terrain tree whose prototype prefab has a CapsuleCollider,
 * parents it to the terrain and records it so Clear can destroy it. Extract walks the tree
 * instances prototype by prototype and converts each stored position to world space. The
 * InspectorButton fields name the two methods to run.
 */
using System.Collections.Generic;

using UnityEngine;

using System.Linq;

[RequireComponent(typeof(Terrain))]
public class ExtractTreeCollidersFromTerrain : MonoBehaviour
{
    [InspectorButton("Extract")]
    public bool extract;

    [InspectorButton("Clear")]
    public bool clear;

    List<GameObject> generatedTrees = new List<GameObject>();
    public void Extract()
    {
        Terrain terrain = GetComponent<Terrain>();
        for (int i = 0; i < terrain.terrainData.treePrototypes.Length; i++)
        {
            TreePrototype prototype = terrain.terrainData.treePrototypes[i];
            TreeInstance[] instances = terrain.terrainData.treeInstances.Where(x=> x.prototypeIndex == i).ToArray();
            for (int j = 0; j < instances.Length; j++)
            {
                // Tree positions are stored normalized to the terrain; scaling by its size and
                // adding its position gives world space, e.g. x 0.5 on a 1000-wide terrain at x
                // 200 becomes 700.
                instances[j].position = Vector3.Scale(instances[j].position, terrain.terrainData.size);
                instances[j].position += terrain.GetPosition();
                CapsuleCollider collider = prototype.prefab.GetComponent<CapsuleCollider>();
                if (collider)
                {
                    GameObject colliderObject = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
                    colliderObject.name = prototype.prefab.name + j.ToString();

                    if (terrain.preserveTreePrototypeLayers)
                    {
                        colliderObject.layer = prototype.prefab.layer;
                    }
                    else
                    {
                        colliderObject.layer = terrain.gameObject.layer;
                    }
                    // A cylinder primitive is 1 wide and 2 tall, so radius 0.5 gives a cylinder 1
                    // wide and 10 tall.
                    colliderObject.transform.localScale = new Vector3(1, 5, 1) * collider.radius * 2;
                    colliderObject.transform.position = instances[j].position;
                    colliderObject.transform.parent = terrain.transform;
                    colliderObject.isStatic = true;
                    generatedTrees.Add(colliderObject);
                }
            }
        }
    }

    public void Clear()
    {
        // Walks backwards, then empties the list so a later Extract starts from nothing.
        for (int i = generatedTrees.Count - 1; i >= 0; i--)
        {
            DestroyImmediate(generatedTrees[i]);
        }
        generatedTrees.Clear();
    }
}
