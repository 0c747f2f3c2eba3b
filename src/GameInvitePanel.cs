/*
 * Rebuilds the invite list from NetworkManagerWiz's friends each time the panel is enabled, one
 * entry per friend, after destroying the previous entries and hiding the notice. ShowInvite names
 * the friend and sets a deadline. Update hides the notice on the first frame whose Time.time
 * reaches it, so a call at 10.0 s hides it at 12.0 s or just after, and a second call restarts the
 * two seconds.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Lists the friends to invite to the game (one GameInviteEntry each, rebuilt when shown) and
/// briefly names the friend an invite was sent to.
/// </summary>
public class GameInvitePanel : MonoBehaviour
{
    private const float NoticeSeconds = 2f;

    [SerializeField]
    private GameInviteEntry entryPrefab;
    [SerializeField]
    private Transform entryParent;
    [SerializeField]
    private GameObject inviteSentNotice;
    [SerializeField]
    private Text inviteSentNameText;

    private readonly List<GameInviteEntry> entries = new List<GameInviteEntry>();
    /// <summary>
    /// Only read while the notice is active.
    /// </summary>
    private float hideNoticeTime;

    private void OnEnable()
    {
        foreach (GameInviteEntry entry in entries)
        {
            Destroy(entry.gameObject);
        }
        entries.Clear();
        foreach (NetworkManagerWiz.FriendStatus status in NetworkManagerWiz.Instance().Friends())
        {
            GameInviteEntry entry = Instantiate(entryPrefab, entryParent);
            entry.Populate(status);
            entries.Add(entry);
        }
        inviteSentNotice.SetActive(false);
    }

    private void Update()
    {
        if (inviteSentNotice.activeSelf && Time.time >= hideNoticeTime)
        {
            inviteSentNotice.SetActive(false);
        }
    }

    public void ShowInvite(string displayName)
    {
        inviteSentNameText.text = displayName;
        inviteSentNotice.SetActive(true);
        hideNoticeTime = Time.time + NoticeSeconds;
    }
}
