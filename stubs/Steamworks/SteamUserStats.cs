// Stand-in for Facepunch.Steamworks' stats and achievements (SteamUserStats, Steamworks.Data.Achievement):
// values are kept in memory for the local user; storing always succeeds.
using System.Collections.Generic;

namespace Steamworks {
    public static class SteamUserStats {
        internal static readonly Dictionary<string, int> stats = new Dictionary<string, int>();
        internal static readonly HashSet<string> achieved = new HashSet<string>();

        public static bool RequestCurrentStats() => SteamClient.IsValid;
        public static bool StoreStats() => SteamClient.IsValid;

        public static bool ResetAll(bool includeAchievements) {
            stats.Clear();
            if (includeAchievements) achieved.Clear();
            return true;
        }

        public static bool SetStat(string name, int value) {
            stats[name] = value;
            return true;
        }

        public static bool AddStat(string name, int amount = 1) => SetStat(name, (stats.TryGetValue(name, out var v) ? v : 0) + amount);
    }
}

namespace Steamworks.Data {
    public struct Achievement {
        internal string Value;

        public Achievement(string name) { Value = name; }

        /// <summary>
        /// Any name is accepted and the call returns true, though Steam's SetAchievement fails for
        /// a name the app does not define.
        /// </summary>
        public bool Trigger(bool apply = true) {
            SteamUserStats.achieved.Add(Value);
            if (apply) SteamUserStats.StoreStats();
            return true;
        }

        public bool Clear() {
            SteamUserStats.achieved.Remove(Value);
            return true;
        }
    }
}
