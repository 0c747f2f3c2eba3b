/// <summary>
/// What a mission counts. Progress is stored per goal, so new members belong at the end.
/// </summary>
public enum MissionGoal
{
    COINS,
    WIN_EASY,
    WIN_MEDIUM,
    WIN_HARD,
    WIN_PRO,
    WIN_ONLINE,
    GEAR_SCORE,
    XP,
    OPEN_LOOT,
    KILLS
}
