using Steamworks;

/// <summary>
/// Front for the menus: routes host, join and lobby calls to the transport manager that does them.
/// </summary>
public class NetManager
{
    public static readonly NetManager Instance = new NetManager();

    public void SteamHost()
    {
        SteamManager.Instance.StartHostAsync();
    }

    public void UTPJoin(string ip)
    {
        UipManager.Instance.StartClient(ip);
    }

    public void SteamRefreshLobbies(bool friendsOnly)
    {
        if (friendsOnly)
        {
            SteamManager.Instance.RefreshFriendLobbies();
        }
        else
        {
            SteamManager.Instance.RefreshLobbiesAsync(20);
        }
    }

    public void SteamJoin(SteamId owner)
    {
        SteamManager.Instance.StartClient(owner);
    }
}
