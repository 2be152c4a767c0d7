/*
 * Sends voice packets over a Unity BitStream as the length, then the compression code, then the
 * payload bytes packed two per short. ReadPacket reads in that same order into a buffer taken from
 * VoiceChatBytePool.
 */
using UnityEngine;
using System.Runtime.InteropServices;

public static class VoiceChatExtensions
{
    public static void WritePacket(this BitStream stream, VoiceChatPacket packet)
    {
        PackShort shorts = new PackShort();
        // Widened to short because BitStream cannot serialize a byte. ReadPacket narrows it back
        // through byte.
        short compression = (byte)packet.Compression;

        stream.Serialize(ref packet.Length);
        stream.Serialize(ref compression);

        // An odd length still sends a final short. With Length 5, three shorts go out, and the
        // last one's Byte1 is left over from the previous pair; the reader drops it.
        for (int i = 0; i < packet.Length; i += 2)
        {
            shorts.Byte0 = packet.Data[i];

            if (i + 1 < packet.Length)
            {
                shorts.Byte1 = packet.Data[i + 1];
            }

            stream.Serialize(ref shorts.Short);
        }
    }

    [StructLayout(LayoutKind.Explicit)]
    private struct PackShort
    {
        [FieldOffset(0)]
        public short Short;

        [FieldOffset(0)]
        public byte Byte0;

        [FieldOffset(1)]
        public byte Byte1;
    }

    public static VoiceChatPacket ReadPacket(this BitStream stream)
    {
        short compression = 0;
        PackShort shorts = new PackShort();
        VoiceChatPacket p = new VoiceChatPacket();

        stream.Serialize(ref p.Length);
        stream.Serialize(ref compression);

        p.Compression = (VoiceChatCompression)(byte)compression;
        p.Data = VoiceChatBytePool.Instance.Get();

        // Keeps Length between 0 and the pooled buffer's size so the loop never writes past Data.
        // For example, Length 700 with SampleSize 640 becomes 640.
        if (p.Length < 0)
        {
            p.Length = 0;
        }
        else if (p.Length > p.Data.Length)
        {
            p.Length = p.Data.Length;
        }

        for (int i = 0; i < p.Length; i += 2)
        {
            stream.Serialize(ref shorts.Short);

            p.Data[i] = shorts.Byte0;

            if (i + 1 < p.Length)
            {
                p.Data[i + 1] = shorts.Byte1;
            }
        }

        return p;
    }
}
