/*
 * Fills the stats panel from GameController.playerStats each time the panel is enabled. Eleven
 * counters are written as plain integers into their own Text fields, and the level label and
 * progress bar are both derived from one XP value read from the prefs. Nothing is cached or
 * refreshed later, so new values only appear the next time OnEnable runs.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The player's stats and level, redrawn whenever the panel is shown (and by GameController after a
/// cloud restore).
/// </summary>
public class BestScoresUI : MonoBehaviour
{
    /// <summary>
    /// Every Text and the Image must be wired in the inspector; an empty field stops OnEnable at
    /// its line and leaves the fields after it stale.
    /// </summary>
    [SerializeField] private Text onlineFirstPlacesText;
    [SerializeField] private Text onlineSecondPlacesText;
    [SerializeField] private Text onlineThirdPlacesText;
    [SerializeField] private Text onlineKillsText;
    [SerializeField] private Text onlineMatchesText;
    [SerializeField] private Text offlineEasyWinsText;
    [SerializeField] private Text offlineMediumWinsText;
    [SerializeField] private Text offlineHardWinsText;
    [SerializeField] private Text offlineProWinsText;
    [SerializeField] private Text offlineKillsText;
    [SerializeField] private Text offlineMatchesText;
    [SerializeField] private Text levelText;
    [SerializeField] private Image levelProgressFill;

    public void OnEnable()
    {
        GameController.Stats stats = GameController.playerStats;
        onlineFirstPlacesText.text = stats.onlineFirstPlaces.ToString();
        onlineSecondPlacesText.text = stats.onlineSecondPlaces.ToString();
        onlineThirdPlacesText.text = stats.onlineThirdPlaces.ToString();
        onlineKillsText.text = stats.onlineKills.ToString();
        onlineMatchesText.text = stats.onlineMatches.ToString();
        offlineEasyWinsText.text = stats.offlineEasyWins.ToString();
        offlineMediumWinsText.text = stats.offlineMediumWins.ToString();
        offlineHardWinsText.text = stats.offlineHardWins.ToString();
        offlineProWinsText.text = stats.offlineProWins.ToString();
        offlineKillsText.text = stats.offlineKills.ToString();
        offlineMatchesText.text = stats.offlineMatches.ToString();

        // The running total of points ("highScore") is the player's XP.
        int xp = PlayerPrefs.GetInt("highScore", 0);
        // A missing key gives 0 XP; the label and the bar use the same xp, so they always agree.
        levelText.text = GameController.XpToLevel(xp).ToString();
        levelProgressFill.fillAmount = GameController.ProgressToNextLevelNormalized(xp);
    }
}
