// Stand-in for the render pipeline's post-processing volumes (UnityEngine.Rendering: Volume, VolumeProfile,
// VolumeComponent, the parameters, SphericalHarmonicsL2; UnityEngine.Rendering.Universal: the pipeline
// asset and the effect overrides the scripts touch): they hold their values; nothing is rendered.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Rendering {
    [Serializable]
    public partial class VolumeParameter<T> {
        [SerializeField] protected T m_Value;
        public bool overrideState;

        public VolumeParameter(T value, bool overrideState = false) { m_Value = value; this.overrideState = overrideState; }

        public virtual T value { get => m_Value; set => m_Value = value; }

        /// <summary>Sets the value and marks it as overriding the defaults.</summary>
        public void Override(T x) { overrideState = true; value = x; }
    }

    [Serializable]
    public partial class FloatParameter : VolumeParameter<float> {
        public FloatParameter(float value, bool overrideState = false) : base(value, overrideState) { }
    }

    [Serializable]
    public partial class ClampedFloatParameter : FloatParameter {
        public float min, max;
        public ClampedFloatParameter(float value, float min, float max, bool overrideState = false) : base(value, overrideState) {
            this.min = min; this.max = max;
        }
        public override float value { get => m_Value; set => m_Value = Mathf.Clamp(value, min, max); }
    }

    [Serializable]
    public partial class Vector4Parameter : VolumeParameter<Vector4> {
        public Vector4Parameter(Vector4 value, bool overrideState = false) : base(value, overrideState) { }
    }

    /// <summary>One effect's overrides in a profile.</summary>
    public partial class VolumeComponent : ScriptableObject {
        public bool active = true;
    }

    public partial class VolumeProfile : ScriptableObject {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        public bool TryGet<T>(out T component) where T : VolumeComponent {
            component = components.OfType<T>().FirstOrDefault();
            return component != null;
        }

        /// <summary>
        /// The overrides flag is ignored, and a second component of the same type is simply added.
        /// Unity's VolumeProfile.Add sets every parameter's override state to that flag and throws
        /// if the type is already present.
        /// </summary>
        public T Add<T>(bool overrides = false) where T : VolumeComponent {
            var c = CreateInstance<T>();
            components.Add(c);
            return c;
        }
    }

    public partial class Volume : Behaviour {
        public VolumeProfile sharedProfile;

        /// <summary>The volume's profile (a new empty one when it has none).</summary>
        public VolumeProfile profile {
            // Returns the shared profile itself, creating and storing it when missing. Unity's
            // Volume.profile hands back a per-volume copy of the shared profile, so here edits
            // reach every volume that shares it.
            get => sharedProfile != null ? sharedProfile : sharedProfile = ScriptableObject.CreateInstance<VolumeProfile>();
            set => sharedProfile = value;
        }
    }

    /// <summary>Light-probe lighting as 3 x 9 coefficients; adding a light projects it onto the basis.</summary>
    public partial struct SphericalHarmonicsL2 {
        float[] c;

        public void Clear() => c = new float[27];

        public void AddDirectionalLight(Vector3 direction, Color color, float intensityMultiplier) {
            Own();
            var d = direction.normalized;
            float[] y = {
                0.282095f, 0.488603f * d.y, 0.488603f * d.z, 0.488603f * d.x, 1.092548f * d.x * d.y,
                1.092548f * d.y * d.z, 0.315392f * (3f * d.z * d.z - 1f), 1.092548f * d.x * d.z, 0.546274f * (d.x * d.x - d.y * d.y),
            };
            for (int k = 0; k < 9; k++) {
                c[k] += color.r * intensityMultiplier * y[k];
                c[9 + k] += color.g * intensityMultiplier * y[k];
                c[18 + k] += color.b * intensityMultiplier * y[k];
            }
        }

        void Own() => c = c == null ? new float[27] : (float[])c.Clone();
    }
}

namespace UnityEngine.Rendering.Universal {
    public partial class UniversalRenderPipelineAsset : ScriptableObject { }

    public sealed partial class Bloom : VolumeComponent { }

    public sealed partial class DepthOfField : VolumeComponent { }

    public sealed partial class ColorAdjustments : VolumeComponent {
        public FloatParameter postExposure = new FloatParameter(0f);
    }

    public sealed partial class ChromaticAberration : VolumeComponent {
        public ClampedFloatParameter intensity = new ClampedFloatParameter(0f, 0f, 1f);
    }

    public sealed partial class LensDistortion : VolumeComponent {
        public ClampedFloatParameter intensity = new ClampedFloatParameter(0f, -1f, 1f);
    }

    public sealed partial class WhiteBalance : VolumeComponent {
        public ClampedFloatParameter temperature = new ClampedFloatParameter(0f, -100f, 100f);
    }

    public sealed partial class ShadowsMidtonesHighlights : VolumeComponent {
        public Vector4Parameter shadows = new Vector4Parameter(new Vector4(1f, 1f, 1f, 0f));
    }
}
