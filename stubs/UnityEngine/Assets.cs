// Stand-in for the engine's asset types (UnityEngine.Sprite, Texture, Texture2D, Material, Mesh, Shader):
// plain holders of what the scripts set and read; nothing is drawn.
namespace UnityEngine {
    public partial class Sprite : Object { }
    public partial class Texture : Object { }
    public partial class Texture2D : Texture { }
    public partial class Material : Object { }
    public partial class Mesh : Object { }
    public partial class Shader : Object { }
}
