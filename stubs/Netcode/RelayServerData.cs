// Stand-in for Unity Transport's relay server data (Unity.Networking.Transport.Relay): what a relay
// allocation hands the transport. Its constructors from allocations are in stubs/UnityServices.
namespace Unity.Networking.Transport.Relay {
    public partial struct RelayServerData { }
}
