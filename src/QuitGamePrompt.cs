/*
 * Each time the object is enabled, its Text is set to one of two localized strings, depending on
 * whether the network manager is in offline mode.
 */
using UnityEngine;
using UnityEngine.UI;

public class QuitGamePrompt : MonoBehaviour
{
	private void OnEnable()
	{
		if (!NetworkManagerWiz.IsInOfflineMode())
		{
			base.GetComponent<Text>().text = Localizer.String("gr_173");
		}
		else
		{
			base.GetComponent<Text>().text = Localizer.String("gr_314");
		}
	}
}
