// Stands in for EasyTouch (HedgehogTeam): touch events the host raises, with the finger's gesture.
using UnityEngine;

public class BaseFinger
{
    public int fingerIndex;
    /// <summary>Screen position in pixels.</summary>
    public Vector2 position;
}

public class Gesture : BaseFinger
{
    /// <summary>The position as a fraction of the screen size (0..1).</summary>
    public Vector2 NormalizedPosition()
    {
        return new Vector2(position.x / Screen.width, position.y / Screen.height);
    }
}

public static class EasyTouch
{
    public delegate void TouchStartHandler(Gesture gesture);
    public delegate void SwipeHandler(Gesture gesture);
    public delegate void TouchUpHandler(Gesture gesture);

    public static event TouchStartHandler On_TouchStart;
    public static event SwipeHandler On_Swipe;
    public static event TouchUpHandler On_TouchUp;

    static EasyTouch()
    {
        EngineHost.onReset += () => { On_TouchStart = null; On_Swipe = null; On_TouchUp = null; };
    }

    public static void RaiseTouchStart(Gesture gesture) { On_TouchStart?.Invoke(gesture); }
    public static void RaiseSwipe(Gesture gesture) { On_Swipe?.Invoke(gesture); }
    public static void RaiseTouchUp(Gesture gesture) { On_TouchUp?.Invoke(gesture); }
}
