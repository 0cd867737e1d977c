// Stand-in for Facepunch.Steamworks' workshop namespace (Steamworks.Ugc): the game only names the
// namespace, so it holds the one type that makes it exist.
namespace Steamworks.Ugc {
    public struct Query { }
}
