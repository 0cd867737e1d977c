// Stand-in for Unity Gaming Services' core (Unity.Services.Core): initialization succeeds at once and
// keeps its options (the profile) for the other services.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Unity.Services.Core {
    public enum ServicesInitializationState { Uninitialized, Initializing, Initialized }

    public class InitializationOptions {
        internal readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public InitializationOptions SetOption(string key, object value) {
            values[key] = value;
            return this;
        }
    }

    public static class UnityServices {
        internal static InitializationOptions options = new InitializationOptions();

        public static ServicesInitializationState State { get; private set; }

        // As in the library, the options of the first initialization stay.
        public static Task InitializeAsync(InitializationOptions options = null) {
            if (State == ServicesInitializationState.Initialized) return Task.CompletedTask;
            UnityServices.options = options ?? new InitializationOptions();
            // The state goes straight from Uninitialized to Initialized and never reads
            // Initializing, unlike the library, where State is Initializing while the returned
            // task runs.
            State = ServicesInitializationState.Initialized;
            return Task.CompletedTask;
        }
    }

    // Ids and codes for the in-process services: pseudo-random looking, the same on every run.
    internal static class ServiceIds {
        const string Upper = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
        const string Mixed = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
        static ulong _counter;

        internal static ulong Next() => ++_counter;

        internal static string Code(ulong seed, int length) => Make(seed, length, Upper);
        internal static string Id(ulong seed, int length) => Make(seed, length, Mixed);

        internal static ulong Hash(string s) {
            ulong h = 14695981039346656037UL;
            foreach (char c in s) { h ^= c; h *= 1099511628211UL; }
            return h;
        }

        internal static byte[] Bytes(ulong seed, int length) {
            var bytes = new byte[length];
            for (int i = 0; i < length; i++) bytes[i] = (byte)Mix(ref seed);
            return bytes;
        }

        static string Make(ulong seed, int length, string alphabet) {
            var chars = new char[length];
            for (int i = 0; i < length; i++) chars[i] = alphabet[(int)(Mix(ref seed) % (ulong)alphabet.Length)];
            return new string(chars);
        }

        static ulong Mix(ref ulong state) {
            ulong z = state += 0x9E3779B97F4A7C15UL;
            z = (z ^ (z >> 30)) * 0xBF58476D1CE4E5B9UL;
            z = (z ^ (z >> 27)) * 0x94D049BB133111EBUL;
            return z ^ (z >> 31);
        }
    }
}
