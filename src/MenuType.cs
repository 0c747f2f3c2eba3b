/// <summary>
/// Identifies a menu. MP_JOIN is not a menu: MenuSwitchButton starts matchmaking for it.
/// COUNT is the "no menu open" sentinel and must stay last.
/// </summary>
public enum MenuType
{
    START,
    CHARACTER,
    FRIENDS,
    SETTINGS,
    MP_JOIN,
    MP_MATCH_OVER,
    COUNT
}
