/*
 * Runs a menu reward box. Each frame it fills a countdown image and turns the prize and timer
 * buttons on or off from the menu state, rewarded-video availability and the shared prize timer.
 * The box opens after a rewarded video, or straight away when ads are off, and rolls a coin prize.
 * A coroutine then pays the prize out, raises a saved prize counter and restarts the timer with a
 * longer wait. That counter sets both the wait length and the fill scale.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class RewardBox : MonoBehaviour
{
	[SerializeField]
	private Animator anim;

	[SerializeField]
	private Animator timeAnim;

	[SerializeField]
	private Animator availableAnim;

	[SerializeField]
	private Animator coinAmount;

	[SerializeField]
	private GameObject availableText;

	[SerializeField]
	private Button timeButton;

	[SerializeField]
	private Button prizeButton;

	[SerializeField]
	private Text timerText;

	[SerializeField]
	private Image fillTimer;

	[SerializeField]
	private Text coinPrizeText;

	private int coinPrize;

	private bool startMenu;

	/// <summary>
	/// Number of prizes claimed, loaded from and saved to PlayerPrefs under prizeNum; it is only
	/// ever increased here.
	/// </summary>
	private int prizeNum;

	/// <summary>
	/// True while GiveCoins runs, which keeps the prize button hidden so the box can't be opened a
	/// second time.
	/// </summary>
	private bool opening;

	private void Start()
	{
		this.startMenu = true;
		this.prizeNum = PlayerPrefs.GetInt("prizeNum", 0);
	}

	private void Update()
	{
		// The fill is the share of the current wait that has passed. For example, with prizeNum 1
		// and 210 of 420 seconds left, the fill is 0.5. Before the first prize, the image stays
		// full.
		if (this.prizeNum == 0)
		{
			this.fillTimer.fillAmount = 1f;
		}
		else if (this.prizeNum == 1)
		{
			this.fillTimer.fillAmount = Mathf.Clamp01(1f - WizTimer.Instance().GetTimeLeft() / 420f);
		}
		else if (this.prizeNum == 2)
		{
			this.fillTimer.fillAmount = Mathf.Clamp01(1f - WizTimer.Instance().GetTimeLeft() / 1200f);
		}
		else if (this.prizeNum == 3)
		{
			this.fillTimer.fillAmount = Mathf.Clamp01(1f - WizTimer.Instance().GetTimeLeft() / 3600f);
		}
		else if (this.prizeNum >= 4)
		{
			this.fillTimer.fillAmount = Mathf.Clamp01(1f - WizTimer.Instance().GetTimeLeft() / 7200f);
		}
		// Outside the start menu, the box is shown closed and its label hidden, and the other
		// checks are skipped.
		if (!this.startMenu)
		{
			this.anim.SetBool("Ready", false);
			this.availableText.SetActive(false);
			return;
		}
		if (this.availableText != null)
		{
			this.availableText.SetActive(true);
		}
		// No prize is offered before the first match, before menu tutorial status 2, or when no
		// rewarded video is ready, so both buttons are hidden.
		if (GameController.matchesRun == 0 || GameController.menuTutorialStatus < 2 || !AdController.Instance().IsRewardedVideoAvailable())
		{
			this.anim.SetBool("Ready", false);
			this.availableAnim.SetBool("Ready", false);
			this.prizeButton.gameObject.SetActive(false);
			this.timeButton.gameObject.SetActive(false);
			return;
		}
		if (WizTimer.Instance().PrizeAvailable())
		{
			this.anim.SetBool("Ready", true);
			this.availableAnim.SetBool("Ready", true);
			this.prizeButton.gameObject.SetActive(!this.opening);
			this.timeButton.gameObject.SetActive(false);
			return;
		}
		this.anim.SetBool("Ready", false);
		this.availableAnim.SetBool("Ready", false);
		this.prizeButton.gameObject.SetActive(false);
		this.timeButton.gameObject.SetActive(true);
	}

	public void WatchVidForReward()
	{
		// When ads are on, this only requests the rewarded video; when they are off, the box opens
		// at once.
		if (AdController.noAds == 0)
		{
			AdController.Instance().ShowRewardedVideoAd(AdController.RewardID.PRIZE_BOX_COINS);
		}
		else
		{
			OpenBox();
		}
	}

	public void OpenBox()
	{
		this.anim.SetTrigger("Open");
		this.availableAnim.SetTrigger("Open");
		this.coinAmount.SetTrigger("Open");
		SoundManager.PlaySound2D(GameSound.Menu_DailyPrize, 1f);
		// Integer Random.Range excludes its maximum, so the prize is 20 to 32 coins.
		this.coinPrize = Random.Range(20, 33);
		this.coinPrizeText.text = "+" + this.coinPrize.ToString();
		this.opening = true;
		StartCoroutine(GiveCoins());
	}

	private IEnumerator GiveCoins()
	{
		// This first wait lets the open animation play before the coins are granted and saved.
		yield return new WaitForSeconds(1.75f);
		GameController.GetCoins(this.coinPrize);
		this.prizeNum++;
		PlayerPrefs.SetInt("prizeNum", this.prizeNum);
		GameController.Save();
		yield return new WaitForSeconds(1f);
		// The next wait grows with each prize claimed: 7, 20, 60, then 120 for every later one.
		// Each value is one sixtieth of the matching divisor in Update.
		if (this.prizeNum == 1)
		{
			WizTimer.Instance().SetNewPrizeTime(7f);
		}
		else if (this.prizeNum == 2)
		{
			WizTimer.Instance().SetNewPrizeTime(20f);
		}
		else if (this.prizeNum == 3)
		{
			WizTimer.Instance().SetNewPrizeTime(60f);
		}
		else if (this.prizeNum >= 4)
		{
			WizTimer.Instance().SetNewPrizeTime(120f);
		}
		CurrencyUI.Instance().UpdateUI();
		this.timeAnim.SetTrigger("Check");
		StartCoroutine(ShowTime());
		this.prizeButton.gameObject.SetActive(false);
		this.timeButton.gameObject.SetActive(true);
		this.anim.SetBool("Ready", false);
		this.availableAnim.SetBool("Ready", false);
		this.opening = false;
		new AndroidJavaClass("org.roid.sharp.ILBridge").CallStatic("mediaLoadInter");
	}

	public void CheckTime()
	{
		// Hides the timer button for the roughly 2.75 seconds that ShowTime spends refreshing the
		// countdown; ShowTime turns it back on at the end.
		this.timeButton.gameObject.SetActive(false);
		StartCoroutine(ShowTime());
	}

	private IEnumerator ShowTime()
	{
		this.timerText.text = WizTimer.Instance().GetTimerString();
		yield return new WaitForSeconds(1f);
		this.timerText.text = WizTimer.Instance().GetTimerString();
		yield return new WaitForSeconds(1f);
		this.timerText.text = WizTimer.Instance().GetTimerString();
		yield return new WaitForSeconds(0.75f);
		this.timeButton.gameObject.SetActive(true);
	}

	/// <summary>
	/// These set the flag read by Update; while it is false, the box stays forced closed.
	/// </summary>
	public void Deactivate()
	{
		this.startMenu = false;
	}

	public void Activate()
	{
		this.startMenu = true;
	}
}
