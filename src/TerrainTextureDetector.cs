using UnityEngine;

/// <summary>
/// Tells which texture layer of the terrain is painted most at a world position (footstep surfaces).
/// </summary>
[RequireComponent(typeof(Terrain))]
public class TerrainTextureDetector : MonoBehaviour
{
    public static TerrainTextureDetector Instance;

    private Terrain _terrain;

    void Awake()
    {
        Instance = this;
        _terrain = GetComponent<Terrain>();
    }

    /// <summary>
    /// Index of the heaviest layer at the alphamap texel under pos; -1 when no layer weighs there.
    /// </summary>
    public int GetDominantTextureIndexAt(Vector3 pos)
    {
        TerrainData data = _terrain.terrainData;
        Vector3 local = pos - _terrain.GetPosition();
        int x = Mathf.Clamp((int)(local.x / data.size.x * data.alphamapWidth), 0, data.alphamapWidth - 1);
        int y = Mathf.Clamp((int)(local.z / data.size.z * data.alphamapHeight), 0, data.alphamapHeight - 1);
        float[,,] weights = data.GetAlphamaps(x, y, 1, 1);

        int index = -1;
        float max = 0;
        for (int i = 0; i < data.alphamapLayers; i++)
        {
            if (weights[0, 0, i] > max)
            {
                max = weights[0, 0, i];
                index = i;
            }
        }
        return index;
    }
}
