/// <summary>
/// Item tier. Serialized as its number in prefabs and descriptor JSON, and compared and used as an
/// index by value, so the values must rise with rarity and stay fixed.
/// </summary>
public enum Rarity
{
	COMMON = 0,
	UNCOMMON = 1,
	RARE = 2
}
