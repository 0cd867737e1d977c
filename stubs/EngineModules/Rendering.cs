// Stand-in for the engine's rendering components (UnityEngine.Renderer and its kinds, MeshFilter, Light,
// Camera, ReflectionProbe, RenderSettings, LightmapSettings, GUI, Gizmos, ColorUtility,
// GameObject.CreatePrimitive): they hold their values; the camera's projection is computed for real;
// nothing is drawn.
using System;
using UnityEngine.Rendering;

namespace UnityEngine {
    public partial class Renderer : Component {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] Material[] m_Materials = new Material[0];
        // Whether the first slot holds this renderer's own copy (made or set through .material).
        bool own;

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }

        public Material sharedMaterial {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set => sharedMaterials = new[] { value };
        }

        public Material[] sharedMaterials {
            get => (Material[])m_Materials.Clone();
            set { m_Materials = (Material[])value.Clone(); own = false; }
        }

        /// <summary>This renderer's own copy of its first material, made on first access as the engine does.</summary>
        public Material material {
            get {
                if (m_Materials.Length == 0 || m_Materials[0] == null) return null;
                if (!own) m_Materials[0] = new Material(m_Materials[0]) { name = m_Materials[0].name + " (Instance)" };
                own = true;
                return m_Materials[0];
            }
            set {
                if (m_Materials.Length == 0) m_Materials = new Material[1];
                m_Materials[0] = value;
                own = true;
            }
        }
    }

    public partial class MeshRenderer : Renderer { }

    public partial class SkinnedMeshRenderer : Renderer { }

    public partial class SpriteRenderer : Renderer {
        public Color color = Color.white;
    }

    public partial class LineRenderer : Renderer {
        [SerializeField] Vector3[] m_Positions = new Vector3[0];

        public int positionCount { get => m_Positions.Length; set => Array.Resize(ref m_Positions, Math.Max(0, value)); }
        public void SetPosition(int index, Vector3 position) => m_Positions[index] = position;
        public Vector3 GetPosition(int index) => m_Positions[index];
    }

    public partial class TrailRenderer : Renderer {
        public bool emitting = true;
    }

    public partial class MeshFilter : Component {
        public Mesh sharedMesh;
    }

    public partial class Light : Behaviour {
        public Color color = Color.white;
        public float intensity = 1f;
        public float range = 10f;
    }

    public partial class ReflectionProbe : Behaviour {
        /// <summary>Nothing is rendered; answers a render id as the engine does.</summary>
        public int RenderProbe() => ++renders;
        static int renders;
    }

    /// <summary>A perspective camera whose projection is computed from its transform, field of view and the screen.</summary>
    public partial class Camera : Behaviour {
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;

        /// <summary>The first enabled camera tagged "MainCamera" on an active object.</summary>
        public static Camera main {
            get {
                foreach (var go in GameObject.all)
                    if (go.activeInHierarchy && go.CompareTag("MainCamera"))
                        foreach (var c in go.components)
                            if (c is Camera cam && cam.isActiveAndEnabled) return cam;
                return null;
            }
        }

        float aspect => (float)Screen.width / Screen.height;
        float tanHalf => Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

        public Vector3 WorldToViewportPoint(Vector3 position) {
            var p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float z = Mathf.Abs(p.z) < 1E-6f ? 1E-6f : p.z;
            return new Vector3(p.x / (z * tanHalf * aspect) * 0.5f + 0.5f, p.y / (z * tanHalf) * 0.5f + 0.5f, p.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position) {
            var v = WorldToViewportPoint(position);
            return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        }

        /// <summary>The point at depth z (along the view) under a screen pixel.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position) =>
            transform.position + transform.rotation * Local(new Vector3(position.x / Screen.width, position.y / Screen.height), position.z);

        /// <summary>The ray from the near plane through a viewport point.</summary>
        public Ray ViewportPointToRay(Vector3 position) {
            var near = Local(position, nearClipPlane);
            return new Ray(transform.position + transform.rotation * near, transform.rotation * near);
        }

        public Ray ScreenPointToRay(Vector3 position) =>
            ViewportPointToRay(new Vector3(position.x / Screen.width, position.y / Screen.height));

        /// <summary>The camera-space point at depth z through a viewport point.</summary>
        Vector3 Local(Vector3 viewport, float z) =>
            new Vector3((viewport.x * 2f - 1f) * tanHalf * aspect * z, (viewport.y * 2f - 1f) * tanHalf * z, z);
    }

    public static partial class RenderSettings {
        public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);
        public static float ambientIntensity { get; set; } = 1f;
        public static Color fogColor { get; set; } = Color.gray;
        public static float fogDensity { get; set; } = 0.01f;
    }

    public partial class LightmapData {
        public Texture2D lightmapColor, lightmapDir, shadowMask;
    }

    public partial class LightProbes : Object {
        public SphericalHarmonicsL2[] bakedProbes { get; set; } = new SphericalHarmonicsL2[0];
        public Vector3[] positions { get; internal set; } = new Vector3[0];
    }

    public static partial class LightmapSettings {
        public static LightmapData[] lightmaps { get; set; } = new LightmapData[0];
        public static LightProbes lightProbes { get; set; } = new LightProbes();
    }

    public enum PrimitiveType { Sphere = 0, Capsule = 1, Cylinder = 2, Cube = 3, Plane = 4, Quad = 5 }

    public sealed partial class GameObject {
        /// <summary>An object with a mesh, a renderer and the primitive's collider (the engine's built-in shapes).</summary>
        public static GameObject CreatePrimitive(PrimitiveType type) {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = type.ToString() };
            go.AddComponent<MeshRenderer>();
            switch (type) {
                case PrimitiveType.Sphere: go.AddComponent<SphereCollider>(); break;
                case PrimitiveType.Capsule: go.AddComponent<CapsuleCollider>(); break;
                case PrimitiveType.Cylinder: go.AddComponent<CapsuleCollider>(); break;
                case PrimitiveType.Cube: go.AddComponent<BoxCollider>(); break;
                default: go.AddComponent<BoxCollider>().size = type == PrimitiveType.Plane ? new Vector3(10f, 0f, 10f) : new Vector3(1f, 1f, 0f); break;
            }
            return go;
        }
    }

    public static partial class ColorUtility {
        public static string ToHtmlStringRGB(Color color) {
            Color32 c = color;
            return $"{c.r:X2}{c.g:X2}{c.b:X2}";
        }
    }

    /// <summary>The immediate-mode GUI: nothing is drawn.</summary>
    public static partial class GUI {
        public static void Label(Rect position, string text) { }
    }

    public static partial class GUIUtility {
        /// <summary>The system clipboard, kept in this process.</summary>
        public static string systemCopyBuffer { get; set; } = "";
    }

    /// <summary>Editor gizmos: nothing is drawn.</summary>
    public static partial class Gizmos {
        public static Color color { get; set; } = Color.white;
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
    }
}
