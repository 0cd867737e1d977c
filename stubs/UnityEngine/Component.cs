// Stand-in for the engine's UnityEngine.Component, Behaviour and MonoBehaviour: the component model,
// enabled state with OnEnable / OnDisable, coroutines and Invoke, run by the player loop in Engine.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public partial class Component : Object {
        internal GameObject go;
        internal bool awoken;

        public GameObject gameObject => go;
        public Transform transform => go?._transform;
        public string tag { get => go.tag; set => go.tag = value; }
        public override string name { get => go != null ? go.name : base.name; set { if (go != null) go.name = value; else base.name = value; } }

        public bool CompareTag(string t) => go.CompareTag(t);
        public T GetComponent<T>() => go.GetComponent<T>();
        public Component GetComponent(Type type) => go.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => go.TryGetComponent(out component);
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public void GetComponents<T>(List<T> results) => go.GetComponents(results);
        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => go.GetComponentsInChildren<T>(includeInactive);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) => go.GetComponentsInChildren(includeInactive, results);
        public void GetComponentsInChildren<T>(List<T> results) => go.GetComponentsInChildren(results);
        public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
        public T GetComponentInParent<T>(bool includeInactive) => go.GetComponentInParent<T>(includeInactive);
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => go.GetComponentsInParent<T>(includeInactive);

        internal override void DestroyNow() {
            if (destroyed) return;
            // Destroying a Transform here destroys its whole GameObject; Unity refuses and logs an
            // error instead.
            if (this is Transform) { go.DestroyNow(); return; }
            DestroyComponent();
        }

        internal void DestroyComponent() {
            if (destroyed) return;
            if (this is MonoBehaviour mb) mb.StopAllCoroutines();
            if (this is Behaviour b) Engine.Disable(b);
            if (awoken) Engine.Send(this, "OnDestroy");
            destroyed = true;
            go?.RemoveComponent(this);
            Engine.Unregister(this);
        }
    }

    public partial class Behaviour : Component {
        internal bool m_Enabled = true;
        internal bool enabledState;

        public bool enabled {
            get => m_Enabled;
            set {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (destroyed || !awoken || !go.activeInHierarchy) return;
                if (value) Engine.Enable(this);
                else Engine.Disable(this);
            }
        }

        public bool isActiveAndEnabled => !destroyed && m_Enabled && go != null && go.activeInHierarchy;
    }

    public partial class MonoBehaviour : Behaviour {
        internal bool started;
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine) {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!go.activeInHierarchy) {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine);
            coroutines.Add(co);
            co.Step();
            return co;
        }

        public Coroutine StartCoroutine(string methodName) =>
            StartCoroutine((IEnumerator)Engine.FindMethod(GetType(), methodName, 0).Invoke(this, null));

        public void StopCoroutine(Coroutine routine) => routine?.Stop();

        public void StopCoroutine(IEnumerator routine) {
            foreach (var c in coroutines.ToList()) if (c.root == routine) c.Stop();
        }

        public void StopCoroutine(string methodName) {
            // Here a coroutine is matched by the name of its iterator's type, so one started from
            // an IEnumerator can be stopped too; Unity stops by name only those started with
            // StartCoroutine(string).
            foreach (var c in coroutines.ToList())
                if (c.root.GetType().Name.Contains("<" + methodName + ">")) c.Stop();
        }

        public void StopAllCoroutines() {
            foreach (var c in coroutines.ToList()) c.Stop();
        }

        public void Invoke(string methodName, float time) => Engine.AddInvoke(this, methodName, time, -1f);

        public void InvokeRepeating(string methodName, float time, float repeatRate) =>
            Engine.AddInvoke(this, methodName, time, repeatRate);
    }
}
