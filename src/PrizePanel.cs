/*
 * Charges 100 coins for a crate spin and later opens the loot box with the won tier.
 * OpenPrizeCrate rejects calls during a spin or with under 100 coins, turns on the rayBlockers,
 * picks a rarity, plays its spin animation and stores prizeType. DoPrizeCrate then opens lootBox
 * with that prizeType and clears doingSpin and the blockers.
 */
using UnityEngine;
using UnityEngine.UI;

public class PrizePanel : MonoBehaviour {

	[SerializeField] private LootBoxMenuController lootBox;
	[SerializeField] private Animation anim;
	
	[SerializeField] private GameObject[] rayBlockers;

	/// <summary>
	/// Set by OpenPrizeCrate and cleared only by DoPrizeCrate; while it is set, a second spin is
	/// rejected.
	/// </summary>
	private bool doingSpin = false;


	/// <summary>
	/// 0 is common, 1 uncommon and 2 rare; the value is passed to lootBox.Open.
	/// </summary>
	private int prizeType;

	public void OpenPrizeCrate()
	{
		if( doingSpin )
		{
			return;
		}
		 

		if( GameController.numCoins < 100 )
		{
			SoundManager.PlaySound2D(GameSound.Menu_Error,1.0f);
			return;
		}

		foreach( GameObject ray in rayBlockers )
		{
			ray.SetActive(true);
		}

		doingSpin = true;
		JoinGamePromptController.Instance().SwitchDisplayMode(JoinGamePromptController.DisplayMode.OFF);

		SoundManager.PlaySound2D(GameSound.Menu_Coin_ChaChing,1.0f);

		GameController.GetCoins(-100);
		GameController.Save();
		CurrencyUI.Instance().UpdateUI();

		// Weights pair with rarities in order: 0.05 for rare, 0.3 for uncommon and 0.6 for common.
		Rarity chosenRarity = Util.WeightedChoice (new float[]{
			0.05f,
			0.3f,
			0.6f
		}, new Rarity[]{ Rarity.RARE, Rarity.UNCOMMON, Rarity.COMMON });
		
		// The roll is replaced by a fixed outcome when numLootOpened reads exactly 4 (uncommon) or
		// 7 (rare).
		if(PlayerPrefs.GetInt("numLootOpened",0) == 4)
		{
			chosenRarity = Rarity.UNCOMMON;
		}
		else if(PlayerPrefs.GetInt("numLootOpened",0) == 7)
		{
			chosenRarity = Rarity.RARE;
		}
		
		chosenRarity = PrefabFactory.Instance().CorrectedRarity(chosenRarity);
		
		switch(chosenRarity)
		{
		case Rarity.RARE:
			anim.Play("spinEpic");
			SoundManager.PlayLoop2D(GameSound.PerkSelect_Ratchet, 1);
			prizeType = 2;
			break;
		case Rarity.UNCOMMON:
			anim.Play("spinRare");
			SoundManager.PlayLoop2D(GameSound.PerkSelect_Ratchet, 1);
			prizeType = 1;
			break;
		case Rarity.COMMON:
			anim.Play("spinCommon");
			SoundManager.PlayLoop2D(GameSound.PerkSelect_Ratchet, 1);
			prizeType = 0;
			break;
		}
		MenuCharacter.Instance().CheckCoins();
	}

	public void DoPrizeCrate()
	{
		SoundManager.StopSound2D();
		lootBox.gameObject.SetActive(true);
		lootBox.Open(prizeType, false);
		doingSpin = false;
		
		foreach( GameObject ray in rayBlockers )
		{
			ray.SetActive(false);
		}

	}

	public void SpinStop()
	{
		SoundManager.PlaySound2D(GameSound.PerkSelect_Other,1.0f);
	}
}
