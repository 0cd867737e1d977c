// Stand-in for FMOD's Unity integration (namespace FMODUnity): the runtime manager, event references,
// the event emitter component. No banks ship, so every event and bus is taken to exist; nothing is heard.
// The host gives the lengths of the events it ships (eventLengths, by path): their instances stop by
// themselves once played through.
using System;
using System.Collections.Generic;
using FMOD;
using FMOD.Studio;
using UnityEngine;

namespace FMODUnity {
    [Serializable]
    public struct EventReference {
        public GUID Guid;
        public string Path;

        public override string ToString() => $"{Guid} ({Path})";
    }

    public static class RuntimeManager {
        public static FMOD.Studio.System StudioSystem => default;

        /// <summary>Seconds each event lasts, by its path, as the host gives them (the banks would know); an event
        /// not listed plays until stopped.</summary>
        public static readonly Dictionary<string, float> eventLengths = new Dictionary<string, float>();

        public static EventInstance CreateInstance(EventReference eventReference) =>
            EventInstance.Create(eventReference.Path != null && eventLengths.TryGetValue(eventReference.Path, out float length) ? length : 0f);

        // A one-shot is started, released and left to finish: nothing can reach it, so nothing is kept.
        public static void PlayOneShot(EventReference eventReference, Vector3 position = default) { }

        // The instance takes the transform's position; it is not followed afterwards.
        public static void AttachInstanceToGameObject(EventInstance instance, Transform transform, bool nonRigidbodyVelocity = false) =>
            instance.set3DAttributes(RuntimeUtils.To3DAttributes(transform.position));

        public static Bus GetBus(string path) => new Bus { path = path };
    }

    public static class RuntimeUtils {
        static VECTOR ToFMODVector(Vector3 v) => new VECTOR { x = v.x, y = v.y, z = v.z };

        public static ATTRIBUTES_3D To3DAttributes(this Vector3 pos) => new ATTRIBUTES_3D {
            position = ToFMODVector(pos),
            forward = ToFMODVector(Vector3.forward),
            up = ToFMODVector(Vector3.up)
        };
    }

    public class StudioEventEmitter : MonoBehaviour {
        public EventReference EventReference;
        public bool AllowFadeout = true;

        EventInstance instance;

        public EventInstance EventInstance => instance;

        public void Play() {
            if (!instance.isValid()) instance = RuntimeManager.CreateInstance(EventReference);
            RuntimeManager.AttachInstanceToGameObject(instance, transform);
            instance.start();
        }

        public void Stop() {
            if (!instance.isValid()) return;
            instance.stop(AllowFadeout ? STOP_MODE.ALLOWFADEOUT : STOP_MODE.IMMEDIATE);
            instance.release();
            instance = default;
        }

        public bool IsPlaying() {
            if (!instance.isValid()) return false;
            instance.getPlaybackState(out PLAYBACK_STATE state);
            return state != PLAYBACK_STATE.STOPPED;
        }

        void OnDestroy() => Stop();
    }
}
