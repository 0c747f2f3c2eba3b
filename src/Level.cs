/// <summary>
/// Map id, cast from the room property "map". The one map is played in the scene "Arena".
/// </summary>
public enum Level {
	ARENA = 0
}
