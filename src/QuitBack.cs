/*
 * Pressing this back button gets the current Unity Android activity and passes it to the static
 * exit method of a Java bridge class.
 */
using UnityEngine;

public class QuitBack : BackButton
{
	public override void Press()
	{
		AndroidJavaClass bridgeClass = new AndroidJavaClass("org.roid.sharp.ILBridge");
		AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
		bridgeClass.CallStatic("exit", currentActivity);
	}
}
