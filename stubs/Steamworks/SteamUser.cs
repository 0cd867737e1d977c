// Stand-in for Facepunch.Steamworks' voice (SteamUser): recording can be switched, but no voice is
// ever captured or decompressed.
using System.IO;

namespace Steamworks {
    public static class SteamUser {
        public static bool VoiceRecord { get; set; }
        public static bool HasVoiceData => false;
        public static uint OptimalSampleRate => 24000;

        public static int ReadVoiceData(Stream stream) => 0;

        public static int DecompressVoice(Stream input, int length, Stream output) => 0;
    }
}
