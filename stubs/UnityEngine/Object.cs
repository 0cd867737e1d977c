// Stand-in for the engine's UnityEngine.Object: identity, names, the rule that a destroyed object
// equals null, Destroy / DontDestroyOnLoad / Instantiate / Find, done for real over this process's objects.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public enum FindObjectsSortMode { None, InstanceID }
    public enum FindObjectsInactive { Exclude, Include }

    public partial class Object {
        static int _nextId;
        readonly int _id = ++_nextId;
        internal bool destroyed;
        string _name;

        public virtual string name { get => _name ?? ""; set => _name = value; }

        public int GetInstanceID() => _id;

        public override string ToString() => $"{name} ({GetType().Name})";

        public static bool operator ==(Object a, Object b) {
            bool an = a is null || a.destroyed, bn = b is null || b.destroyed;
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => o is not null && !o.destroyed;

        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;

        public override int GetHashCode() => _id;

        // ---- Destroy ----

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t) {
            if (obj is null || obj.destroyed) return;
            Engine.QueueDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);

        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) {
            if (obj is null || obj.destroyed) return;
            obj.DestroyNow();
        }

        internal virtual void DestroyNow() => destroyed = true;

        public static void DontDestroyOnLoad(Object target) {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            go.transform.root.gameObject.MoveToScene(SceneManagement.SceneManager.dontDestroyOnLoadScene);
        }

        // ---- Find ----

        public static T FindObjectOfType<T>() where T : Object => FindObjectOfType<T>(false);
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object =>
            (T)FindAll(typeof(T), includeInactive).FirstOrDefault();
        public static Object FindObjectOfType(Type type) => FindAll(type, false).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object =>
            FindAll(typeof(T), includeInactive).Cast<T>().ToArray();
        /// <summary>
        /// Both FindObjectsByType overloads ignore the sort mode, so results come in GameObject.all
        /// order with ScriptableObjects last. In Unity, the InstanceID mode sorts them by instance
        /// ID.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode mode) where T : Object => FindObjectsOfType<T>();
        public static T[] FindObjectsByType<T>(FindObjectsInactive inactive, FindObjectsSortMode mode) where T : Object =>
            FindObjectsOfType<T>(inactive == FindObjectsInactive.Include);

        static IEnumerable<Object> FindAll(Type type, bool includeInactive) {
            foreach (var go in GameObject.all.ToList()) {
                if (go.destroyed || !go._scene.IsValid() || (!includeInactive && !go.activeInHierarchy)) continue;
                if (type.IsInstanceOfType(go)) yield return go;
                foreach (var c in go.components)
                    if (!c.destroyed && type.IsInstanceOfType(c)) yield return c;
            }
            foreach (var so in ScriptableObject.loaded)
                if (!so.destroyed && type.IsInstanceOfType(so)) yield return so;
        }

        // ---- Instantiate ----

        public static Object Instantiate(Object original) => Clone(original, null, false, null, null);
        public static Object Instantiate(Object original, Transform parent) => Clone(original, parent, false, null, null);
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) =>
            Clone(original, parent, instantiateInWorldSpace, null, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) =>
            Clone(original, null, false, position, rotation);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) =>
            Clone(original, parent, false, position, rotation);
        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object =>
            (T)Clone(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object =>
            (T)Clone(original, parent, worldPositionStays, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)Clone(original, null, false, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            (T)Clone(original, parent, false, position, rotation);

        static Object Clone(Object original, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation) {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is ScriptableObject so) {
                var copy = (ScriptableObject)ScriptableObject.CreateInstance(so.GetType());
                SerializedFields.CopySerialized(so, copy, new Dictionary<Object, Object>());
                copy.name = so.name + "(Clone)";
                return copy;
            }
            var srcGo = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>();
            var clone = GameObject.CloneHierarchy(srcGo, map);
            foreach (var pair in map)
                if (pair.Key is Component src && !(src is Transform))
                    SerializedFields.CopySerialized(src, pair.Value, map);
            clone.name = srcGo.name + "(Clone)";
            var t = clone.transform;
            var st = srcGo.transform;
            if (parent != null) {
                if (worldStays) {
                    t.SetLocal(st.position, st.rotation, st.localScale);
                    t.SetParent(parent, true);
                } else {
                    t.SetLocal(st.localPosition, st.localRotation, st.localScale);
                    t.SetParent(parent, false);
                }
            } else {
                t.SetLocal(st.position, st.rotation, st.localScale);
            }
            if (position.HasValue) t.position = position.Value;
            if (rotation.HasValue) t.rotation = rotation.Value;
            clone.MoveToScene(parent != null ? parent.gameObject.scene : SceneManagement.SceneManager.GetActiveScene());
            clone.Activate();
            return original is GameObject ? clone : map[original];
        }
    }
}
