/// <summary>
/// Keys for the fields inside network messages, each a single character. Lowercase and uppercase
/// letters are separate keys, such as EVENT_ID "a" and ROTATION_X "A", so lookups must be
/// case-sensitive. A field is found only under the exact string it was written with.
/// EVENT_INVITATION uses a non-ASCII character, so the message encoding must carry it intact.
/// Rotation and position are split into one key per component, ROTATION_X to ROTATION_W and
/// POSITION_X to POSITION_Z. MOST_SIGNIFICANT_BITS and LEAST_SIGNIFICANT_BITS are likewise separate
/// keys, so a value spread over several keys needs each of them present to be rebuilt.
/// </summary>
public struct PacketKey
{
    public const string EVENT_INVITATION = "µ";
    public const string LOGIN_HASH = "|";
    public const string CURRENT_EVENT = "!";
    public const string DRAWING_END = "]";
    public const string DRAWING_START = "[";
    public const string IDLE = "(";
    public const string COLOR = ")";
    public const string CURRENT_DOCUMENT = ":";
    public const string CURRENT_DOCUMENT_OWNER = "*";
    public const string PEN_HISTORY = "-";
    public const string TEXT_HISTORY = "=";
    public const string DB_USERID = "_";
    public const string DRAWING_TEXT = "+";
    public const string EVENT_ID = "a";
    public const string ENTRY_TIME = "b";
    public const string PATH = "c";
    public const string RECEIVER = "d";
    public const string GROUP_CHAT_LIST = "e";
    public const string FILE = "f";
    public const string POSTER = "g";
    public const string FILETREE = "h";
    public const string USER_PROFILE = "i";
    public const string URL = "j";
    public const string SIZE = "k";
    public const string MICRO = "m";
    public const string NEW = "n";
    public const string PRIVATE_USERNAME = "p";
    public const string QUIT = "q";
    public const string ROOM = "r";
    public const string EVENT_START = "s";
    public const string EVENT_END = "t";
    public const string WARP = "w";
    public const string PASSWORD = "x";
    public const string SIT_LIST = "y";
    public const string SUPPORT = "z";
    public const string ROTATION_X = "A";
    public const string ROTATION_Y = "B";
    public const string ROTATION_Z = "C";
    public const string ROTATION_W = "D";
    public const string ANIMATION = "E";
    public const string FLAG = "F";
    public const string MOST_SIGNIFICANT_BITS = "G";
    public const string DATE = "H";
    public const string ID = "I";
    public const string LEAST_SIGNIFICANT_BITS = "J";
    public const string SIT_KEY = "K";
    public const string BOARD = "L";
    public const string MESSAGE = "M";
    public const string USERNAME = "N";
    public const string SENDER = "O";
    public const string PING = "P";
    public const string PAGE = "Q";
    public const string ROTATION = "R";
    public const string SEX = "S";
    public const string USERLIST = "T";
    public const string USERID = "U";
    public const string MOVEMENT = "V";
    public const string POSITION_X = "X";
    public const string POSITION_Y = "Y";
    public const string POSITION_Z = "Z";
}
