using UnityEngine;

/// <summary>
/// Prompt offering to join friends' games, laid out per screen. It shows only while game invites
/// are on. SwitchDisplayMode remembers the mode it replaced so RestoreDisplayMode can go back.
/// </summary>
public class JoinGamePromptController : MonoBehaviour
{
    public enum DisplayMode
    {
        OFF,
        START,
        DEATH
    }

    private static JoinGamePromptController instance;

    [SerializeField]
    private GameObject startPrompt;
    [SerializeField]
    private GameObject deathPrompt;

    private DisplayMode mode = DisplayMode.OFF;
    private DisplayMode previousMode = DisplayMode.OFF;

    private void Awake()
    {
        instance = this;
        Apply();
    }

    public static JoinGamePromptController Instance()
    {
        return instance;
    }

    public void SwitchDisplayMode(DisplayMode newMode)
    {
        previousMode = mode;
        mode = newMode;
        Apply();
    }

    public void RestoreDisplayMode()
    {
        SwitchDisplayMode(previousMode);
    }

    private void Apply()
    {
        startPrompt.SetActive(GameController.gameInvites && mode == DisplayMode.START);
        deathPrompt.SetActive(GameController.gameInvites && mode == DisplayMode.DEATH);
    }
}
