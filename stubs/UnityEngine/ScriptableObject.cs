// Stand-in for the engine's UnityEngine.ScriptableObject: data assets; CreateInstance runs Awake and
// OnEnable as the engine does, and loaded ones are found by FindObjectsOfType.
using System;
using System.Collections.Generic;

namespace UnityEngine {
    public partial class ScriptableObject : Object {
        internal static readonly List<ScriptableObject> loaded = new List<ScriptableObject>();

        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type) {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            SerializedFields.FillDefaults(so);
            loaded.Add(so);
            Call(so, "Awake");
            Call(so, "OnEnable");
            return so;
        }

        static void Call(ScriptableObject so, string message) {
            for (var t = so.GetType(); t != null && t != typeof(ScriptableObject); t = t.BaseType) {
                var mi = t.GetMethod(message, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public |
                    System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (mi == null) continue;
                try { mi.Invoke(so, null); } catch (System.Reflection.TargetInvocationException e) { Debug.LogException(e.InnerException); }
                return;
            }
        }

        /// <summary>
        /// Unity sends OnDisable and OnDestroy to a ScriptableObject it destroys; this only marks
        /// it destroyed and drops it from loaded.
        /// </summary>
        internal override void DestroyNow() {
            base.DestroyNow();
            loaded.Remove(this);
        }
    }
}
