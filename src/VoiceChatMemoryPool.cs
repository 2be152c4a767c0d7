/*
 * Supplies one shared pool each for byte, short and float sample buffers. Private constructors
 * leave Instance as the only pool of each kind. Every Create returns an array of
 * VoiceChatSettings.Instance.SampleSize elements, which is the size ReadPacket clamps packet
 * length to.
 */
using System;

public class VoiceChatBytePool : VoiceChatPool<Byte[]>
{
    private VoiceChatBytePool() { }
    public static readonly VoiceChatBytePool Instance = new VoiceChatBytePool();

    protected override Byte[] Create()
    {
        return new Byte[VoiceChatSettings.Instance.SampleSize];
    }
}

public class VoiceChatShortPool : VoiceChatPool<short[]>
{
    private VoiceChatShortPool() { }
    public static readonly VoiceChatShortPool Instance = new VoiceChatShortPool();

    protected override short[] Create()
    {
        return new short[VoiceChatSettings.Instance.SampleSize];
    }
}

public class VoiceChatFloatPool : VoiceChatPool<Single[]>
{
    private VoiceChatFloatPool() { }
    public static readonly VoiceChatFloatPool Instance = new VoiceChatFloatPool();

    protected override Single[] Create()
    {
        return new Single[VoiceChatSettings.Instance.SampleSize];
    }
}
