// Stand-in for the members of the engine's asset types (UnityEngine.Material, Shader, Texture,
// Texture2D) that the scripts use: materials keep their properties by name, textures keep their pixels.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public partial class Shader : Object {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        static readonly List<string> names = new List<string>();
        static readonly Dictionary<int, object> globals = new Dictionary<int, object>();

        /// <summary>A number for a property name, the same each time it is asked.</summary>
        public static int PropertyToID(string name) {
            if (!ids.TryGetValue(name, out int id)) {
                id = names.Count + 1;
                ids[name] = id;
                names.Add(name);
            }
            return id;
        }

        public static void SetGlobalVector(string name, Vector4 value) => globals[PropertyToID(name)] = value;
        public static void SetGlobalVector(int nameID, Vector4 value) => globals[nameID] = value;
        public static void SetGlobalMatrix(string name, Matrix4x4 value) => globals[PropertyToID(name)] = value;
        public static void SetGlobalMatrix(int nameID, Matrix4x4 value) => globals[nameID] = value;
    }

    public partial class Material : Object {
        readonly Dictionary<int, object> properties = new Dictionary<int, object>();
        readonly HashSet<string> keywords = new HashSet<string>();

        public Shader shader;

        public Material(Shader shader) { this.shader = shader; }

        /// <summary>A copy of the source's shader, name and properties.</summary>
        public Material(Material source) {
            shader = source.shader;
            name = source.name;
            foreach (var p in source.properties) properties[p.Key] = p.Value;
            keywords.UnionWith(source.keywords);
        }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }

        public void SetFloat(string name, float value) => properties[Shader.PropertyToID(name)] = value;
        public void SetFloat(int nameID, float value) => properties[nameID] = value;
        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
        public float GetFloat(int nameID) => properties.TryGetValue(nameID, out var v) && v is float f ? f : 0f;

        public void SetColor(string name, Color value) => properties[Shader.PropertyToID(name)] = value;
        public void SetColor(int nameID, Color value) => properties[nameID] = value;
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public Color GetColor(int nameID) => properties.TryGetValue(nameID, out var v) && v is Color c ? c : Color.white;

        public void SetTexture(string name, Texture value) => properties[Shader.PropertyToID(name)] = value;

        public void EnableKeyword(string keyword) => keywords.Add(keyword);

        /// <summary>Blends the float and colour properties of two materials into this one.</summary>
        public void Lerp(Material start, Material end, float t) {
            foreach (var id in start.properties.Keys.Union(end.properties.Keys)) {
                start.properties.TryGetValue(id, out var a);
                end.properties.TryGetValue(id, out var b);
                if (a is float || b is float) properties[id] = Mathf.Lerp(a is float x ? x : 0f, b is float y ? y : 0f, t);
                else if (a is Color || b is Color) properties[id] = Color.Lerp(start.GetColor(id), end.GetColor(id), t);
                else properties[id] = t < 1f ? a : b;
            }
        }
    }

    public partial class Texture : Object {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    /// <summary>Pixels kept in memory; coordinates outside wrap around (the engine's repeat mode).</summary>
    public partial class Texture2D : Texture {
        Color[] pixels;

        public Texture2D(int width, int height) {
            this.width = width;
            this.height = height;
            pixels = Enumerable.Repeat(new Color(1f, 1f, 1f, 1f), Math.Max(0, width * height)).ToArray();
        }

        public Color GetPixel(int x, int y) => pixels.Length == 0 ? Color.clear : pixels[Index(x, y)];
        public void SetPixel(int x, int y, Color color) { if (pixels.Length > 0) pixels[Index(x, y)] = color; }
        public Color[] GetPixels() => (Color[])pixels.Clone();
        public Color32[] GetPixels32() => pixels.Select(c => (Color32)c).ToArray();

        public void SetPixels(Color[] colors) {
            if (colors.Length != pixels.Length) throw new ArgumentException("Array size must be at least width*height");
            pixels = (Color[])colors.Clone();
        }

        /// <summary>
        /// Apply does nothing in this stub, because the pixels are only kept in memory; Unity's
        /// Apply uploads the changed pixels to the GPU.
        /// </summary>
        public void Apply() { }

        int Index(int x, int y) {
            x = ((x % width) + width) % width;
            y = ((y % height) + height) % height;
            return y * width + x;
        }
    }
}
