/*
 * Deactivates its GameObject on every enable when noAds equals 1 or server settings turn off popup
 * ads.
 */
using UnityEngine;

public class HideAdUI : MonoBehaviour {

	void OnEnable ()
	{
		if(AdController.noAds == 1 || !ServerSideSettings.CurrentSettings().UsePopupAds())
		{
			this.gameObject.SetActive(false);
		}
	}
}
