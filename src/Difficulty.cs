/// <summary>
/// Offline bot difficulty (GameController.difficulty).
/// </summary>
public enum Difficulty
{
    EASY,
    MEDIUM,
    HARD,
    PRO
}
