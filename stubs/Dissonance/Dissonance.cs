// Stand-in for the Dissonance voice chat components (namespace Dissonance): they keep their settings;
// no voice is carried; the session's players are the local one and the connected clients.
using System.Collections.Generic;
using UnityEngine;

namespace Dissonance {
    public class VoicePlayerState {
        public float Volume { get; set; } = 1f;
    }

    public class DissonanceComms : MonoBehaviour {
        [SerializeField] private string _playerName;
        [SerializeField] private bool _isDeafened;

        readonly Dictionary<string, VoicePlayerState> players = new Dictionary<string, VoicePlayerState>();

        public string LocalPlayerName { get => _playerName; set => _playerName = value; }
        public bool IsDeafened { get => _isDeafened; set => _isDeafened = value; }

        // The session's players are the local one and each connected client (named by its client id, as the game
        // names them); null for a player not in the session, as in the library.
        public VoicePlayerState FindPlayer(string playerId) {
            var net = Unity.Netcode.NetworkManager.Singleton;
            bool connected = ulong.TryParse(playerId, out ulong id) && net != null && System.Linq.Enumerable.Contains(net.ConnectedClientsIds, id);
            if (playerId == null || playerId != _playerName && !connected) return null;
            if (!players.TryGetValue(playerId, out var state)) players[playerId] = state = new VoicePlayerState();
            return state;
        }
    }

    public class VoiceBroadcastTrigger : MonoBehaviour {
        [SerializeField] private bool _isMuted;

        public bool IsMuted { get => _isMuted; set => _isMuted = value; }
    }
}
