/// <summary>
/// Sound ids looked up in SoundManager's list. Serialized by value (sound entries, gun prefabs,
/// gun descriptors), so new members belong at the end.
/// </summary>
public enum GameSound
{
	Gameplay_Equip_Clothing,
	Gameplay_Equip_Weapon,
	Gameplay_Impact_Standard,
	Gameplay_Water_Splash,
	Menu_Back,
	Menu_Coin_ChaChing,
	Menu_CrateOpen,
	Menu_DailyPrize,
	Menu_Error,
	Menu_Forward,
	Menu_OpenLootCrate,
	Menu_Results_First,
	Menu_Results_Regular,
	Menu_Switch,
	Menu_TitleSound,
	Menu_TrophyAward,
	PerkSelect_Other,
	PerkSelect_Ratchet
}
