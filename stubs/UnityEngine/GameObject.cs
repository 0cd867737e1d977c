// Stand-in for the engine's UnityEngine.GameObject: components, activation, tags, layers, scenes,
// with the engine's message rules (Awake / OnEnable on activation, OnDisable on deactivation).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine {
    public sealed partial class GameObject : Object {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        internal Transform _transform;
        bool _activeSelf = true;
        internal Scene _scene;

        /// <summary>
        /// Any string can be assigned in this stub, whereas Unity rejects a tag that is not defined
        /// in the project.
        /// </summary>
        public string tag = "Untagged";
        /// <summary>
        /// Any int is accepted here, whereas Unity reports an error for a layer outside 0 to 31.
        /// </summary>
        public int layer;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, SceneManager.GetActiveScene()) { }

        public GameObject(string name, params Type[] components) : this(name) {
            foreach (var t in components) AddComponent(t);
        }

        internal GameObject(string name, Scene scene) {
            this.name = name;
            _scene = scene;
            _transform = new Transform();
            _transform.go = this;
            components.Add(_transform);
            all.Add(this);
        }

        public Transform transform => _transform;
        public GameObject gameObject => this;
        public Scene scene => _scene;
        public bool activeSelf => _activeSelf;
        public bool isStatic { get; set; }

        public bool activeInHierarchy {
            get {
                if (destroyed || !_activeSelf || !_scene.IsValid()) return false;
                var p = _transform.parent;
                return p == null || p.gameObject.activeInHierarchy;
            }
        }

        /// <summary>
        /// A tag that is not defined just gives false in this stub, whereas Unity also reports an
        /// error for it.
        /// </summary>
        public bool CompareTag(string t) => tag == t;

        public void SetActive(bool value) {
            // On a destroyed object this returns silently in this stub, whereas Unity throws
            // MissingReferenceException.
            if (_activeSelf == value || destroyed) return;
            bool was = activeInHierarchy;
            _activeSelf = value;
            bool now = activeInHierarchy;
            if (!was && now) Activate();
            else if (was && !now) Deactivate();
        }

        // ---- components ----

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type) {
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (req != null && GetComponent(req) == null && !req.IsAbstract) AddComponent(req);
            if (typeof(Transform).IsAssignableFrom(type)) {
                if (type == typeof(Transform) || _transform.GetType() == type) return _transform;
                var rt = (Transform)Activator.CreateInstance(type);
                rt.go = this;
                _transform.MoveTo(rt);
                components[components.IndexOf(_transform)] = rt;
                _transform = rt;
                return rt;
            }
            var c = CreateComponent(type);
            if (activeInHierarchy && !Engine.deferAwake) Engine.Awaken(c);
            return c;
        }

        internal Component CreateComponent(Type type) {
            var c = (Component)Activator.CreateInstance(type, true);
            SerializedFields.FillDefaults(c);
            c.go = this;
            components.Add(c);
            Engine.Register(c);
            return c;
        }

        internal void RemoveComponent(Component c) => components.Remove(c);

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type) {
            foreach (var c in components)
                if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public Component GetComponent(string type) =>
            components.FirstOrDefault(c => !c.destroyed && c.GetType().Name == type);

        public bool TryGetComponent<T>(out T component) {
            component = GetComponent<T>();
            return component != null && !(component is Object o && o == null);
        }

        public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();

        public void GetComponents<T>(List<T> results) {
            results.Clear();
            results.AddRange(GetComponents<T>());
        }

        public Component[] GetComponents(Type type) => components.Where(c => !c.destroyed && type.IsInstanceOfType(c)).ToArray();

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive) =>
            Walk(includeInactive).SelectMany(g => g.GetComponents<T>()).FirstOrDefault();

        public Component GetComponentInChildren(Type type, bool includeInactive = false) =>
            Walk(includeInactive).Select(g => g.GetComponent(type)).FirstOrDefault(c => c != null);

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive) =>
            Walk(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) {
            results.Clear();
            results.AddRange(GetComponentsInChildren<T>(includeInactive));
        }

        public void GetComponentsInChildren<T>(List<T> results) => GetComponentsInChildren(false, results);

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);

        public T GetComponentInParent<T>(bool includeInactive) {
            for (var t = _transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy) {
                    var c = t.gameObject.GetComponent<T>();
                    if (c != null) return c;
                }
            return default;
        }

        public T[] GetComponentsInParent<T>(bool includeInactive = false) {
            var list = new List<T>();
            for (var t = _transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy) list.AddRange(t.gameObject.GetComponents<T>());
            return list.ToArray();
        }

        /// <summary>This object and its descendants, depth first; inactive ones (and their children) only when asked.</summary>
        internal IEnumerable<GameObject> Walk(bool includeInactive) {
            if (destroyed || (!includeInactive && !activeInHierarchy && _scene.IsValid())) yield break;
            yield return this;
            foreach (var child in _transform.children.ToList())
                foreach (var g in child.gameObject.Walk(includeInactive)) yield return g;
        }

        // ---- lookups ----

        public static GameObject Find(string name) {
            if (name.Contains('/')) {
                var parts = name.Trim('/').Split('/');
                foreach (var root in all.Where(g => g.activeInHierarchy && g._transform.parent == null && g.name == parts[0])) {
                    var t = root._transform.Find(string.Join("/", parts.Skip(1)));
                    if (parts.Length == 1) return root;
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            return all.FirstOrDefault(g => g.activeInHierarchy && g.name == name);
        }

        // ---- engine internals ----

        /// <summary>Runs Awake and OnEnable, as the engine does, on every active component of this hierarchy.</summary>
        internal void Activate() {
            if (Engine.deferAwake) return;
            var list = Walk(false).SelectMany(g => g.components).ToList();
            foreach (var c in list) {
                if (c.destroyed || !c.gameObject.activeInHierarchy) continue;
                Engine.Awaken(c);
            }
        }

        internal void Deactivate() {
            foreach (var g in Walk(true).ToList()) {
                if (g != this && !g._activeSelf) continue;
                foreach (var c in g.components.ToList()) {
                    if (c is MonoBehaviour mb) mb.StopAllCoroutines();
                    if (c is Behaviour b) Engine.Disable(b);
                }
            }
        }

        internal void MoveToScene(Scene s) {
            foreach (var g in Walk(true)) g._scene = s;
        }

        internal static GameObject CloneHierarchy(GameObject src, Dictionary<Object, Object> map) {
            var go = new GameObject(src.name, default(Scene)) { tag = src.tag, layer = src.layer, _activeSelf = src._activeSelf };
            map[src] = go;
            if (src._transform.GetType() != typeof(Transform)) go.AddComponent(src._transform.GetType());
            src._transform.CopyTo(go._transform);
            map[src._transform] = go._transform;
            foreach (var c in src.components) {
                if (c is Transform || c.destroyed) continue;
                var copy = go.CreateComponent(c.GetType());
                if (c is Behaviour b) ((Behaviour)copy).m_Enabled = b.m_Enabled;
                map[c] = copy;
            }
            foreach (var child in src._transform.children) {
                var cc = CloneHierarchy(child.gameObject, map);
                cc._transform.SetParent(go._transform, false);
            }
            return go;
        }

        internal override void DestroyNow() {
            if (destroyed) return;
            if (activeInHierarchy) Deactivate();
            foreach (var child in _transform.children.ToList()) child.gameObject.DestroyNow();
            foreach (var c in components.ToList()) c.DestroyComponent();
            _transform.SetParentRaw(null);
            destroyed = true;
            all.Remove(this);
        }
    }
}
