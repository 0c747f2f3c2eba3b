using System.Collections;
using UnityEngine;

/// <summary>
/// One full-screen menu. MenusManager opens one menu type and closes the others; opening and
/// closing show and hide menuObj. Menus start closed.
/// </summary>
public class Menu : MonoBehaviour
{
    public MenuType menuType;

    [SerializeField]
    protected GameObject menuObj;

    protected virtual void Awake()
    {
        menuObj.SetActive(false);
    }

    public virtual void OpenMenu()
    {
        menuObj.SetActive(true);
    }

    public virtual void CloseMenu()
    {
        menuObj.SetActive(false);
    }

    /// <summary>
    /// Handles the link the app was opened with: a friend invite adds the friend; with joinLobby, a
    /// lobby invite goes online and joins that lobby's game as a friend game (once the connection
    /// is made).
    /// </summary>
    protected IEnumerator ProcessDeepLink(bool joinLobby)
    {
        // Let the menu finish opening first.
        yield return null;

        string friendId;
        string displayName;
        if (GameController.ParseFriendInvite(out friendId, out displayName))
        {
            NetworkManagerWiz.Instance().AddFriend(NetworkManagerWiz.MarshalFriend(friendId, displayName), null);
        }

        string lobbyId;
        if (joinLobby && GameController.ParseLobbyInvite(out lobbyId))
        {
            if (NetworkManagerWiz.IsInOfflineMode())
            {
                NetworkManagerWiz.Instance().ExitOfflineMode();
            }
            NetworkManagerWiz.Instance().JoinGame(lobbyId, false, true);
        }
    }
}
