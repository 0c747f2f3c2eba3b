/*
 * Runs the loot-crate reveal. StartLootBox shows one of three crate models, resets the UI and
 * queues the "CrateIn" then "CrateOpen" animations. GiveLoot then picks gems or a clothing prize,
 * unlocks it or flags it as a duplicate, and builds a centred preview under prizeTrans.
 * ShowItemUIText chooses which buttons appear from that result. FinishLootBox equips the item or
 * grants gems, counts the opening in the PlayerPrefs key "numLootOpened" and hides the menu after
 * 0.7 s. Each step reads state that the step before it set, so this order matters.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LootBox : MonoBehaviour
{
	public Animation lootBoxAnim;
	public Animation radialLightAnim;
	public GameObject radialLight;
	public GameObject playButtons;
	public GameObject playButtons1stTime;
	public GameObject acceptGemsButton;
	public GameObject gems;
	public Transform prizeTrans;
	public Animation prizeAnim;
	public GameObject tryAgain;
	public GameObject rePlay;
	/// <summary>
	/// Indexed by box type; StartLootBox reads indices 0 to 2, so each array needs at least three
	/// entries.
	/// </summary>
	public GameObject[] crateTops;
	public GameObject[] crateBottoms;
	
	private bool touched, doneOpening;
	private Clothing prize;
	private GameObject clothingLootVisual;
	private Clothing.Type clothingLootType;
	private string clothingLootId = string.Empty;
	private bool lootIsGems;
	private Rarity lootRarity;
	private bool respin;
	private bool noDuplicates;
	private bool prizeIsDuplicate;
	/// <summary>
	/// Static, so the duplicate streak carries across openings and LootBox instances. GiveLoot
	/// turns a duplicate that follows a duplicate into gems.
	/// </summary>
	private static bool lastPrizeWasDuplicate;
	
	void Awake()
	{
		ResetLootBox();
	}

	void Start()
	{
	}

	public void RestartLootbox()
	{
		// Makes GiveLoot use the respin odds and skip mission progress. GiveLoot clears the flag
		// when it finishes.
		respin = true;
		StartLootBox((int)lootRarity, false);
	}

	public void StartLootBox(int boxType, bool noDuplicates)
	{
		lootRarity = (Rarity)boxType;
		this.noDuplicates = noDuplicates;
		// Only the crate whose index equals boxType stays active; a boxType outside 0 to 2 hides
		// all three.
		for (int i = 0; i < 3; i++)
		{
			crateTops[i].SetActive(boxType == i);
			crateBottoms[i].SetActive(boxType == i);
		}
		ResetLootBox();
		SoundManager.PlaySound2D(GameSound.Menu_CrateOpen, 1f);
		lootBoxAnim.Play("CrateIn");
		// Queued, so the open animation starts only after CrateIn finishes.
		lootBoxAnim.PlayQueued("CrateOpen");
	}

	public void ResetLootBox()
	{
		gems.SetActive(false);
		if (radialLight != null)
			radialLight.SetActive(false);
		if (playButtons != null)
			playButtons.SetActive(false);
		if (playButtons1stTime != null)
			playButtons1stTime.SetActive(false);
		if (tryAgain != null)
			tryAgain.SetActive(false);
		if (rePlay != null)
			rePlay.SetActive(false);
		touched = doneOpening = false;
		if (clothingLootVisual != null)
			Destroy(clothingLootVisual);
	}

	public void FinishLootBox(bool useItem)
	{
		if (useItem)
		{
			if (!lootIsGems)
			{
				if (!string.IsNullOrEmpty(clothingLootId))
				{
					Clothing.SelectClothing(clothingLootType, clothingLootId);
					if (MenusManager.Instance().GetCurMenuType() == MenuType.CHARACTER)
						SoldierStand.Instance().Repopulate();
					SoundManager.PlaySound2D(GameSound.Gameplay_Equip_Clothing, 1f);
				}
			}
			else
				CurrencyUI.Instance().GiveRewardedGems(3, 0, 0.73f);
		}
		else
			SoundManager.PlaySound2D(GameSound.Menu_Back, 1f);
		playButtons.SetActive(false);
		playButtons1stTime.SetActive(false);
		rePlay.SetActive(false);
		acceptGemsButton.SetActive(false);
		radialLightAnim.Play("RadialLightOut");
		prizeAnim.Play("CrateItemOut");
		// GiveLoot reads this counter before it is incremented here, so during the very first
		// opening it reads 0. Finishing that first opening raises it to 1, which advances the menu
		// tutorial.
		PlayerPrefs.SetInt("numLootOpened", PlayerPrefs.GetInt("numLootOpened", 0) + 1);
		if (PlayerPrefs.GetInt("numLootOpened", 0) == 1)
			GameController.IncrementMenuTutorialStatus();
		GameController.Save();
		StartCoroutine(CloseLootBoxMenu());
	}

	private IEnumerator CloseLootBoxMenu()
	{
		yield return new WaitForSeconds(0.7f);
		JoinGamePromptController.Instance().RestoreDisplayMode();
		if (clothingLootVisual != null)
			Destroy(clothingLootVisual);
		// Hides the grandparent, the same object that LootBoxMenuController.Open activates.
		transform.parent.parent.gameObject.SetActive(false);
	}

	public void OpenLootBox()
	{
		SoundManager.PlaySound2D(GameSound.Menu_OpenLootCrate, 1f);
	}

	public void GiveLoot()
	{
		Clothing prize = null;
		// Normal opening: non-common crates always give clothing, and common crates give gems only
		// when the roll is at most 0.1 (10%). Respin: gems when the roll is at most 0.35 (35%).
		lootIsGems = true;
		if (respin)
		{
			if (Random.Range(0f, 1f) > 0.35f)
				lootIsGems = false;
		}
		else if (lootRarity != Rarity.COMMON || Random.Range(0f, 1f) > 0.1f)
			lootIsGems = false;
		// These count checks override the roll. Openings 0 to 2 always give clothing, and a common
		// crate on opening 3 always gives gems.
		if (PlayerPrefs.GetInt("numLootOpened", 0) <= 2)
			lootIsGems = false;
		else if (lootRarity == Rarity.COMMON && PlayerPrefs.GetInt("numLootOpened", 0) == 3)
			lootIsGems = true;
		if (!lootIsGems)
		{
			if (PlayerPrefs.GetInt("numLootOpened", 0) == 0)
				prize = Clothing.CreateRandomPrize(lootRarity, true, noDuplicates);
			else
				prize = Clothing.CreateRandomPrize(lootRarity, false, noDuplicates);
			// Falls back to gems if no prize was created, or if after the fourth opening the prize
			// is a duplicate and the previous prize was too.
			if (prize == null || (PlayerPrefs.GetInt("numLootOpened", 0) > 3 && prize.IsUnlocked() && lastPrizeWasDuplicate))
				lootIsGems = true;
		}

		if (!lootIsGems)
		{
			gems.SetActive(false);
			if (!prize.IsUnlocked())
			{
				prizeIsDuplicate = false;
				radialLightAnim.Play("RadialLightIn");
				prize.Unlock();
				lastPrizeWasDuplicate = false;
				if (MenusManager.Instance().GetCurMenuType() == MenuType.CHARACTER)
				{
					// Includes inactive panels, so every panel of the prize's type is rebuilt and
					// shows the newly unlocked item.
					ClothingPanel[] panels = MenuCharacter.Instance().GetComponentsInChildren<ClothingPanel>(true);
					foreach (ClothingPanel p in panels)
					{
						if (p.clothingType == prize.type)
						{
							p.Depopulate();
							if (p.isActiveAndEnabled)
								p.OnEnable();
						}
					}
				}
			}
			else
			{
				prizeIsDuplicate = true;
				SoundManager.StopSound2D();
				SoundManager.PlaySound2D(GameSound.Menu_Error, 1f);
				lastPrizeWasDuplicate = true;
			}
			clothingLootId = prize.Id();
			clothingLootType = prize.type;
			clothingLootVisual = Instantiate(prize.worldModel);
			// Centres the model on its root pivot. Example: root at (0,0,0) with combined bounds
			// centred at (0,0.3,0) gives an offset of (0,-0.3,0), applied only to the root's
			// direct children.
			MeshRenderer[] clothingMeshes = clothingLootVisual.GetComponentsInChildren<MeshRenderer>();
			if (clothingMeshes.Length > 0)
			{
				Bounds totalBounds = clothingMeshes[0].bounds;
				for (int meshIx = 1; meshIx < clothingMeshes.Length; meshIx++)
					totalBounds.Encapsulate(clothingMeshes[meshIx].bounds);
				Vector3 offset = clothingLootVisual.transform.position - totalBounds.center;
				foreach (MeshRenderer mr in clothingMeshes)
				{
					if (mr.transform.parent == clothingLootVisual.transform)
						mr.transform.position += offset;
				}
			}
			clothingLootVisual.transform.position = prizeTrans.position;
			clothingLootVisual.transform.SetParent(prizeTrans);
			// Zero scale hides the preview until DelayedLayerSwitch restores it after this frame.
			clothingLootVisual.transform.localScale = Vector3.zero;
			clothingLootVisual.transform.localRotation = Quaternion.identity;
			// Rotation depends on the clothing type; any other type keeps the identity rotation.
			switch (prize.type)
			{
				case Clothing.Type.MASK:
				case Clothing.Type.HAT:
					clothingLootVisual.transform.localRotation = Quaternion.Euler(10f, 175f, 0f);
					break;
				case Clothing.Type.SHIRT:
				case Clothing.Type.PANTS:
					clothingLootVisual.transform.localRotation = Quaternion.Euler(85f, 180f, 0f);
					break;
				case Clothing.Type.SHOES:
					clothingLootVisual.transform.localRotation = Quaternion.Euler(45f, 175f, 0f);
					break;
			}
			StartCoroutine(DelayedLayerSwitch(clothingLootVisual.transform, 5, Vector3.one));
		}
		if (lootIsGems)
		{
			gems.SetActive(true);
			gems.transform.localScale = Vector3.zero;
			StartCoroutine(DelayedLayerSwitch(gems.transform, 5, Vector3.one * 0.04f));
			lastPrizeWasDuplicate = false;
		}
		radialLight.SetActive(true);
		prizeAnim.Play("CrateItem");
		// Respins do not count toward the open-loot mission.
		if (!respin)
			MissionsManager.Instance().ProgressMissions(MissionGoal.OPEN_LOOT, 1);
		respin = false;
		// Returns the generated prize object to the pool; the preview is a separate instance made
		// with Instantiate.
		if (prize != null)
			ObjectPoolManager.DestroyPooled(prize.gameObject);
	}

	private IEnumerator DelayedLayerSwitch(Transform t, int layer, Vector3 desiredScale)
	{
		// Waits until the end of the frame, then applies the scale and moves the whole hierarchy
		// to layer 5 together.
		yield return new WaitForEndOfFrame();
		t.localScale = desiredScale;
		Util.SetLayerRecursively(t.gameObject, layer);
	}

	public void ShowItemUIText()
	{
		doneOpening = true;
		if (lootIsGems)
		{
			tryAgain.SetActive(false);
			rePlay.SetActive(false);
			playButtons.SetActive(false);
			playButtons1stTime.SetActive(false);
			acceptGemsButton.SetActive(true);
		}
		else
		{
			if (prizeIsDuplicate)
			{
				tryAgain.SetActive(true);
				// For a duplicate, the respin button shows only when a rewarded video is
				// available; otherwise the normal play buttons show instead.
				rePlay.SetActive(AdController.Instance().IsRewardedVideoAvailable());
				playButtons.SetActive(!rePlay.activeSelf);
				playButtons1stTime.SetActive(false);
				acceptGemsButton.SetActive(false);
			}
			else
			{
				tryAgain.SetActive(false);
				rePlay.SetActive(false);
				acceptGemsButton.SetActive(false);
				// While tutorial status is at most 1, the first-time button set replaces the
				// normal one.
				if (GameController.menuTutorialStatus <= 1)
				{
					playButtons.SetActive(false);
					playButtons1stTime.SetActive(true);
				}
				else
				{
					playButtons.SetActive(true);
					playButtons1stTime.SetActive(false);
				}
			}
		}
	}

	public void PressedWatchAdForRespin()
	{
		AdController.Instance().ShowRewardedVideoAd(AdController.RewardID.RE_SPIN);
	}
}
