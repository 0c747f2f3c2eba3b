/*
 * Runs the in-app store screen and the Unity IAP listener that hands out purchased coins, gems and
 * pack items. Awake keeps a persistent instance in the static purchaser, and Start initializes
 * purchasing unless the static store controller already exists from an earlier instance. Buy
 * methods funnel into BuyProductID, and the store answers asynchronously through ProcessPurchase
 * or OnPurchaseFailed. ProcessPurchase grants rewards by product id, then saves, plays a sound,
 * closes the screen through Dismiss and refreshes the currency display. The oneTime flag, set by
 * the special and Christmas offers and cleared by Dismiss, decides which frame ShowCanvas shows.
 */
using System;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public class Purchaser : MonoBehaviour, IStoreListener
{
	/// <summary>
	/// Static so store state outlives any single Purchaser; both are set only in OnInitialized and
	/// are checked together by IsInitialized.
	/// </summary>
	private static IStoreController m_StoreController;
	private static IExtensionProvider m_StoreExtensionProvider;

	/// <summary>
	/// Product ids that must match the ids configured in the stores; ProcessPurchase dispatches on
	/// them.
	/// </summary>
	public static string kProductIDNoAds = "wiz_gunsroyale_noads";
	public static string kProductIDCoins1 = "wiz_gunsroyale_coins1";
	public static string kProductIDCoins2 = "wiz_gunsroyale_coins2";
	public static string kProductIDCoins3 = "wiz_gunsroyale_coins3";
	public static string kProductIDGems1 = "wiz_gunsroyale_gems1";
	public static string kProductIDGems2 = "wiz_gunsroyale_gems2";
	public static string kProductIDGems3 = "wiz_gunsroyale_gems3";
	public static string kProductIDPack1 = "wiz_gunsroyale_pack1";
	public static string kProductIDPack2 = "wiz_gunsroyale_pack2";
	public static string kProductIDPack3 = "wiz_gunsroyale_pack3";
	public static string kProductIDPackChristmas = "wiz_gunsroyale_packchristmas";


	/// <summary>
	/// Price labels filled in OnInitialized, or set to --- on failure; the specialOffer labels are
	/// written by ShowSpecialOffer.
	/// </summary>
	public Text coins1Text;
	public Text coins2Text;
	public Text coins3Text;
	public Text gems1Text;
	public Text gems2Text;
	public Text gems3Text;
	public Text pack1Text;
	public Text pack2Text;
	public Text pack3Text;
	public Text christmasPackText;
	public Text specialOffer1Coins;
	public Text specialOffer2Coins;

	[SerializeField] private GameObject canvas;
	[SerializeField] private GameObject coinGroup;
	[SerializeField] private GameObject gemGroup;
	[SerializeField] private GameObject coinTab;
	[SerializeField] private GameObject gemTab;
	[SerializeField] private GameObject freeGemsButton;
	[SerializeField] private GameObject regularFrame, oneTimeFrame;
	[SerializeField] private GameObject confirmFrame;
	[SerializeField] private GameObject offer1, offer2, offer3, santaOffer;
	[SerializeField] private GameObject character1, character2, character3, santaCharacter;
	[SerializeField] private GameObject offerDismiss;
	[SerializeField] private SettingsMenu settingsMenu;
	[SerializeField] private UpgradeBar upgradeBar;
	[SerializeField] private GameObject christmasOfferButton;

	/// <summary>
	/// True while a special or Christmas offer is on screen; ShowCanvas uses it to choose
	/// oneTimeFrame over regularFrame.
	/// </summary>
	private bool oneTime;

	/// <summary>
	/// Holds the last instance to run Awake; Instance returns it and gives null before any Awake
	/// has run.
	/// </summary>
	public static Purchaser purchaser;

	private int specialOfferAvailable;

	void Awake()
	{
		DontDestroyOnLoad (transform.gameObject);

		// Overwrites any earlier instance reference, and DontDestroyOnLoad keeps this one alive
		// across scene loads.
		purchaser = this;
	}
	
	public static Purchaser Instance()
	{
		return purchaser;
	}

	/// <summary>
	/// ShowCoins and ShowGems switch the visible group and tab before ShowCanvas picks the frame.
	/// </summary>
	public void ShowCoins()
	{
		coinGroup.SetActive (true);
		gemGroup.SetActive (false);
		coinTab.SetActive (true);
		gemTab.SetActive (false);
		ShowCanvas ();
	}

	public void ShowGems()
	{
		coinGroup.SetActive (false);
		gemGroup.SetActive (true);
		coinTab.SetActive (false);
		gemTab.SetActive (true);
		ShowCanvas ();

		// The free gems button needs both the timer check and an available rewarded video; if
		// either fails, the button is hidden.
		if (WizTimer.Instance().RewardedAdsAvailable () && AdController.Instance().IsRewardedVideoAvailable()) {
			freeGemsButton.SetActive (true);
		} else {
			freeGemsButton.SetActive (false);
		}
	}

	public void ShowCanvas()
	{

		// Dismiss calls this with false, so the sound switch is paired with showing and hiding the
		// canvas.
		SoundManager.PlayMenuSoundStatic(true);

		if (oneTime) {
			regularFrame.SetActive (false);
			oneTimeFrame.SetActive (true);
		} else {
			regularFrame.SetActive (true);
			oneTimeFrame.SetActive (false);
		}
		canvas.SetActive (true);
	}

	public void ShowOneTime()
	{
		int offer = PlayerPrefs.GetInt ("iapOffer", 0);

		// Each offer stage unlocks after its own match count. For example, iapOffer 0 with
		// matchesRun 3 bumps it to 1 and shows offer1; stage 1 needs over 50 matches and stage 2
		// over 120. Stage 3 has no condition, so the sequence stops there.
		if (offer == 2 && GameController.matchesRun > 120 ||
			offer == 1 && GameController.matchesRun > 50 ||
			offer == 0 && GameController.matchesRun > 2) {
			// Incremented before ShowSpecialOffer reads it, so the offer shown is the new stage
			// rather than the one just tested.
			PlayerPrefs.SetInt ("iapOffer", offer + 1);
			ShowSpecialOffer ();
			WizTimer.Instance ().SetNewSOTime (2880);
		}
	}

	public void ShowSpecialOffer()
	{

		// All offer panels and characters are hidden first, so only the one for the current stage
		// stays visible.
		santaOffer.SetActive (false);
		santaCharacter.SetActive (false);
		
		offer3.SetActive (false);
		character3.SetActive (false);
		offer2.SetActive (false);
		character2.SetActive (false);
		offer1.SetActive (false);
		character1.SetActive (false);
		
		int offer = PlayerPrefs.GetInt ("iapOffer", 0);

		// The stage 1 and stage 2 panels show 700 coins when noAds is already 1 and 300 otherwise,
		// the same rule that Pack1 and Pack2 follow in ProcessPurchase.
		if (offer == 2) {
			offer2.SetActive (true);
			character2.SetActive (true);
			if (AdController.noAds == 1) {
				specialOffer1Coins.text = "700";
			} else {
				specialOffer1Coins.text = "300";
			}
		} else if (offer == 1) {
			offer1.SetActive (true);
			character1.SetActive (true);
			if (AdController.noAds == 1) {
				specialOffer2Coins.text = "700";
			} else {
				specialOffer2Coins.text = "300";
			}
		} else if (offer == 3) {
			offer3.SetActive (true);
			character3.SetActive (true);
		} else {
			// Stage 0, or any value above 3, leaves every offer hidden and returns without opening
			// the canvas or setting oneTime.
			return;
		}

		oneTime = true;
		offerDismiss.SetActive (false);
		ShowCanvas ();
	}

	/// <summary>
	/// Works like ShowSpecialOffer but always shows the Santa offer, whatever the iapOffer stage
	/// is.
	/// </summary>
	public void ShowChristmasOffer()
	{
		santaCharacter.SetActive (false);
		
		offer3.SetActive (false);
		character3.SetActive (false);
		offer2.SetActive (false);
		character2.SetActive (false);
		offer1.SetActive (false);
		character1.SetActive (false);
		
		santaOffer.SetActive (true);
		santaCharacter.SetActive (true);
		
		oneTime = true;
		offerDismiss.SetActive (false);
		ShowCanvas ();
	}
	/// <summary>
	/// Closes the store and resets oneTime so the next ShowCanvas uses the regular frame; it also
	/// saves and refreshes upgradeBar, and ProcessPurchase relies on it to close the screen after
	/// every purchase.
	/// </summary>
	public void Dismiss()
	{
		canvas.SetActive (false);
		oneTime = false;


		SoundManager.PlayMenuSoundStatic(false);

		GameController.Save ();
		upgradeBar.UpdateUI ();
		
		character1.SetActive (false);
		character2.SetActive (false);
		character3.SetActive (false);
	}

	// Use this for initialization
	void Start () {
		oneTime = false;
		confirmFrame.SetActive (false);
		// The controller is static, so a later instance finds it already set and skips
		// initialization.
		if (m_StoreController == null)
		{
			InitializePurchasing();
		}
	}

	public void InitializePurchasing() 
	{
		if (IsInitialized())
		{
			return;
		}
		
		var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
		
		// Coins and gems are consumable and can be bought again; the packs, the Christmas pack and
		// ad removal are non-consumable, so the store tracks their ownership.
		builder.AddProduct(kProductIDCoins1, ProductType.Consumable);
		builder.AddProduct(kProductIDCoins2, ProductType.Consumable);
		builder.AddProduct(kProductIDCoins3, ProductType.Consumable);
		builder.AddProduct(kProductIDGems1, ProductType.Consumable);
		builder.AddProduct(kProductIDGems2, ProductType.Consumable);
		builder.AddProduct(kProductIDGems3, ProductType.Consumable);
		builder.AddProduct(kProductIDPack1, ProductType.NonConsumable);
		builder.AddProduct(kProductIDPack2, ProductType.NonConsumable);
		builder.AddProduct(kProductIDPack3, ProductType.NonConsumable);
		builder.AddProduct (kProductIDPackChristmas, ProductType.NonConsumable);

		builder.AddProduct(kProductIDNoAds, ProductType.NonConsumable);
		
		// This is asynchronous: the store later calls OnInitialized or OnInitializeFailed on this
		// object, and until then IsInitialized is false and purchases only log.
		UnityPurchasing.Initialize(this, builder);
	}

	public bool IsInitialized()
	{
		// True only after OnInitialized has stored both references.
		return m_StoreController != null && m_StoreExtensionProvider != null;
	}

	public void BuyCoins1()
	{
		BuyProductID(kProductIDCoins1);
	}
	public void BuyCoins2()
	{
		BuyProductID(kProductIDCoins2);
	}
	public void BuyCoins3()
	{
		BuyProductID(kProductIDCoins3);
	}
	public void BuyGems1()
	{
		BuyProductID(kProductIDGems1);
	}
	public void BuyGems2()
	{
		BuyProductID(kProductIDGems2);
	}
	public void BuyGems3()
	{
		BuyProductID(kProductIDGems3);
	}
	public void BuyPack1()
	{
		BuyProductID(kProductIDPack1);
	}
	public void BuyPack2()
	{
		BuyProductID(kProductIDPack2);
	}
	public void BuyPack3()
	{
		BuyProductID(kProductIDPack3);
	}
	public void BuyChristmasPack()
	{
		BuyProductID(kProductIDPackChristmas);
	}
	public void BuyNoAds()
	{
		
		// While a special offer is available, the no-ads button shows that offer instead of buying
		// ad removal directly.
		if (WizTimer.Instance ().SpecialOfferAvailable()) {
			ShowSpecialOffer ();
		} else {
			BuyProductID (kProductIDNoAds);
		}

	}
	public void BuySubscription()
	{
	}
	void BuyProductID(string productId)
	{
		if (IsInitialized())
		{
			// WithID gives null for an id not in the catalog; a null or unavailable product only
			// logs, with no message shown to the player.
			Product product = m_StoreController.products.WithID(productId);
			
			if (product != null && product.availableToPurchase)
			{
				Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
				// The outcome arrives later through ProcessPurchase or OnPurchaseFailed, not from
				// this call.
				m_StoreController.InitiatePurchase(product);
			}
			else
			{
				Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
			}
		}
		else
		{
			Debug.Log("BuyProductID FAIL. Not initialized.");
		}
	}
	
	// Restore purchases previously made by this customer. Some platforms automatically restore purchases, like Google. 
	// Apple currently requires explicit purchase restoration for IAP, conditionally displaying a password prompt.
	public void RestorePurchases()
	{
		if (!IsInitialized())
		{
			Debug.Log("RestorePurchases FAIL. Not initialized.");
			return;
		}
		
		// Only iPhone and macOS players run the explicit restore; on other platforms this just
		// logs.
		if (Application.platform == RuntimePlatform.IPhonePlayer || 
		    Application.platform == RuntimePlatform.OSXPlayer)
		{
			Debug.Log("RestorePurchases started ...");
			
			// Fetch the Apple store-specific subsystem.
			var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
			// Begin the asynchronous process of restoring purchases. Expect a confirmation response in 
			// the Action<bool> below, and ProcessPurchase if there are previously purchased products to restore.
			apple.RestoreTransactions((result) => {
				// The first phase of restoration. If no more responses are received on ProcessPurchase then 
				// no purchases are available to be restored.
				Debug.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
			});
		}
		else
		{
			Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
		}
	}
	
	//  
	// --- IStoreListener
	//
	
	public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
	{
		// Purchasing has succeeded initializing. Collect our Purchasing references.
		Debug.Log("OnInitialized: PASS");
		
		// Overall Purchasing system, configured with products for this application.
		m_StoreController = controller;
		// Store specific subsystem, for accessing device-specific store features.
		m_StoreExtensionProvider = extensions;
		
		// Fills each price label with the store's localized price string; no-ads has no price
		// label here.
		coins1Text.text = controller.products.WithID (kProductIDCoins1).metadata.localizedPriceString;
		coins2Text.text = controller.products.WithID (kProductIDCoins2).metadata.localizedPriceString;
		coins3Text.text = controller.products.WithID (kProductIDCoins3).metadata.localizedPriceString;
		gems1Text.text = controller.products.WithID (kProductIDGems1).metadata.localizedPriceString;
		gems2Text.text = controller.products.WithID (kProductIDGems2).metadata.localizedPriceString;
		gems3Text.text = controller.products.WithID (kProductIDGems3).metadata.localizedPriceString;
		pack1Text.text = controller.products.WithID (kProductIDPack1).metadata.localizedPriceString;
		pack2Text.text = controller.products.WithID (kProductIDPack2).metadata.localizedPriceString;
		pack3Text.text = controller.products.WithID (kProductIDPack3).metadata.localizedPriceString;
		christmasPackText.text = controller.products.WithID (kProductIDPackChristmas).metadata.localizedPriceString;
	}
	
	
	public void OnInitializeFailed(InitializationFailureReason error)
	{
		Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
		// Each price label shows --- instead, and the static controller stays null, so every buy
		// attempt only logs.
		coins1Text.text = "---";
		coins2Text.text = "---";
		coins3Text.text = "---";
		gems1Text.text = "---";
		gems2Text.text = "---";
		gems3Text.text = "---";
		pack1Text.text = "---";
		pack2Text.text = "---";
		pack3Text.text = "---";
		christmasPackText.text = "---";
	}

	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args) {
		// Ids are compared ordinally, so case must match exactly. Each branch grants its rewards
		// and opens a localized confirmation, and an unmatched id still runs the shared tail
		// below.
		if (String.Equals(args.purchasedProduct.definition.id, kProductIDCoins1, StringComparison.Ordinal))
		{
			Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
			
			// Coin products grant 300, 1200 and 4000 coins, and CheckCoins refreshes the menu
			// character after each coin change.
			GameController.GetCoins (300);
			MenuCharacter.Instance().CheckCoins();
			ConfirmationWindow.Instance().Open(Localizer.String ("gr_77", false, new string[] {
				"300"
			}));
		}
		else if (String.Equals(args.purchasedProduct.definition.id, kProductIDCoins2, StringComparison.Ordinal))
		{
			Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
			
			GameController.GetCoins (1200);
			MenuCharacter.Instance().CheckCoins();
			ConfirmationWindow.Instance().Open(Localizer.String ("gr_77", false, new string[] {
				"1200"
			}));
		}

			else if (String.Equals(args.purchasedProduct.definition.id, kProductIDCoins3, StringComparison.Ordinal))
		{
			Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
			
			GameController.GetCoins (4000);
			MenuCharacter.Instance().CheckCoins();
			ConfirmationWindow.Instance().Open(Localizer.String ("gr_77", false, new string[] {
				"4000"
			}));
		}
		else if (String.Equals(args.purchasedProduct.definition.id, kProductIDGems1, StringComparison.Ordinal))
		{
			Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
			
			// Gem products grant 30, 150 and 400 gems and skip CheckCoins, since coins do not
			// change.
			GameController.GetGems (30);
			ConfirmationWindow.Instance().Open(Localizer.String ("gr_190", false, new string[] {
				"30"
			}));

		}
		else if (String.Equals(args.purchasedProduct.definition.id, kProductIDGems2, StringComparison.Ordinal))
		{
			Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
			
			GameController.GetGems (150);
			ConfirmationWindow.Instance().Open(Localizer.String ("gr_190", false, new string[] {
				"150"
			}));

		}
		else if (String.Equals(args.purchasedProduct.definition.id, kProductIDGems3, StringComparison.Ordinal))
		{
			Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));

			GameController.GetGems (400);
			ConfirmationWindow.Instance().Open(Localizer.String ("gr_190", false, new string[] {
				"400"
			}));

		}
		else if (String.Equals(args.purchasedProduct.definition.id, kProductIDPack1, StringComparison.Ordinal))
		{
			Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
			
			GameController.GetGems (30);
			
			// noAds is read before NoAdsPurchased runs below, so the 700 coins go only to a player
			// who already had ads removed; anyone else gets 300.
			if (AdController.noAds == 1)
			{
				GameController.GetCoins(700);
			}
			else
			{
				GameController.GetCoins(300);
			}
			MenuCharacter.Instance().CheckCoins();
			AdController.Instance ().NoAdsPurchased();
			ConfirmationWindow.Instance ().Open (Localizer.String ("gr_191", false, new string[] {
				"10", "300"
			}));
			// Pack purchases pass 0 to SetNewSOTime, unlike the 2880 passed by ShowOneTime.
			WizTimer.Instance().SetNewSOTime (0);

		}
		else if (String.Equals(args.purchasedProduct.definition.id, kProductIDPack2, StringComparison.Ordinal))
		{
		
			Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
			
			GameController.GetGems (150);
			if (AdController.noAds == 1)
			{
				GameController.GetCoins(700);
			}
			else
			{
				GameController.GetCoins(300);
			}
			MenuCharacter.Instance().CheckCoins();
			AdController.Instance ().NoAdsPurchased();
			ConfirmationWindow.Instance().Open(Localizer.String ("gr_191", false, new string[] {
				"60", "300"
			}));
			WizTimer.Instance().SetNewSOTime (0);
		}
		else if (String.Equals(args.purchasedProduct.definition.id, kProductIDPack3, StringComparison.Ordinal))
		{
			Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
			
			// Pack3 grants fixed amounts with no noAds check: 200 gems and 600 coins.
			GameController.GetGems (200);
			GameController.GetCoins (600);
			MenuCharacter.Instance().CheckCoins();
			AdController.Instance ().NoAdsPurchased();
			ConfirmationWindow.Instance().Open(Localizer.String ("gr_191", false, new string[] {
				"200", "600"
			}));
			WizTimer.Instance().SetNewSOTime (0);
		}

		else if (String.Equals(args.purchasedProduct.definition.id, kProductIDPackChristmas, StringComparison.Ordinal))
		{
			Debug.Log (string.Format ("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));

			// The Christmas pack unlocks five clothing items by writing 1 to their keys and adds
			// 10 gems, then records BoughtChristmasPack and hides its offer button.
			PlayerPrefs.SetInt("clothing_shoes_37", 1);
			PlayerPrefs.SetInt("clothing_shirt_40", 1);
			PlayerPrefs.SetInt("clothing_pants_32", 1);
			PlayerPrefs.SetInt("clothing_hat_30", 1);
			PlayerPrefs.SetInt("clothing_glasses_37", 1);
			
			GameController.GetGems (10);
			MenuCharacter.Instance().CheckCoins();
			AdController.Instance ().NoAdsPurchased();
			ConfirmationWindow.Instance().Open(Localizer.String ("gr_190", false, new string[] {
				"10"
			}));
			PlayerPrefs.SetInt("BoughtChristmasPack",1);
			christmasOfferButton.SetActive(false);
		}
		else if (String.Equals(args.purchasedProduct.definition.id, kProductIDNoAds, StringComparison.Ordinal))
		{
			Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
		
			// Besides calling NoAdsPurchased, this asks settingsMenu.CheckNoAds to update the
			// settings menu.
			AdController.Instance ().NoAdsPurchased();
			settingsMenu.CheckNoAds ();
			ConfirmationWindow.Instance().Open(Localizer.String ("gr_192", false));

		}
		
		// Shared tail for every product: save, play the coin sound, close the store through
		// Dismiss and refresh the currency display.
		GameController.Save ();

		SoundManager.PlaySound2D(GameSound.Menu_Coin_ChaChing,1.0f);

		oneTime = false;

		Dismiss();

		CurrencyUI.Instance().UpdateUI();

		// Complete tells Unity IAP the purchase is fully handled, so the store finishes it and
		// does not deliver it again.
		return PurchaseProcessingResult.Complete;
	}

	public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
	{
		// This only logs; the store screen stays open and nothing is granted.
		Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
	}
}
