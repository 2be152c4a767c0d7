/// <summary>
/// Named voice codec choices, numbered 0 through 7 in declaration order.
/// </summary>
public enum VoiceChatPreset
{
	Speex_8K,
	Speex_16K,
	Alaw_4k,
	Alaw_8k,
	Alaw_16k,
	Alaw_Zlib_4k,
	Alaw_Zlib_8k,
	Alaw_Zlib_16k
}
