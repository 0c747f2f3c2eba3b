using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Handler for the Android back key. GameController presses the active one with the highest
/// priority; by default that clicks the on-screen button this component sits on.
/// </summary>
public class BackButton : MonoBehaviour
{
    public int priority;

    public virtual void Press()
    {
        GetComponent<Button>().onClick.Invoke();
    }
}
