/*
 * Toggles the scores list and sets the input manager to the opposite state, so input is off while
 * the list shows; plays a forward or back sound to match.
 */
using UnityEngine;

public class ScoresButton : MonoBehaviour
{
	[SerializeField]
	private GameObject scoresList;

	[SerializeField]
	private GameObject inputManager;

	public void OnPressed()
	{
		this.scoresList.SetActive(!this.scoresList.activeSelf);
		this.inputManager.SetActive(!this.scoresList.activeSelf);
		if (scoresList.activeSelf)
		{
			SoundManager.PlaySound2D(GameSound.Menu_Forward, 1f);
		}
		else
		{
			SoundManager.PlaySound2D(GameSound.Menu_Back, 1f);
		}
	}
}
