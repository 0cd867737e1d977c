// Stand-in for Facepunch.Steamworks' client, ids and friends (Steamworks, Steamworks.Data): Init signs
// in a local user under the app id the code passes; this user has no friends.
using System;
using System.Collections.Generic;
using Steamworks.Data;

namespace Steamworks {
    public enum Result { None = 0, OK = 1, Fail = 2 }

    public static class SteamClient {
        public static bool IsValid { get; private set; }
        public static AppId AppId { get; private set; }
        public static SteamId SteamId => 76561197960265729UL;
        public static string Name => "Player";

        public static void Init(uint appid, bool asyncCallbacks = true) {
            if (IsValid) throw new Exception("Calling SteamClient.Init but is already initialized");
            AppId = appid;
            IsValid = true;
        }

        // Callbacks are raised as things happen, so there is nothing queued to run.
        public static void RunCallbacks() { }

        public static void Shutdown() => IsValid = false;
    }

    public struct SteamId {
        public ulong Value;

        public uint AccountId => (uint)(Value & 0xFFFFFFFFUL);

        public static implicit operator SteamId(ulong value) => new SteamId { Value = value };
        public static implicit operator ulong(SteamId value) => value.Value;

        public override string ToString() => Value.ToString();
    }

    public struct Friend {
        public SteamId Id;

        public Friend(SteamId steamid) { Id = steamid; }

        public string Name => Id.Value == SteamClient.SteamId.Value ? SteamClient.Name : "[unknown]";

        // Nothing is known of other users' games.
        public bool IsPlayingThisGame => false;
        public FriendGameInfo? GameInfo => null;

        public struct FriendGameInfo {
            public Lobby? Lobby { get; }
        }
    }

    public static class SteamFriends {
        // Raised by the overlay when the user accepts an invitation; there is no overlay here.
        public static event Action<Lobby, SteamId> OnGameLobbyJoinRequested;

        public static IEnumerable<Friend> GetFriends() => Array.Empty<Friend>();
    }
}

namespace Steamworks.Data {
    public struct AppId {
        public uint Value;

        public static implicit operator AppId(uint value) => new AppId { Value = value };
        public static implicit operator uint(AppId value) => value.Value;

        public override string ToString() => Value.ToString();
    }
}
