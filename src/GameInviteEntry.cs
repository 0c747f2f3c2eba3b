/*
 * Shows one friend in the invite list and sends a lobby invite. Populate stores the friend and
 * shows the button only when they are online, on a matching version and not in a lobby or game.
 * Invite rechecks most of that, then blocks repeats for three seconds.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameInviteEntry : MonoBehaviour
{
    [SerializeField] Text nameText;
    [SerializeField] GameObject inviteButton;

    private float nextInviteTime;
    private NetworkManagerWiz.FriendStatus friendStatus;

    public void Populate(NetworkManagerWiz.FriendStatus status)
    {
        gameObject.SetActive(true);
        friendStatus = status;
        nameText.text = status.displayName;
        inviteButton.SetActive(!status.InGameLobby() && !status.Ingame() && status.isOnline && status.VersionMatch());
        nextInviteTime = Time.time;
    }

    public void Invite()
    {
        if(Time.time < nextInviteTime)
        {
            return;
        }

        if (friendStatus != null && !friendStatus.InGameLobby() && !friendStatus.Ingame() && friendStatus.isOnline)
        {
            LobbyManager.Instance().InviteFriend(friendStatus.friendId);
            nextInviteTime = Time.time + 3.0f;

            GetComponentInParent<GameInvitePanel>().ShowInvite(friendStatus.displayName);
        }
    }
}
