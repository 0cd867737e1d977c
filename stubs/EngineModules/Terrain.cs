// Stand-in for the engine's terrain (UnityEngine.Terrain, TerrainData, tree prototypes and instances): the
// data the scripts read, held as set; the ground is flat at the terrain's own height.

namespace UnityEngine {
    public partial class TreePrototype {
        public GameObject prefab;
    }

    public partial struct TreeInstance {
        public Vector3 position;
        public int prototypeIndex;
    }

    public partial class TerrainData : Object {
        public Vector3 size = new Vector3(1000f, 600f, 1000f);
        public TreePrototype[] treePrototypes = new TreePrototype[0];
        public TreeInstance[] treeInstances = new TreeInstance[0];

        // Splat maps at the engine's default 512 x 512, with no texture layers painted.
        public int alphamapWidth => 512;
        public int alphamapHeight => 512;
        public int alphamapLayers => 0;

        /// <summary>The layer weights of a block of texels, as [y, x, layer].</summary>
        public float[,,] GetAlphamaps(int x, int y, int width, int height) => new float[height, width, alphamapLayers];
    }

    public partial class Terrain : Behaviour {
        public TerrainData terrainData;
        public bool preserveTreePrototypeLayers;

        public Vector3 GetPosition() => transform.position;

        /// <summary>The height of the ground at a world point, from the terrain's origin: flat, so 0.</summary>
        public float SampleHeight(Vector3 worldPosition) => 0f;
    }
}
