// Stand-in for the engine's UnityEngine.SceneManagement: scenes by name with no scene files. Loading a
// scene at the end of the frame destroys the objects of the scenes it replaces (not those kept by
// DontDestroyOnLoad), has Engine.sceneBuilder (the host) put the new scene's objects in place, then
// raises sceneLoaded.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement {
    public enum LoadSceneMode { Single, Additive }

    public partial struct Scene : IEquatable<Scene> {
        internal int handle;
        internal string _name;
        public string name => _name;
        /// <summary>
        /// Unity gives the scene's asset path here; this stub returns the scene name.
        /// </summary>
        public string path => _name;
        public bool IsValid() => handle != 0;
        public GameObject[] GetRootGameObjects() {
            int h = handle;
            return GameObject.all.Where(g => g._scene.handle == h && g.transform.parent == null).ToArray();
        }
        public static bool operator ==(Scene a, Scene b) => a.handle == b.handle;
        public static bool operator !=(Scene a, Scene b) => a.handle != b.handle;
        public bool Equals(Scene o) => handle == o.handle;
        public override bool Equals(object o) => o is Scene s && s.handle == handle;
        public override int GetHashCode() => handle;
    }

    public static partial class SceneManager {
        static int _nextHandle = 1;
        internal static readonly List<Scene> loaded = new List<Scene>();
        static Scene _active;
        static Scene? _building;
        static readonly List<(string name, LoadSceneMode mode, AsyncOperation op)> pending = new List<(string, LoadSceneMode, AsyncOperation)>();
        internal static Scene dontDestroyOnLoadScene = new Scene { handle = -1, _name = "DontDestroyOnLoad" };

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        public static Scene GetActiveScene() {
            if (_building.HasValue) return _building.Value;
            if (_active.handle == 0) {
                _active = new Scene { handle = _nextHandle++, _name = "Boot" };
                loaded.Add(_active);
            }
            return _active;
        }

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);

        /// <summary>
        /// Any name is queued and later built through Engine.sceneBuilder, whereas Unity logs an
        /// error and loads nothing for a scene that is not in the build settings.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode) => pending.Add((sceneName, mode, new AsyncOperation()));

        static void Unload(Scene scene) {
            foreach (var go in scene.GetRootGameObjects()) go.DestroyNow();
            loaded.RemoveAll(s => s.handle == scene.handle);
            sceneUnloaded?.Invoke(scene);
        }

        /// <summary>Loads the scenes asked for during the frame (called by Engine at its end).</summary>
        internal static void ProcessPending() {
            while (pending.Count > 0) {
                var (name, mode, op) = pending[0];
                pending.RemoveAt(0);
                var previous = GetActiveScene();
                if (mode == LoadSceneMode.Single)
                    foreach (var s in loaded.ToList()) Unload(s);
                var scene = new Scene { handle = _nextHandle++, _name = name };
                loaded.Add(scene);
                if (mode == LoadSceneMode.Single) _active = scene;
                _building = scene;
                try {
                    Engine.Build(() => Engine.sceneBuilder?.Invoke(scene));
                } catch (Exception e) {
                    Debug.LogException(e);
                } finally {
                    _building = null;
                }
                if (mode == LoadSceneMode.Single) activeSceneChanged?.Invoke(previous, scene);
                sceneLoaded?.Invoke(scene, mode);
                op.Complete();
            }
        }

        internal static void Reset() {
            loaded.Clear();
            pending.Clear();
            _active = default;
            _building = null;
            sceneLoaded = null;
            sceneUnloaded = null;
            activeSceneChanged = null;
        }
    }
}
