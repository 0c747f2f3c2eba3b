using UnityEngine;

/// <summary>
/// Trophy ranks 0..7 earned with match points. Trophy i is reached at targetXP[i] points in total;
/// trophy 0 is held from the start. Points and the rank are kept in PlayerPrefs ("trophyXP",
/// "trophyUnlocked").
/// </summary>
public class TrophiesManager : MonoBehaviour
{
    public static int trophyUnlocked;

    private static TrophiesManager instance;

    [SerializeField]
    private int[] targetXP = new int[] { 0, 100, 300, 600, 1000, 1600, 2500, 4000 };

    private void Awake()
    {
        instance = this;
        DontDestroyOnLoad(gameObject);
        trophyUnlocked = PlayerPrefs.GetInt("trophyUnlocked", 0);
    }

    public static TrophiesManager Instance()
    {
        return instance;
    }

    /// <summary>
    /// Points needed in total for the next trophy; the top trophy's own target once all are held.
    /// </summary>
    public int GetCurrentTargetXP()
    {
        return GetTargetXP(Mathf.Min(trophyUnlocked + 1, targetXP.Length - 1));
    }

    public int GetTargetXP(int trophyIndex)
    {
        return targetXP[trophyIndex];
    }

    /// <summary>
    /// Adds a match's points and returns true when they reached a new trophy.
    /// </summary>
    public bool SubmitXP(int points)
    {
        int xp = PlayerPrefs.GetInt("trophyXP", 0) + points;
        PlayerPrefs.SetInt("trophyXP", xp);

        bool unlocked = false;
        while (trophyUnlocked < targetXP.Length - 1 && xp >= targetXP[trophyUnlocked + 1])
        {
            trophyUnlocked++;
            unlocked = true;
        }
        if (unlocked)
        {
            PlayerPrefs.SetInt("trophyUnlocked", trophyUnlocked);
        }
        PlayerPrefs.Save();
        return unlocked;
    }
}
