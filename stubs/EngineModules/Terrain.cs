// Stand-in for the engine's terrain (UnityEngine.Terrain, TerrainData, its texture layers, tree prototypes and
// instances): the data the scripts read, held as set (the painted splat maps too); the ground is flat at the
// terrain's own height.

namespace UnityEngine {
    public partial class TreePrototype {
        public GameObject prefab;
    }

    public partial struct TreeInstance {
        public Vector3 position;
        public int prototypeIndex;
    }

    public partial class TerrainLayer : Object { }

    public partial class TerrainData : Object {
        public Vector3 size = new Vector3(1000f, 600f, 1000f);
        public TreePrototype[] treePrototypes = new TreePrototype[0];
        public TreeInstance[] treeInstances = new TreeInstance[0];

        // Splat maps (at the engine's default 512 x 512 unless set), a weight per texture layer; none painted until set.
        public int alphamapResolution = 512;
        public TerrainLayer[] terrainLayers = new TerrainLayer[0];
        float[,,] alphamaps = new float[0, 0, 0];
        public int alphamapWidth => alphamapResolution;
        public int alphamapHeight => alphamapResolution;
        public int alphamapLayers => terrainLayers.Length;

        /// <summary>The layer weights of a block of texels, as [y, x, layer].</summary>
        public float[,,] GetAlphamaps(int x, int y, int width, int height) {
            var map = new float[height, width, alphamapLayers];
            for (int i = 0; i < height; i++)
                for (int j = 0; j < width; j++)
                    for (int l = 0; l < alphamapLayers; l++)
                        map[i, j, l] = y + i < alphamaps.GetLength(0) && x + j < alphamaps.GetLength(1) && l < alphamaps.GetLength(2) ? alphamaps[y + i, x + j, l] : 0f;
            return map;
        }

        /// <summary>Paints a block of texels from (x, y): the layer weights as [y, x, layer].</summary>
        public void SetAlphamaps(int x, int y, float[,,] map) {
            if (alphamaps.GetLength(0) != alphamapHeight || alphamaps.GetLength(2) != alphamapLayers)
                alphamaps = new float[alphamapHeight, alphamapWidth, alphamapLayers];
            for (int i = 0; i < map.GetLength(0); i++)
                for (int j = 0; j < map.GetLength(1); j++)
                    for (int l = 0; l < map.GetLength(2); l++) alphamaps[y + i, x + j, l] = map[i, j, l];
        }
    }

    public partial class Terrain : Behaviour {
        public TerrainData terrainData;
        public bool preserveTreePrototypeLayers;

        public Vector3 GetPosition() => transform.position;

        /// <summary>The height of the ground at a world point, from the terrain's origin: flat, so 0.</summary>
        public float SampleHeight(Vector3 worldPosition) => 0f;
    }
}
