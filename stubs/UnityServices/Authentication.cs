// Stand-in for Unity Gaming Services' authentication (Unity.Services.Authentication): anonymous sign-in
// succeeds at once; each profile is its own player, with an id that is the same on every run.
using System;
using System.Threading.Tasks;
using Unity.Services.Core;

namespace Unity.Services.Authentication {
    public sealed class AuthenticationService {
        public static AuthenticationService Instance { get; } = new AuthenticationService();

        public event Action SignedIn;

        public string PlayerId { get; private set; }

        public string Profile =>
            UnityServices.options.values.TryGetValue(AuthenticationExtensions.ProfileKey, out var p) ? (string)p : "default";

        public Task SignInAnonymouslyAsync() {
            PlayerId = ServiceIds.Id(ServiceIds.Hash(Profile), 28);
            SignedIn?.Invoke();
            return Task.CompletedTask;
        }
    }

    public static class AuthenticationExtensions {
        internal const string ProfileKey = "com.unity.services.authentication.profile";

        public static InitializationOptions SetProfile(this InitializationOptions self, string profile) =>
            self.SetOption(ProfileKey, profile);
    }
}
