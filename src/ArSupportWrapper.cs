using UnityEngine;

/// <summary>
/// Answers whether this device can run the AR mode. AR needs an ARCore (Android) or ARKit (iOS)
/// device; every other platform has none.
/// </summary>
public class ArSupportWrapper : MonoBehaviour
{
    private static ArSupportWrapper instance;

    private void Awake()
    {
        instance = this;
    }

    public static ArSupportWrapper Instance()
    {
        return instance;
    }

    public bool ArIsSupported()
    {
        return Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer;
    }
}
