/// <summary>
/// Groups a codec tag, length, byte data and network id for voice chat.
/// </summary>
public struct VoiceChatPacket
{
	public VoiceChatCompression Compression;

	public int Length;

	public byte[] Data;

	public int NetworkId;
}
