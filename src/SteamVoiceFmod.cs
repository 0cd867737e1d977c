/*
 * Captures Steam voice on the owning client, relays it through the server, and decodes it into a
 * ring buffer of float samples on each receiving client. Update reads compressed voice and sends
 * it to the server RPC, which forwards it to every client, or to all but the sender when _echo is
 * false. Each client decompresses the data and WriteToClip converts it to floats. The three
 * streams are reused across calls by resetting Position rather than reallocating, and Start must
 * have created them before any voice is sent or received.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using Steamworks;
using UnityEngine;
using System.IO;

using Unity.Netcode;
using UnityEngine.Profiling;
using System.Collections.ObjectModel;

/// <summary>
///  The most obnoxiously easy way to implement Steam VOIP
///  Create child with this script, make sure its afer the SteamManager
/// </summary>
public class SteamVoiceFmod : NetworkBehaviour
{
    MemoryStream output; // Steam's Voice Data
    MemoryStream stream;
    MemoryStream input;
    
    int optimalRate;
    int clipBufferSize;
    float[] clipBuffer;
    int playbackBuffer;
    int dataPosition, dataReceived;

    bool _echo = true;

    private bool _usePushToTalk;

    void Awake()
    {
        // Without a Steam manager the object is destroyed, so Start and Update never reach
        // SteamUser.
        if (SteamManager.Instance == null)
        {
            Destroy(gameObject);
            return;
        }
    }

    void Start()
    {
        optimalRate = (int)SteamUser.OptimalSampleRate;

        // Holds five seconds of samples at the optimal rate, for example 48000 × 5 = 240000
        // floats.
        clipBufferSize = optimalRate * 5;
        clipBuffer = new float[clipBufferSize];

        stream = new MemoryStream();
        output = new MemoryStream();
        input = new MemoryStream();
    }

    void Update()
    {
        if (!IsOwner) return;
        if (_usePushToTalk)
        {
            SteamUser.VoiceRecord = Input.GetKey(AppSettingsManager.Instance.appSettings.keybinds.voiceChat);
        }
        if (SteamUser.HasVoiceData)
        {
            int bytesWritten = SteamUser.ReadVoiceData(stream);
            // GetBuffer returns the whole underlying array, so bytesWritten marks the valid
            // prefix, and rewinding lets the next read overwrite from the start.
            stream.Position = 0;
            SendVoiceServerRpc(stream.GetBuffer(), bytesWritten);
        }
    }

    [ServerRpc]
    public void SendVoiceServerRpc(byte[] compressed, int bytesWritten, ServerRpcParams serverRpcParams = default)
    {
        // A count outside the array is rejected before it can be used to read past the array's
        // end.
        if (compressed == null || bytesWritten < 0 || bytesWritten > compressed.Length) return;
        ulong senderId = serverRpcParams.Receive.SenderClientId;
        if (!_echo)
        {
            List<ulong> targetClientIds = NetworkManager.Singleton.ConnectedClientsIds.ToList();
            targetClientIds.Remove(senderId);
            var clientRpcParams = new ClientRpcParams
            {
                Send = new ClientRpcSendParams
                {
                    TargetClientIds = new Collection<ulong>(targetClientIds)
                }
            };
            BroadcastVoiceClientRpc(compressed, bytesWritten, clientRpcParams);
        }
        else
        {
            BroadcastVoiceClientRpc(compressed, bytesWritten);
        }
    }
    [ClientRpc]
    public void BroadcastVoiceClientRpc(byte[] compressed, int bytesWritten, ClientRpcParams clientRpcParams = default)
    {
        if (compressed == null || bytesWritten < 0 || bytesWritten > compressed.Length) return;
        input.Write(compressed, 0, bytesWritten);
        // Rewinds so DecompressVoice reads the chunk that was just written.
        input.Position = 0;

        int uncompressedWritten = SteamUser.DecompressVoice(input, bytesWritten, output);
        input.Position = 0;

        byte[] uncompressed = output.GetBuffer();
        WriteToClip(uncompressed, uncompressedWritten);
        output.Position = 0;
    }

    void WriteToClip(byte[] uncompressed, int iSize /*Uncompressed Size*/)
    {
        // Each sample is two little-endian bytes, so bytes 0x00 and 0x80 form -32768, which
        // divides to about -1.00003.
        for (int i = 0; i < iSize; i += 2)
        {
            // Convert source from two byte chunks into a short and then to float for unity
            float f = (short)(uncompressed[i] | uncompressed[i + 1] << 8) / 32767.0f;

            // Fill our buffer
            clipBuffer[dataReceived] = f;

            // Update our buffer position for the next incoming voice data
            dataReceived = (dataReceived + 1) % clipBufferSize;
            playbackBuffer++;
        }
    }
}
