/*
 * Opens social and store pages, and for reward versions unlocks a clothing prize when the app
 * resumes. Each reward method stores the entry and sets gotPressed. OnApplicationPause then
 * unlocks that entry on the next resume from pause and clears the flag, so one visit gives one
 * unlock. The overloads without parameters only open pages and grant nothing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SocialPrize : MonoBehaviour {

    [SerializeField]
    private string idFacebook;

    [SerializeField]
    private string urlTwitter;

    [SerializeField]
    private string urlYoutube;

    [SerializeField]
    private string urlDiscord;

    [SerializeField]
    private string urlReddit;

    [SerializeField]
    private string urlInstagram;

    /// <summary>
    /// Set by a reward open and cleared at the first resume. It links one outbound visit to one
    /// unlock.
    /// </summary>
    private bool gotPressed = false;
    private ClothingPanelEntry entry;

    public static SocialPrize socialPrize;

    private bool leftApp = false;

    private void Awake() {
        socialPrize = this;
    }

    public static SocialPrize Instance() {
        return socialPrize;
    }

    /// <summary>
    /// The page opens through a coroutine after a short delay instead of immediately.
    /// </summary>
    public void OpenFacebook(ClothingPanelEntry e) {
        entry = e;
        gotPressed = true;
        StartCoroutine(OpenFacebookPage());
    }

    public void OpenTwitter(ClothingPanelEntry e) {
        entry = e;
        Application.OpenURL(urlTwitter);
        gotPressed = true;
    }

    public void OpenYoutube(ClothingPanelEntry e) {
        entry = e;
        Application.OpenURL(urlYoutube);
        gotPressed = true;
    }

    /// <summary>
    /// Marks that the store page was opened by saving "DidRateUs" as 1 in PlayerPrefs before
    /// leaving the app.
    /// </summary>
    public void OpenRateUs(ClothingPanelEntry e) {
        entry = e;
        string urlGooglePlay = "https://play.google.com/store/apps/details?id=com.example.gunsroyale";

        PlayerPrefs.SetInt("DidRateUs", 1);
        gotPressed = true;
        Application.OpenURL(urlGooglePlay);
    }

    /// <summary>
    /// pauseStatus is false when the app resumes. That is the moment after returning from the
    /// opened page, when the stored entry is unlocked.
    /// </summary>
    private void OnApplicationPause(bool pauseStatus) {
        if (!pauseStatus) {
            if (gotPressed) {
                gotPressed = false;
                ConfirmationWindow.Instance().Open("Prize Unlocked!");
                entry.Unlock();
                leftApp = true;
            }
        }
    }

    IEnumerator OpenFacebookPage() {
        yield return new WaitForSeconds(.01f);

        // Builds the page address from the base site address plus the configured id.
        Application.OpenURL("https://www.facebook.com/" + idFacebook);
    }

    public void OpenFacebook() {
        StartCoroutine(OpenFacebookPage());
    }

    public void OpenTwitter() {
        Application.OpenURL(urlTwitter);
    }

    public void OpenYoutube() {
        Application.OpenURL(urlYoutube);
    }

    public void OpenDiscord() {
        Application.OpenURL(urlDiscord);
    }

    public void OpenReddit() {
        Application.OpenURL(urlReddit);
    }

    public void OpenInstagram() {
        Application.OpenURL(urlInstagram);
    }
}
