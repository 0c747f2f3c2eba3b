/*
 * Counts game launches in PlayerPrefs and shows a rate-us prompt on some launches until the player
 * accepts. Accepting stores a flag and opens the link, which is always the Android store field.
 */
using UnityEngine;

public class RateUsPrompt : MonoBehaviour
{
	[SerializeField]
	private string appStoreLinkAnd;

	[SerializeField]
	private string appStoreLinkIos;

	[SerializeField]
	private string appStoreLinkAmazon;

	[SerializeField]
	private GameObject prompt;

	private string link;

	private int gameLaunchesRateUs = 1;

	private void Start()
	{
		if (PlayerPrefs.HasKey("gameLaunchesRateUs"))
		{
			this.gameLaunchesRateUs += PlayerPrefs.GetInt("gameLaunchesRateUs");
		}
		PlayerPrefs.SetInt("gameLaunchesRateUs", this.gameLaunchesRateUs);
		link = appStoreLinkAnd;
		// The count includes this launch, so the prompt shows on launches 4, 9, 14 and so on: for
		// launch 4, 4+1 is a multiple of 5.
		if (gameLaunchesRateUs > 2 && (gameLaunchesRateUs + 1) % 5 == 0 && !PlayerPrefs.HasKey("DidRateUs"))
		{
			prompt.SetActive(true);
		}
		else
		{
			prompt.SetActive(false);
		}
	}

	public void PressedYes()
	{
		prompt.SetActive(false);
		PlayerPrefs.SetInt("DidRateUs", 1);
		PlayerPrefs.Save();
		Application.OpenURL(link);
	}

	public void PressedNo()
	{
		prompt.SetActive(false);
	}
}
