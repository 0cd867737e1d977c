// Stand-in for the engine's particle systems (UnityEngine.ParticleSystem): Play and Stop switch whether it
// plays, for its child systems too; no particles are made.

namespace UnityEngine {
    public partial class ParticleSystem : Component {
        bool playing;

        public bool isPlaying => playing;

        public void Play() => Play(true);
        public void Play(bool withChildren) => Each(withChildren, p => p.playing = true);

        public void Stop() => Stop(true);
        public void Stop(bool withChildren) => Each(withChildren, p => p.playing = false);

        void Each(bool withChildren, System.Action<ParticleSystem> action) {
            if (!withChildren) { action(this); return; }
            foreach (var p in GetComponentsInChildren<ParticleSystem>(true)) action(p);
        }
    }
}
