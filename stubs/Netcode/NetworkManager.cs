// Stand-in for Unity.Netcode's NetworkManager: one process is the host (see README.md).
namespace Unity.Netcode {
    public class NetworkManager : UnityEngine.MonoBehaviour {
        public static NetworkManager Singleton { get; private set; }
    }
}
