/// <summary>
/// Voice codec tag, byte-backed, numbered 0 to 2 in declaration order.
/// </summary>
public enum VoiceChatCompression : byte
{
	Alaw,
	AlawZlib,
	Speex
}
