using UnityEngine;

/// <summary>
/// One clothing item of a ClothingPanel. Pressing it wears an unlocked item. A locked item with a
/// social unlock type starts that action (like, follow, subscribe, share, rate), which unlocks it
/// through Unlock; other locked items come from prize crates.
/// </summary>
public class ClothingPanelEntry : MonoBehaviour
{
    [SerializeField]
    private GameObject lockedObj;
    [SerializeField]
    private GameObject selectedObj;
    /// <summary>
    /// Badges by Clothing.UnlockType value, telling how a locked item is earned; optional.
    /// </summary>
    [SerializeField]
    private GameObject[] unlockTypeBadges = new GameObject[0];

    private ClothingPanel panel;
    private string id;
    private Clothing.UnlockType unlockType;

    public void Populate(ClothingPanel owner, Clothing clothing)
    {
        panel = owner;
        id = clothing.Id();
        unlockType = clothing.unlockType;
        Refresh();
    }

    public void Refresh()
    {
        bool unlocked = Clothing.IsIdUnlocked(id);
        lockedObj.SetActive(!unlocked);
        selectedObj.SetActive(unlocked && Clothing.SelectedClothingId(panel.clothingType) == id);
        for (int i = 0; i < unlockTypeBadges.Length; i++)
        {
            unlockTypeBadges[i].SetActive(!unlocked && i == (int)unlockType);
        }
    }

    /// <summary>
    /// Wired to the entry's button.
    /// </summary>
    public void OnPressed()
    {
        if (Clothing.IsIdUnlocked(id))
        {
            panel.Select(id);
            return;
        }

        switch (unlockType)
        {
            case Clothing.UnlockType.FACEBOOK_LIKE:
                SocialPrize.Instance().OpenFacebook(this);
                break;
            case Clothing.UnlockType.TWITTER_FOLLOW:
                SocialPrize.Instance().OpenTwitter(this);
                break;
            case Clothing.UnlockType.YOUTUBE_SUBSCRIBE:
                SocialPrize.Instance().OpenYoutube(this);
                break;
            case Clothing.UnlockType.RATE_US:
                SocialPrize.Instance().OpenRateUs(this);
                break;
            case Clothing.UnlockType.SHARE_SOCIAL:
                ShareSnapshot.Instance().Share(this);
                break;
            default:
                SoundManager.PlaySound2D(GameSound.Menu_Error);
                break;
        }
    }

    public void Unlock()
    {
        Clothing.UnlockId(id);
        GameController.Save();
        Refresh();
    }
}
