// Stand-in for Unity.Netcode's RPC code generation, the part that picks who runs a ClientRpc: the library
// puts a prologue in each [ClientRpc] method that sends it to the clients its ClientRpcParams target, so
// that a host runs the body only when its own client is among them. Here Harmony gives every [ClientRpc]
// method with a ClientRpcParams parameter that prologue, once per assembly, when the assembly's first
// NetworkBehaviour is made.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;

namespace Unity.Netcode {
    static class RpcTargets {
        static readonly Harmony harmony = new Harmony("Unity.Netcode.RpcTargets");
        static readonly HashSet<Assembly> patched = new HashSet<Assembly>();

        internal static void Patch(Assembly assembly) {
            if (!patched.Add(assembly)) return;
            var prefix = new HarmonyMethod(typeof(RpcTargets).GetMethod(nameof(Prologue), BindingFlags.Static | BindingFlags.NonPublic));
            foreach (var type in assembly.GetTypes().Where(t => typeof(NetworkBehaviour).IsAssignableFrom(t) && !t.ContainsGenericParameters))
                foreach (var method in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (method.IsDefined(typeof(ClientRpcAttribute), false) && !method.IsAbstract
                        && method.GetParameters().Any(p => p.ParameterType == typeof(ClientRpcParams)))
                        harmony.Patch(method, prefix);
        }

        /// <summary>Runs the body unless targets are set and the local client is not among them.</summary>
        static bool Prologue(object[] __args) {
            var local = NetworkManager.Singleton;
            foreach (var arg in __args)
                if (arg is ClientRpcParams p && p.Send.TargetClientIds != null && local != null)
                    return p.Send.TargetClientIds.Contains(local.LocalClientId);
            return true;
        }
    }
}
