// Stand-in for Unity.Netcode's NetworkObject: spawning and despawning on the server (this process), with
// ids, owners and the spawn / despawn calls on the object's NetworkBehaviours, as the library makes them.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Unity.Netcode {
    public class SpawnStateException : Exception { public SpawnStateException(string message) : base(message) { } }
    public class NotServerException : Exception { public NotServerException(string message) : base(message) { } }
    public class NotListeningException : Exception { public NotListeningException(string message) : base(message) { } }

    public sealed class NetworkObject : MonoBehaviour {
        internal NetworkManager networkManager;
        List<NetworkBehaviour> spawnedBehaviours = new List<NetworkBehaviour>();

        public ulong NetworkObjectId { get; internal set; }
        public ulong OwnerClientId { get; internal set; }
        public bool IsSpawned { get; internal set; }
        public bool IsPlayerObject { get; internal set; }
        /// <summary>Null until spawned; true for an object spawned with its scene rather than by Spawn.</summary>
        public bool? IsSceneObject { get; internal set; }
        public bool DestroyWithScene { get; set; }

        public NetworkManager NetworkManager => networkManager != null ? networkManager : NetworkManager.Singleton;

        public bool IsOwner => NetworkManager != null && OwnerClientId == NetworkManager.LocalClientId;
        public bool IsLocalPlayer => NetworkManager != null && IsPlayerObject && OwnerClientId == NetworkManager.LocalClientId;

        public void Spawn(bool destroyWithScene = false) => SpawnInternal(destroyWithScene, NetworkManager.ServerClientId, false);

        public void SpawnAsPlayerObject(ulong clientId, bool destroyWithScene = false) => SpawnInternal(destroyWithScene, clientId, true);

        public void Despawn(bool destroy = true) {
            if (!IsSpawned) {
                Debug.LogError("Object is not spawned!");
                return;
            }
            NetworkManager.SpawnManager.DespawnObject(this, destroy);
        }

        void SpawnInternal(bool destroyWithScene, ulong ownerClientId, bool playerObject) {
            var nm = NetworkManager;
            if (nm == null || !nm.IsListening)
                throw new NotListeningException($"{nameof(NetworkManager)} is not listening, start a server or host before spawning objects");
            if (!nm.IsServer) throw new NotServerException($"Only server can spawn {nameof(NetworkObject)}s");
            if (playerObject && !nm.ConnectedClients.ContainsKey(ownerClientId)) {
                Debug.LogError($"Client-{ownerClientId} is not connected: cannot spawn its player object");
                return;
            }
            // A spawned object keeps a parent only when that is a NetworkObject: instantiated under a plain object (the
            // players under their spawn points), it stands at the root, where the scripts look for it (transform.root).
            if (transform.parent != null && transform.parent.GetComponentInParent<NetworkObject>(true) == null) transform.SetParent(null, true);
            nm.SpawnManager.SpawnObject(this, ownerClientId, playerObject, false, destroyWithScene);
        }

        /// <summary>Parents this spawned object under another spawned one (server only), as the library allows.</summary>
        public bool TrySetParent(Transform parent, bool worldPositionStays = true) {
            var parentObject = parent != null ? parent.GetComponent<NetworkObject>() : null;
            return parentObject != null && TrySetParent(parentObject, worldPositionStays);
        }

        public bool TrySetParent(NetworkObject parent, bool worldPositionStays = true) {
            var nm = NetworkManager;
            if (nm == null || !nm.IsListening || !nm.IsServer || !IsSpawned) return false;
            if (parent != null && !parent.IsSpawned) return false;
            transform.SetParent(parent != null ? parent.transform : null, worldPositionStays);
            foreach (var b in spawnedBehaviours.ToList()) {
                try { b.OnNetworkObjectParentChanged(parent); } catch (Exception e) { Debug.LogException(e, b); }
            }
            return true;
        }

        // ---- called by the spawn manager ----

        internal void InvokeBehaviourNetworkSpawn() {
            spawnedBehaviours = GetComponentsInChildren<NetworkBehaviour>(true).Where(b => b.NetworkObject == this).ToList();
            var active = spawnedBehaviours.Where(b => b.gameObject.activeInHierarchy).ToList();
            foreach (var b in active) b.InternalOnNetworkSpawn();
            foreach (var b in active) {
                try { b.OnNetworkSpawn(); } catch (Exception e) { Debug.LogException(e, b); }
            }
        }

        internal void InvokeBehaviourNetworkDespawn() {
            foreach (var b in spawnedBehaviours.ToList()) {
                b.InternalOnNetworkDespawn();
                try { b.OnNetworkDespawn(); } catch (Exception e) { Debug.LogException(e, b); }
            }
        }

        // The engine destroying a spawned object (with its scene, or by Destroy) despawns it first.
        void OnDestroy() {
            if (IsSpawned && NetworkManager != null && NetworkManager.SpawnManager != null)
                NetworkManager.SpawnManager.DespawnObject(this, false);
        }
    }
}
