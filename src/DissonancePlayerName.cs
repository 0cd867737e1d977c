/*
 * Sets the local voice chat player name to this peer's Netcode client id as a decimal string.
 */
using Dissonance;
using Unity.Netcode;
using UnityEngine;

public class DissonancePlayerName : MonoBehaviour
{
    private DissonanceComms _comms;
    private void Awake()
    {
        _comms = GetComponent<DissonanceComms>();
        _comms.LocalPlayerName = NetworkManager.Singleton.LocalClientId.ToString();
    }
}
