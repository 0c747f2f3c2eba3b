/// <summary>
/// Match mode, stored in the room property "gameType". Teams hold 1 (SOLO), 2 (DUO) or 4 (SQUAD).
/// </summary>
public enum GameType {
	SOLO,
	DUO,
	SQUAD,
	DEATHMATCH
}
