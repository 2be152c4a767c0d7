/// <summary>
/// Room lifecycle used as a guided visit's status, from NOT_STARTED_NO_ROOM (0) to CLOSED (5).
/// </summary>
public enum RoomFlag
{
    NOT_STARTED_NO_ROOM = 0,
    CREATE_BUT_NOT_OPENED = 1,
    OPENED = 2,
    IN_SESSION = 3,
    ENDED_BUT_OPENED = 4,
    CLOSED = 5
}
