using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Modal popup with one message and an OK button wired to Close.
/// </summary>
public class ConfirmationWindow : MonoBehaviour
{
    private static ConfirmationWindow instance;

    [SerializeField]
    private GameObject panel;
    [SerializeField]
    private Text messageText;

    private void Awake()
    {
        instance = this;
    }

    public static ConfirmationWindow Instance()
    {
        return instance;
    }

    public void Open(string message)
    {
        messageText.text = message;
        panel.SetActive(true);
    }

    public void Close()
    {
        SoundManager.PlaySound2D(GameSound.Menu_Back);
        panel.SetActive(false);
    }
}
