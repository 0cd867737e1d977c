// Stand-in for Facepunch.Steamworks' matchmaking (SteamMatchmaking, Steamworks.Data.Lobby, LobbyQuery):
// lobbies live in memory in this process, and their events are raised as Steam raises them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Steamworks.Data;

namespace Steamworks {
    public static class SteamMatchmaking {
        internal enum LobbyType { Private, FriendsOnly, Public, Invisible }

        internal sealed class LobbyState {
            internal SteamId owner;
            internal readonly List<SteamId> members = new List<SteamId>();
            internal int maxMembers;
            internal LobbyType type = LobbyType.Invisible;
            internal bool joinable = true;
            internal readonly Dictionary<string, string> data = new Dictionary<string, string>();
        }

        // The lobbies of this process, in creation order.
        internal static readonly Dictionary<ulong, LobbyState> lobbies = new Dictionary<ulong, LobbyState>();
        static ulong _nextLobby = 109775240917000000UL;

        public static event Action<Result, Lobby> OnLobbyCreated;
        public static event Action<Lobby> OnLobbyEntered;
        public static event Action<Lobby, Friend> OnLobbyMemberJoined;
        public static event Action<Lobby, Friend> OnLobbyMemberLeave;
        public static event Action<Friend, Lobby> OnLobbyInvite;

        public static LobbyQuery LobbyList => new LobbyQuery();

        // Created invisible with the local user in it, as the library does; then the callbacks.
        public static Task<Lobby?> CreateLobbyAsync(int maxMembers = 100) {
            var lobby = NewLobby(SteamClient.SteamId, maxMembers);
            Raise(() => OnLobbyCreated?.Invoke(Result.OK, lobby));
            Raise(() => OnLobbyEntered?.Invoke(lobby));
            return Task.FromResult<Lobby?>(lobby);
        }

        // Another user's lobby (the host's `lobby` line): created invisible with that user alone in it; the local user hears nothing.
        public static Lobby CreateOtherUsersLobby(int maxMembers) => NewLobby(++_otherUser, maxMembers);
        static ulong _otherUser = SteamClient.SteamId;

        static Lobby NewLobby(SteamId owner, int maxMembers) {
            var state = new LobbyState { owner = owner, maxMembers = maxMembers };
            state.members.Add(owner);
            var lobby = new Lobby(++_nextLobby);
            lobbies.Add(lobby.Id, state);
            return lobby;
        }

        internal static void Entered(Lobby lobby) => Raise(() => OnLobbyEntered?.Invoke(lobby));

        // A handler's exception is logged, not passed on to the caller, as the library's dispatch does.
        static void Raise(Action callback) {
            try { callback(); } catch (Exception e) { UnityEngine.Debug.LogException(e); }
        }
    }
}

namespace Steamworks.Data {
    using LobbyType = SteamMatchmaking.LobbyType;

    public struct Lobby {
        public SteamId Id { get; internal set; }

        public Lobby(SteamId id) { Id = id; }

        SteamMatchmaking.LobbyState state => SteamMatchmaking.lobbies.TryGetValue(Id, out var s) ? s : null;

        public Friend Owner => new Friend(state?.owner ?? default);
        public int MemberCount => state?.members.Count ?? 0;
        public int MaxMembers => state?.maxMembers ?? 0;

        public string GetData(string key) => state != null && state.data.TryGetValue(key, out var v) ? v : "";

        public bool SetData(string key, string value) {
            var s = state;
            if (s == null) return false;
            s.data[key] = value;
            return true;
        }

        public bool SetPublic() => SetType(LobbyType.Public);
        public bool SetFriendsOnly() => SetType(LobbyType.FriendsOnly);

        public bool SetJoinable(bool b) {
            var s = state;
            if (s == null) return false;
            s.joinable = b;
            return true;
        }

        bool SetType(LobbyType type) {
            var s = state;
            if (s == null) return false;
            s.type = type;
            return true;
        }

        // The data is already at hand in this process.
        public bool Refresh() => state != null;

        // The local user enters it and hears so, as on Steam.
        public Task Join() {
            var s = state;
            if (s == null) return Task.CompletedTask;
            if (!s.members.Contains(SteamClient.SteamId)) s.members.Add(SteamClient.SteamId);
            SteamMatchmaking.Entered(this);
            return Task.CompletedTask;
        }

        // An empty lobby is gone, as on Steam.
        public void Leave() {
            var s = state;
            if (s == null) return;
            s.members.Remove(SteamClient.SteamId);
            if (s.members.Count == 0) SteamMatchmaking.lobbies.Remove(Id);
        }
    }

    // A lobby search: finds the public, joinable lobbies of this process; null when there are none.
    public struct LobbyQuery {
        int? maxResults;

        public LobbyQuery FilterDistanceWorldwide() => this;

        public LobbyQuery WithMaxResults(int max) {
            maxResults = max;
            return this;
        }

        public Task<Lobby[]> RequestAsync() {
            var found = SteamMatchmaking.lobbies
                .Where(kv => kv.Value.type == LobbyType.Public && kv.Value.joinable)
                .Select(kv => new Lobby(kv.Key))
                .Take(maxResults ?? 50)
                .ToArray();
            return Task.FromResult(found.Length == 0 ? null : found);
        }
    }
}
