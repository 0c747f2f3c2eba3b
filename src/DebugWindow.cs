using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// On-screen debug log: the last MaxLines messages, coloured, in the wired Text. Every message is
/// written to the log too.
/// </summary>
public class DebugWindow : MonoBehaviour
{
    private const int MaxLines = 20;

    private static DebugWindow instance;
    private static readonly List<string> lines = new List<string>();

    [SerializeField]
    private Text logText;

    private void Awake()
    {
        instance = this;
        Redraw();
    }

    public static void PrintMessage(string message, Color color)
    {
        Debug.Log(message);
        lines.Add(string.Format("<color=#{0:X2}{1:X2}{2:X2}>{3}</color>",
            Mathf.RoundToInt(Mathf.Clamp01(color.r) * 255f),
            Mathf.RoundToInt(Mathf.Clamp01(color.g) * 255f),
            Mathf.RoundToInt(Mathf.Clamp01(color.b) * 255f),
            message));
        if (lines.Count > MaxLines)
        {
            lines.RemoveAt(0);
        }
        if (instance != null)
        {
            instance.Redraw();
        }
    }

    private void Redraw()
    {
        logText.text = string.Join("\n", lines);
    }
}
