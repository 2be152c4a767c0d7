/// <summary>
/// Gathers the tooltip kinds as string constants inside a struct that holds no instance data. Apart
/// from NOTHING, each key is a distinct single lowercase letter, given in declaration order. Code
/// that tells tooltips apart therefore compares these short strings by value. Because they are
/// const, code that uses them takes in their values when it is built. Changing a letter therefore
/// means rebuilding that code too.
/// </summary>
public struct TooltipType
{
	public const string NOTHING = "";
	public const string MAP = "a";
	public const string LOGOUT = "b";
	public const string OPTIONS = "c";
	public const string PARCOURS = "d";
	public const string FULLSCREEN = "e";
	public const string HELP = "f";
	public const string CATHEDRALE = "g";
	public const string AVATAR = "h";
	public const string VISIT_LIST = "i";
	public const string ADMIN_COMMAND = "j";
	public const string GUIDE_RETURN = "k";
	public const string KICK = "l";
	public const string VOICE_ON = "m";
	public const string VOICE_OFF = "n";
	public const string GATHER = "o";
	public const string CLOSE_CHAT = "p";
	public const string OPEN_CHAT = "q";
	public const string MAXI_SEND_MESSAGE = "r";
	public const string MINI_SEND_MESSAGE = "s";
	public const string MINI_MICRO_OPEN = "t";
	public const string MAXI_MICRO_OPEN = "u";
	public const string MINI_MICRO_CLOSE = "v";
	public const string MAXI_MICRO_CLOSE = "w";
	public const string PLAYER_PLAY = "x";
	public const string PLAYER_PAUSE = "y";
	public const string PLAYER_STOP = "z";
}
