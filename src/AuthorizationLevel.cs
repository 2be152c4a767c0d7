/// <summary>
/// User roles, numbered from ADMIN at 1 to GUEST at 7, with 0 as UNUSED.
/// </summary>
public enum AuthorizationLevel
{
    UNUSED = 0,
    ADMIN = 1,
    GUIDE = 2,
    NORMAL = 3,
    NORMAL_WITH_VOICE = 4,
    INVITED = 5,
    INVITED_WITH_VOICE = 6,
    GUEST = 7
}
