/*
 * Holds the application's user settings as one object made of nested sections: system, game,
 * video, sound, input, key bindings and avatar. Each section sets its defaults in a parameterless
 * constructor (or, for video, one taking a resolution) and has a copy constructor, and the outer
 * class builds either all defaults from a screen Resolution or a deep copy of another instance.
 * Game, Video, Sound, Input and Keybinds implement value equality and matching hash codes field by
 * field. The outer Equals and GetHashCode combine only those five sections, so two instances that
 * differ only in system or avatar data compare equal.
 */
using Newtonsoft.Json;
using System;
using UnityEngine;

[Serializable]
public class AppSettings : IEquatable<AppSettings> {
    /// <summary>
    /// Backed by byte, so each value fits in one byte; none is the first member and is therefore 0,
    /// the value default(Key) yields.
    /// </summary>
    public enum Key : byte { none, forward, backward, left, right, run, crouch, jump, fire, use, drop, inventory, recipes, quests, status, remove, reload, voiceChat, locator }
    [Serializable]
    public class System {
        public bool sendLog;
        public bool editorFastStart;
        public bool useSpawnQueue;
        /// <summary>
        /// A ushort, so any value is limited to 0..65535.
        /// </summary>
        public ushort ipPort;
        public System() {
            sendLog = false;
            editorFastStart = false;
            useSpawnQueue = true;
            ipPort = 27000;
        }
        /// <summary>
        /// Copies every field; a null argument throws NullReferenceException on the first read.
        /// </summary>
        public System(System s) {
            sendLog = s.sendLog;
            editorFastStart = s.editorFastStart;
            useSpawnQueue = s.useSpawnQueue;
            ipPort = s.ipPort;
        }
    }
    [Serializable]
    public class Game : IEquatable<Game> {
        public bool autoSave;
        /// <summary>
        /// Stored as byte, so this and autoSaveBackupCount range from 0 to 255.
        /// </summary>
        public byte autoSavePeriod;
        public byte autoSaveBackupCount;
        public string lang;
        public bool dishwasherAssist;
        public Game() {
            autoSave = true;
            autoSavePeriod = 5;
            autoSaveBackupCount = 10;
            lang = "en";
            dishwasherAssist = true;
        }
        public Game(Game g) {
            autoSave = g.autoSave;
            autoSavePeriod = g.autoSavePeriod;
            autoSaveBackupCount = g.autoSaveBackupCount;
            lang = g.lang;
            dishwasherAssist = g.dishwasherAssist;
        }
        /// <summary>
        /// The string comparison on lang uses == which is ordinal and case-sensitive, so "en" and
        /// "EN" are different settings.
        /// </summary>
        public bool Equals(Game other) {
            if (other == null)
                return false;
            if (ReferenceEquals(this, other))
                return true;
            return autoSave == other.autoSave && autoSavePeriod == other.autoSavePeriod && autoSaveBackupCount == other.autoSaveBackupCount && lang == other.lang && dishwasherAssist == other.dishwasherAssist;
        }
        public override bool Equals(object obj) {
            if (obj == null)
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            // Requires the exact runtime type, so an instance of a subclass never equals a Game
            // even with identical fields, which keeps Equals symmetric.
            if (obj.GetType() != GetType())
                return false;
            return Equals((Game)obj);
        }
        /// <summary>
        /// Hashes exactly the fields Equals compares, so equal Games always give equal hashes.
        /// System.HashCode is seeded per process, so these values must not be stored or compared
        /// across runs.
        /// </summary>
        public override int GetHashCode() {
            var hashCode = new HashCode();
            hashCode.Add(autoSave);
            hashCode.Add(autoSavePeriod);
            hashCode.Add(autoSaveBackupCount);
            hashCode.Add(lang);
            hashCode.Add(dishwasherAssist);
            return hashCode.ToHashCode();
        }
    }
    [Serializable]
    public class Video : IEquatable<Video> {
        public Vector2Int resolution;
        public byte screenMode;
        public int fpsLimit;
        public bool vsync;
        public byte quality;
        public byte shadowMode;
        public bool bloom;
        public bool chromaticAberration;
        public bool depthOfField;
        public byte fov;
        public float postExposure;
        /// <summary>
        /// Only the resolution comes from the caller; every other video field gets a fixed default.
        /// </summary>
        public Video(int w, int h) {
            resolution = new Vector2Int(w, h);
            screenMode = 0;
            fpsLimit = 60;
            vsync = false;
            quality = 0;
            shadowMode = 0;
            bloom = true;
            chromaticAberration = false;
            depthOfField = false;
            fov = 75;
            postExposure = 1;
        }
        public Video(Video v) {
            // Vector2Int is a struct, so the resolution is copied by value and the copy shares no
            // state with v.
            resolution = v.resolution;
            screenMode = v.screenMode;
            fpsLimit = v.fpsLimit;
            vsync = v.vsync;
            quality = v.quality;
            shadowMode = v.shadowMode;
            bloom = v.bloom;
            chromaticAberration = v.chromaticAberration;
            depthOfField = v.depthOfField;
            fov = v.fov;
            postExposure = v.postExposure;
        }

        public bool Equals(Video other) {
            if (other == null)
                return false;
            if (ReferenceEquals(this, other))
                return true;
            // Float fields use float.Equals rather than ==, so a NaN postExposure still equals
            // itself and Equals stays reflexive and in step with the hash. There is no tolerance:
            // 1f and 1.0000001f count as different.
            return resolution.Equals(other.resolution) && screenMode == other.screenMode && fpsLimit == other.fpsLimit
                && vsync == other.vsync && quality == other.quality && shadowMode == other.shadowMode && bloom == other.bloom
                && chromaticAberration == other.chromaticAberration && depthOfField == other.depthOfField && fov == other.fov 
                && postExposure.Equals(other.postExposure);
        }
        public override bool Equals(object obj) {
            if (obj == null)
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            if (obj.GetType() != GetType())
                return false;
            return Equals((Video)obj);
        }
        /// <summary>
        /// Adds the same eleven fields that Equals compares, in the same order.
        /// </summary>
        public override int GetHashCode() {
            var hashCode = new HashCode();
            hashCode.Add(resolution);
            hashCode.Add(screenMode);
            hashCode.Add(fpsLimit);
            hashCode.Add(vsync);
            hashCode.Add(quality);
            hashCode.Add(shadowMode);
            hashCode.Add(bloom);
            hashCode.Add(chromaticAberration);
            hashCode.Add(depthOfField);
            hashCode.Add(fov);
            hashCode.Add(postExposure);
            return hashCode.ToHashCode();
        }
    }
    [Serializable]
    public class Sound : IEquatable<Sound> {
        public float musicVolume;
        public float soundVolume;
        public float voiceVolume;
        public bool useVoiceChat;
        public bool usePushToTalk;
        public Sound() {
            musicVolume = 0.5f;
            soundVolume = 0.75f;
            voiceVolume = 0.75f;
            useVoiceChat = true;
            usePushToTalk = true;
        }
        public Sound(Sound s) {
            musicVolume = s.musicVolume;
            soundVolume = s.soundVolume;
            voiceVolume = s.voiceVolume;
            useVoiceChat = s.useVoiceChat;
            usePushToTalk = s.usePushToTalk;
        }
        public bool Equals(Sound other) {
            if (other == null)
                return false;
            if (ReferenceEquals(this, other))
                return true;
            // Volumes are compared exactly with float.Equals, so a slider value that differs only
            // in its last bit counts as a change.
            return musicVolume.Equals(other.musicVolume) && soundVolume.Equals(other.soundVolume) && voiceVolume.Equals(other.voiceVolume)
                && useVoiceChat == other.useVoiceChat && usePushToTalk == other.usePushToTalk;
        }
        public override bool Equals(object obj) {
            if (obj == null)
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            if (obj.GetType() != GetType())
                return false;
            return Equals((Sound)obj);
        }
        public override int GetHashCode() {
            // Combines the same five fields that Equals compares.
            return HashCode.Combine(musicVolume, soundVolume, voiceVolume, useVoiceChat, usePushToTalk);
        }
    }
    [Serializable]
    public class Input : IEquatable<Input> {
        public float mouseSensitivity;
        public bool invertMouseY;
        public bool alwaysRun;
        public float gamepadSensitivity;
        public float gamepadDeadZone;
        public bool disableGamepad;
        public bool autoSlotItemUse;
        public Input() {
            mouseSensitivity = 10;
            invertMouseY = false;
            alwaysRun = true;
            gamepadSensitivity = 10;
            gamepadDeadZone = 0.1f;
            disableGamepad = false;
            autoSlotItemUse = false;
        }
        public Input(Input i) {
            mouseSensitivity = i.mouseSensitivity;
            invertMouseY = i.invertMouseY;
            alwaysRun = i.alwaysRun;
            gamepadSensitivity = i.gamepadSensitivity;
            gamepadDeadZone = i.gamepadDeadZone;
            disableGamepad = i.disableGamepad;
            autoSlotItemUse = i.autoSlotItemUse;
        }
        public bool Equals(Input other) {
            if (other == null)
                return false;
            if (ReferenceEquals(this, other))
                return true;
            // The three float fields use float.Equals and the four bools use ==, matching the
            // seven values hashed below.
            return mouseSensitivity.Equals(other.mouseSensitivity) && invertMouseY == other.invertMouseY && alwaysRun == other.alwaysRun
                && gamepadSensitivity.Equals(other.gamepadSensitivity) && gamepadDeadZone.Equals(other.gamepadDeadZone) && disableGamepad == other.disableGamepad
                && autoSlotItemUse == other.autoSlotItemUse;
        }
        public override bool Equals(object obj) {
            if (obj == null)
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            if (obj.GetType() != GetType())
                return false;
            return Equals((Input)obj);
        }
        public override int GetHashCode() {
            var hashCode = new HashCode();
            hashCode.Add(mouseSensitivity);
            hashCode.Add(invertMouseY);
            hashCode.Add(alwaysRun);
            hashCode.Add(gamepadSensitivity);
            hashCode.Add(gamepadDeadZone);
            hashCode.Add(disableGamepad);
            hashCode.Add(autoSlotItemUse);
            return hashCode.ToHashCode();
        }
    }
    [Serializable]
    public class Keybinds : IEquatable<Keybinds> {
        public KeyCode forward;
        public KeyCode backward;
        public KeyCode left;
        public KeyCode right;
        public KeyCode run;
        public KeyCode crouch;
        public KeyCode jump;
        public KeyCode fire;
        public KeyCode aim;
        public KeyCode reload;
        public KeyCode use;
        public KeyCode drop;
        public KeyCode inventory;
        public KeyCode recipes;
        public KeyCode quests;
        public KeyCode status;
        public KeyCode remove;
        public KeyCode voiceChat;
        public KeyCode locator;
        /// <summary>
        /// Default bindings; the Mouse0 and Mouse1 codes mean fire and aim sit on mouse buttons
        /// rather than keys.
        /// </summary>
        public Keybinds() {
            forward = KeyCode.W;
            backward = KeyCode.S;
            left = KeyCode.A;
            right = KeyCode.D;
            run = KeyCode.LeftShift;
            crouch = KeyCode.LeftControl;
            jump = KeyCode.Space;
            fire = KeyCode.Mouse0;
            aim = KeyCode.Mouse1;
            reload = KeyCode.R;
            use = KeyCode.E;
            drop = KeyCode.G;
            inventory = KeyCode.Tab;
            recipes = KeyCode.F1;
            quests = KeyCode.F2;
            status = KeyCode.F3;
            remove = KeyCode.X;
            voiceChat = KeyCode.V;
            locator = KeyCode.T;
        }
        public Keybinds(Keybinds k) {
            forward = k.forward;
            backward = k.backward;
            left = k.left;
            right = k.right;
            run = k.run;
            crouch = k.crouch;
            jump = k.jump;
            fire = k.fire;
            aim = k.aim;
            reload = k.reload;
            use = k.use;
            drop = k.drop;
            inventory = k.inventory;
            recipes = k.recipes;
            quests = k.quests;
            status = k.status;
            remove = k.remove;
            voiceChat = k.voiceChat;
            locator = k.locator;
        }
        public bool Equals(Keybinds other) {
            if (other == null)
                return false;
            if (ReferenceEquals(this, other))
                return true;
            // Compares all nineteen bindings one by one. Two actions bound to the same KeyCode are
            // neither rejected nor detected here.
            return forward == other.forward && backward == other.backward && left == other.left && right == other.right
                && run == other.run && crouch == other.crouch && jump == other.jump && fire == other.fire && aim == other.aim
                && reload == other.reload && use == other.use && drop == other.drop && inventory == other.inventory
                && recipes == other.recipes && quests == other.quests && status == other.status && remove == other.remove
                && voiceChat == other.voiceChat && locator == other.locator;
        }
        public override bool Equals(object obj) {
            if (obj == null)
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            if (obj.GetType() != GetType())
                return false;
            return Equals((Keybinds)obj);
        }
        public override int GetHashCode() {
            var hashCode = new HashCode();
            hashCode.Add(forward);
            hashCode.Add(backward);
            hashCode.Add(left);
            hashCode.Add(right);
            hashCode.Add(run);
            hashCode.Add(crouch);
            hashCode.Add(jump);
            hashCode.Add(fire);
            hashCode.Add(aim);
            hashCode.Add(reload);
            hashCode.Add(use);
            hashCode.Add(drop);
            hashCode.Add(inventory);
            hashCode.Add(recipes);
            hashCode.Add(quests);
            hashCode.Add(status);
            hashCode.Add(remove);
            hashCode.Add(voiceChat);
            hashCode.Add(locator);
            return hashCode.ToHashCode();
        }
    }
    [Serializable]
    public class Avatar {
        public string name;
        public byte body;
        /// <summary>
        /// The copy constructor always copies exactly 21 entries, so this array is expected to hold
        /// at least 21 bytes.
        /// </summary>
        public byte[] itemIds;
        public Avatar() {
            name = "";
            // The default array has 21 entries, matching that fixed count; body is left at 0.
            itemIds = new byte[] { 0, 0, 0, 0, 0, 2, 1, 0, 1, 0, 1, 1, 0, 0, 0, 1, 0, 0, 1, 1, 1 };
        }
        public Avatar(Avatar a) {
            name = a.name;
            body = a.body;
            // A fresh array, so editing the copy's items never changes the source. Array.Copy
            // throws if a.itemIds is null or shorter than 21, and silently drops any entries past
            // the 21st.
            itemIds = new byte[21];
            Array.Copy(a.itemIds, itemIds, 21);
        }
    }
    public System system;
    public Game game;
    public Video video;
    public Sound sound;
    public Input input;
    public Keybinds keybinds;
    public Avatar avatar;
    /// <summary>
    /// Deep copy: every section is a new object built by its copy constructor, so changes to the
    /// copy never reach s. A null s or a null section throws NullReferenceException.
    /// </summary>
    public AppSettings(AppSettings s) {
        system = new System(s.system);
        game = new Game(s.game);
        video = new Video(s.video);
        sound = new Sound(s.sound);
        input = new Input(s.input);
        keybinds = new Keybinds(s.keybinds);
        avatar = new Avatar(s.avatar);
    }
    /// <summary>
    /// Only the width and height of r are used; every other section gets its defaults.
    /// </summary>
    public AppSettings(Resolution r) {
        system = new System();
        game = new Game();
        video = new Video(r.width, r.height);
        sound = new Sound();
        input = new Input();
        keybinds = new Keybinds();
        avatar = new Avatar();
    }
    public bool Equals(AppSettings other) {
        if (other == null)
            return false;
        if (ReferenceEquals(this, other))
            return true;
        // Calls the static object.Equals(a, b), which returns true when both are null and false
        // when only one is. Otherwise it calls a.Equals(b), which goes through the section's
        // Equals(object) override to its typed Equals. System and avatar are left out of the
        // comparison.
        return Equals(game, other.game) && Equals(video, other.video) && Equals(sound, other.sound) && Equals(input, other.input) && Equals(keybinds, other.keybinds);
    }
    public override bool Equals(object obj) {
        if (obj == null)
            return false;
        if (ReferenceEquals(this, obj))
            return true;
        // Uses the same exact-type rule as the sections, so a subclass instance is never equal to
        // an AppSettings.
        if (obj.GetType() != GetType())
            return false;
        return Equals((AppSettings)obj);
    }
    /// <summary>
    /// Hashes the same five sections that Equals compares, so instances differing only in avatar or
    /// system still hash alike. All fields are public and mutable, so the hash changes after any
    /// edit; an instance used as a dictionary key must not be modified.
    /// </summary>
    public override int GetHashCode() {
        // HashCode.Combine counts a null section as 0 instead of throwing.
        return HashCode.Combine(game, video, sound, input, keybinds);
    }
}
