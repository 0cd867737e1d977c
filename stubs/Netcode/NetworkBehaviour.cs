// Stand-in for Unity.Netcode's NetworkBehaviour and RPC attributes: a script on a NetworkObject that learns
// of its spawn and despawn. Without the library's code generation, calling an RPC method runs its body in
// this process, which is what the host does; a ClientRpc whose ClientRpcParams target other clients only
// does not run here (RpcTargets.cs).
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

// The generated-code members the scripts override (__getTypeName, NetworkVariableFields) are internal to the
// library, as in the real one.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Game")]

namespace Unity.Netcode {
    public abstract class NetworkBehaviour : MonoBehaviour {
        NetworkObject networkObject;
        bool varInit;

        internal readonly List<NetworkVariableBase> NetworkVariableFields = new List<NetworkVariableBase>();

        protected NetworkBehaviour() => RpcTargets.Patch(GetType().Assembly);

        public NetworkManager NetworkManager => NetworkObject != null && NetworkObject.networkManager != null
            ? NetworkObject.networkManager : NetworkManager.Singleton;

        public NetworkObject NetworkObject {
            get {
                if (networkObject == null) networkObject = GetComponentInParent<NetworkObject>(true);
                return networkObject;
            }
        }

        public bool IsSpawned { get; internal set; }
        public ulong OwnerClientId => NetworkObject != null ? NetworkObject.OwnerClientId : NetworkManager.ServerClientId;
        public bool IsOwner => NetworkObject != null && NetworkObject.IsOwner;
        public bool IsOwnedByServer => OwnerClientId == NetworkManager.ServerClientId;
        public bool IsLocalPlayer => NetworkObject != null && NetworkObject.IsLocalPlayer;

        bool IsRunning => NetworkManager != null && NetworkManager.IsListening;
        public bool IsServer => IsRunning && NetworkManager.IsServer;
        public bool IsClient => IsRunning && NetworkManager.IsClient;
        public bool IsHost => IsRunning && NetworkManager.IsHost;

        public virtual void OnNetworkSpawn() { }
        public virtual void OnNetworkDespawn() { }
        public virtual void OnNetworkObjectParentChanged(NetworkObject parentNetworkObject) { }

        public virtual void OnDestroy() { }

        // ---- the members the library's code generation fills in ----

        /// <summary>Without generated code, finds the behaviour's NetworkVariable and NetworkList fields.</summary>
        protected virtual void __initializeVariables() {
            for (var t = GetType(); t != null && t != typeof(NetworkBehaviour); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                    if (!typeof(NetworkVariableBase).IsAssignableFrom(f.FieldType)) continue;
                    var variable = (NetworkVariableBase)f.GetValue(this);
                    if (variable == null) {
                        Debug.LogError($"{t.Name}.{f.Name} cannot be null. All {nameof(NetworkVariableBase)} instances must be initialized.");
                        continue;
                    }
                    if (NetworkVariableFields.Contains(variable)) continue;
                    variable.Initialize(this);
                    __nameNetworkVariable(variable, f.Name);
                    NetworkVariableFields.Add(variable);
                }
        }

        protected virtual void __initializeRpcs() { }

        protected internal virtual string __getTypeName() => nameof(NetworkBehaviour);

        protected void __nameNetworkVariable(NetworkVariableBase variable, string varName) => variable.Name = varName;

        // ---- called by NetworkObject ----

        internal void InternalOnNetworkSpawn() {
            IsSpawned = true;
            if (varInit) return;
            varInit = true;
            __initializeVariables();
        }

        internal void InternalOnNetworkDespawn() => IsSpawned = false;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ServerRpcAttribute : Attribute {
        public bool RequireOwnership = true;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ClientRpcAttribute : Attribute { }

    public struct ServerRpcReceiveParams {
        public ulong SenderClientId;
    }

    /// <summary>The sender is the local client (the host, 0) unless a test sets another.</summary>
    public struct ServerRpcParams {
        public ServerRpcReceiveParams Receive;
    }

    public struct ClientRpcSendParams {
        public IReadOnlyList<ulong> TargetClientIds;
    }

    public struct ClientRpcParams {
        public ClientRpcSendParams Send;
    }
}
