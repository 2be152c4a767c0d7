/// <summary>
/// Single-letter codes naming the kind of message sent, one per feature area such as rooms,
/// avatars, chat, whiteboards and connection.
/// </summary>
public struct Command
{
    public const string ROOM = "R";
    public const string AVATAR = "V";
    public const string USER = "U";
    public const string MICRO = "M";
    public const string ADMIN_COMMAND = "A";
    public const string CHAT = "D";
    public const string BOARD = "B";
    public const string POSTER = "P";
    public const string WHITEBOARD = "W";
    public const string VISIT = "P";
    public const string CONNECTION = "C";
}
