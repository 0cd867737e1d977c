// Stand-in for Unity Gaming Services' Lobby (Unity.Services.Lobbies): lobbies live in memory in this
// process, so a lobby created here is found and joined here. The caller is the signed-in player; each
// call answers a fresh copy showing the data that player may see, as the service does. A lobby's host is the
// player it is created with (another player's, for the host's `lobby` line), else the caller.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unity.Services.Authentication;
using Unity.Services.Core;
using Unity.Services.Lobbies.Models;

namespace Unity.Services.Lobbies {
    /// <summary>
    /// Only these reasons are raised here; the library's LobbyExceptionReason has many more values.
    /// </summary>
    public enum LobbyExceptionReason { ValidationError, Forbidden, EntityNotFound, LobbyNotFound, LobbyConflict, LobbyFull }

    public class LobbyServiceException : Exception {
        public LobbyExceptionReason Reason { get; }

        public LobbyServiceException(LobbyExceptionReason reason, string message) : base(message) { Reason = reason; }
    }

    public class CreateLobbyOptions {
        public bool? IsPrivate { get; set; }
        public Player Player { get; set; }
        public Dictionary<string, DataObject> Data { get; set; }
    }

    public class QueryLobbiesOptions {
        public int Count { get; set; } = 10;
        public List<QueryFilter> Filters { get; set; }
        public List<QueryOrder> Order { get; set; }
    }

    public class JoinLobbyByCodeOptions {
        public Player Player { get; set; }
    }

    public class JoinLobbyByIdOptions {
        public Player Player { get; set; }
    }

    // The older entry point; the same service.
    public static class Lobbies {
        public static LobbyService Instance => LobbyService.Instance;
    }

    public sealed class LobbyService {
        public static LobbyService Instance { get; } = new LobbyService();

        // The service's own records, in creation order.
        readonly List<Lobby> lobbies = new List<Lobby>();
        DateTime lastCreated;

        static string Caller => AuthenticationService.Instance.PlayerId;

        public Task<Lobby> CreateLobbyAsync(string lobbyName, int maxPlayers, CreateLobbyOptions options = null) {
            if (string.IsNullOrEmpty(lobbyName) || maxPlayers < 1 || maxPlayers > 100)
                return Fail<Lobby>(LobbyExceptionReason.ValidationError, "invalid lobby name or player count");
            ulong n = ServiceIds.Next();
            var now = DateTime.UtcNow;
            if (now <= lastCreated) now = lastCreated.AddTicks(1);
            lastCreated = now;
            var lobby = new Lobby {
                Id = ServiceIds.Id(n, 22),
                LobbyCode = ServiceIds.Code(n, 6),
                Name = lobbyName,
                MaxPlayers = maxPlayers,
                IsPrivate = options?.IsPrivate ?? false,
                HostId = options?.Player?.Id ?? Caller,
                Players = new List<Player> { new Player(options?.Player?.Id ?? Caller) },
                Data = new Dictionary<string, DataObject>(options?.Data ?? new Dictionary<string, DataObject>()),
                Created = now,
                LastUpdated = now
            };
            lobbies.Add(lobby);
            return Task.FromResult(lobby.CopyFor(lobby.HostId));
        }

        // Private lobbies are not listed; results show public data only.
        public Task<QueryResponse> QueryLobbiesAsync(QueryLobbiesOptions options = null) {
            options ??= new QueryLobbiesOptions();
            IEnumerable<Lobby> found = lobbies.Where(l => !l.IsPrivate);
            foreach (var f in options.Filters ?? new List<QueryFilter>()) found = found.Where(f.Matches).ToList();
            IOrderedEnumerable<Lobby> ordered = null;
            foreach (var o in options.Order ?? new List<QueryOrder>()) ordered = o.Apply(found, ordered);
            found = (ordered ?? found).Take(options.Count);
            return Task.FromResult(new QueryResponse { Results = found.Select(l => l.CopyFor(null)).ToList() });
        }

        public Task<Lobby> JoinLobbyByCodeAsync(string lobbyCode, JoinLobbyByCodeOptions options = null) =>
            Join(lobbies.Find(l => string.Equals(l.LobbyCode, lobbyCode, StringComparison.OrdinalIgnoreCase)), options?.Player);

        public Task<Lobby> JoinLobbyByIdAsync(string lobbyId, JoinLobbyByIdOptions options = null) =>
            Join(Find(lobbyId), options?.Player);

        Task<Lobby> Join(Lobby lobby, Player player) {
            if (lobby == null) return Fail<Lobby>(LobbyExceptionReason.LobbyNotFound, "lobby not found");
            string id = player?.Id ?? Caller;
            if (lobby.Players.Exists(p => p.Id == id)) return Fail<Lobby>(LobbyExceptionReason.LobbyConflict, "player is already a member of the lobby");
            if (lobby.AvailableSlots == 0) return Fail<Lobby>(LobbyExceptionReason.LobbyFull, "lobby is full");
            lobby.Players.Add(new Player(id));
            lobby.LastUpdated = DateTime.UtcNow;
            return Task.FromResult(lobby.CopyFor(id));
        }

        public Task SendHeartbeatPingAsync(string lobbyId) {
            var lobby = Find(lobbyId);
            if (lobby == null) return Fail<bool>(LobbyExceptionReason.LobbyNotFound, "lobby not found");
            if (lobby.HostId != Caller) return Fail<bool>(LobbyExceptionReason.Forbidden, "only the host may send heartbeats");
            lobby.LastUpdated = DateTime.UtcNow;
            return Task.CompletedTask;
        }

        public Task DeleteLobbyAsync(string lobbyId) {
            var lobby = Find(lobbyId);
            if (lobby == null) return Fail<bool>(LobbyExceptionReason.LobbyNotFound, "lobby not found");
            if (lobby.HostId != Caller) return Fail<bool>(LobbyExceptionReason.Forbidden, "only the host may delete the lobby");
            lobbies.Remove(lobby);
            return Task.CompletedTask;
        }

        // A leaving host hands the lobby to the next player; an empty lobby is gone.
        public Task RemovePlayerAsync(string lobbyId, string playerId) {
            var lobby = Find(lobbyId);
            if (lobby == null) return Fail<bool>(LobbyExceptionReason.LobbyNotFound, "lobby not found");
            // Any caller may remove any player here, with no check on who asks; the service lets
            // only the host, or the player leaving, remove a player and answers Forbidden
            // otherwise.
            if (lobby.Players.RemoveAll(p => p.Id == playerId) == 0) return Fail<bool>(LobbyExceptionReason.EntityNotFound, "player not found");
            if (lobby.Players.Count == 0) lobbies.Remove(lobby);
            else if (lobby.HostId == playerId) lobby.HostId = lobby.Players[0].Id;
            lobby.LastUpdated = DateTime.UtcNow;
            return Task.CompletedTask;
        }

        Lobby Find(string lobbyId) => lobbies.Find(l => l.Id == lobbyId);

        static Task<T> Fail<T>(LobbyExceptionReason reason, string message) =>
            Task.FromException<T>(new LobbyServiceException(reason, message));
    }
}

namespace Unity.Services.Lobbies.Models {
    public class Lobby {
        public string Id { get; internal set; }
        public string LobbyCode { get; internal set; }
        public string Name { get; internal set; }
        public int MaxPlayers { get; internal set; }
        public int AvailableSlots => MaxPlayers - Players.Count;
        public bool IsPrivate { get; internal set; }
        public string HostId { get; internal set; }
        public List<Player> Players { get; internal set; }
        public Dictionary<string, DataObject> Data { get; internal set; }
        public DateTime Created { get; internal set; }
        public DateTime LastUpdated { get; internal set; }

        // What the given player sees: the host all data, members public and member data, others
        // (null: a search) public data and no lobby code.
        internal Lobby CopyFor(string playerId) {
            bool host = playerId != null && playerId == HostId;
            bool member = playerId != null && Players.Exists(p => p.Id == playerId);
            return new Lobby {
                Id = Id, LobbyCode = member ? LobbyCode : null, Name = Name, MaxPlayers = MaxPlayers,
                IsPrivate = IsPrivate, HostId = HostId, Created = Created, LastUpdated = LastUpdated,
                Players = Players.Select(p => new Player(p.Id)).ToList(),
                Data = Data.Where(kv => kv.Value.Visibility == DataObject.VisibilityOptions.Public
                                        || kv.Value.Visibility == DataObject.VisibilityOptions.Member && member || host)
                           .ToDictionary(kv => kv.Key, kv => new DataObject(kv.Value.Visibility, kv.Value.Value))
            };
        }
    }

    public class Player {
        /// <summary>
        /// Only the id is kept; the library's Player also carries player data, connection info and
        /// join and update times, which this stub has no place for, so CopyFor hands back bare ids.
        /// </summary>
        public string Id { get; internal set; }

        public Player(string id = null) { Id = id; }
    }

    public class DataObject {
        public enum VisibilityOptions { Public = 1, Member = 2, Private = 3 }

        public VisibilityOptions Visibility { get; }
        public string Value { get; }

        public DataObject(VisibilityOptions visibility, string value = null) {
            Visibility = visibility;
            Value = value;
        }
    }

    public class QueryFilter {
        /// <summary>
        /// Only these two numeric fields can be filtered on here; the library's FieldOptions also
        /// covers the name, the creation time, the lobby code and the indexed string and number
        /// data fields, among others.
        /// </summary>
        public enum FieldOptions { MaxPlayers, AvailableSlots }
        public enum OpOptions { EQ, NE, LT, LE, GT, GE }

        public FieldOptions Field { get; }
        public string Value { get; }
        public OpOptions Op { get; }

        public QueryFilter(FieldOptions field, string value, OpOptions op) {
            Field = field;
            Value = value;
            Op = op;
        }

        internal bool Matches(Lobby lobby) {
            int have = Field == FieldOptions.MaxPlayers ? lobby.MaxPlayers : lobby.AvailableSlots;
            int c = have.CompareTo(int.Parse(Value));
            return Op switch {
                OpOptions.EQ => c == 0, OpOptions.NE => c != 0, OpOptions.LT => c < 0,
                OpOptions.LE => c <= 0, OpOptions.GT => c > 0, _ => c >= 0
            };
        }
    }

    public class QueryOrder {
        public enum FieldOptions { Name, MaxPlayers, AvailableSlots, Created }

        public bool Asc { get; }
        public FieldOptions Field { get; }

        public QueryOrder(bool asc, FieldOptions field) {
            Asc = asc;
            Field = field;
        }

        internal IOrderedEnumerable<Lobby> Apply(IEnumerable<Lobby> lobbies, IOrderedEnumerable<Lobby> ordered) {
            Func<Lobby, IComparable> key = Field switch {
                FieldOptions.Name => l => l.Name,
                FieldOptions.MaxPlayers => l => l.MaxPlayers,
                FieldOptions.AvailableSlots => l => l.AvailableSlots,
                _ => l => l.Created
            };
            if (ordered == null) return Asc ? lobbies.OrderBy(key) : lobbies.OrderByDescending(key);
            return Asc ? ordered.ThenBy(key) : ordered.ThenByDescending(key);
        }
    }

    public class QueryResponse {
        public List<Lobby> Results { get; internal set; }
    }
}
