/*
 * The voice codecs: Compress turns a sample into a packet compressed as the settings say, and
 * Decompress turns a packet back into sound. A-law codes each 16-bit value on one byte (G.711);
 * AlawZlib deflates those bytes too, and sends them as plain A-law when zlib would not make them
 * smaller; Speex goes through NSpeex.
 */
using System;
using System.IO;
using System.IO.Compression;
using NSpeex;
using UnityEngine;

public static class VoiceChatCodec
{
    private static SpeexEncoder speexEncoder;
    private static SpeexDecoder speexDecoder;

    private static BandMode SpeexMode
    {
        get { return VoiceChatSettings.Instance.Frequency > 8000 ? BandMode.Wide : BandMode.Narrow; }
    }

    public static VoiceChatPacket Compress(float[] sample)
    {
        VoiceChatPacket packet = new VoiceChatPacket();
        packet.Compression = VoiceChatSettings.Instance.Compression;
        packet.Data = VoiceChatBytePool.Instance.Get();
        packet.Length = sample.Length;

        if (packet.Compression == VoiceChatCompression.Speex)
        {
            short[] pcm = VoiceChatShortPool.Instance.Get();
            for (int i = 0; i < sample.Length; i++)
            {
                pcm[i] = (short)Mathf.Clamp(sample[i] * 32767f, -32768f, 32767f);
            }
            if (speexEncoder == null)
            {
                speexEncoder = new SpeexEncoder(SpeexMode);
            }
            packet.Length = speexEncoder.Encode(pcm, 0, sample.Length, packet.Data, 0, packet.Data.Length);
            VoiceChatShortPool.Instance.Return(pcm);
            return packet;
        }

        for (int i = 0; i < sample.Length; i++)
        {
            packet.Data[i] = ALawEncode((int)Mathf.Clamp(sample[i] * 32767f, -32768f, 32767f));
        }

        if (packet.Compression == VoiceChatCompression.AlawZlib)
        {
            MemoryStream output = new MemoryStream();
            using (ZLibStream zlib = new ZLibStream(output, CompressionLevel.Fastest, true))
            {
                zlib.Write(packet.Data, 0, packet.Length);
            }
            if (output.Length < packet.Length)
            {
                packet.Length = (int)output.Length;
                Array.Copy(output.GetBuffer(), packet.Data, packet.Length);
            }
            else
            {
                packet.Compression = VoiceChatCompression.Alaw;
            }
        }
        return packet;
    }

    // Fills sample with the packet's sound and returns how many values it holds.
    public static int Decompress(VoiceChatPacket packet, float[] sample)
    {
        if (packet.Compression == VoiceChatCompression.Speex)
        {
            short[] pcm = VoiceChatShortPool.Instance.Get();
            if (speexDecoder == null)
            {
                speexDecoder = new SpeexDecoder(SpeexMode);
            }
            int count = Math.Min(speexDecoder.Decode(packet.Data, 0, packet.Length, pcm, 0, false), sample.Length);
            for (int i = 0; i < count; i++)
            {
                sample[i] = pcm[i] / 32768f;
            }
            VoiceChatShortPool.Instance.Return(pcm);
            return count;
        }

        byte[] alaw = packet.Data;
        int length = packet.Length;
        if (packet.Compression == VoiceChatCompression.AlawZlib)
        {
            alaw = VoiceChatBytePool.Instance.Get();
            length = 0;
            using (ZLibStream zlib = new ZLibStream(new MemoryStream(packet.Data, 0, packet.Length), CompressionMode.Decompress))
            {
                int n;
                while (length < alaw.Length && (n = zlib.Read(alaw, length, alaw.Length - length)) > 0)
                {
                    length += n;
                }
            }
        }

        length = Math.Min(length, sample.Length);
        for (int i = 0; i < length; i++)
        {
            sample[i] = ALawDecode(alaw[i]) / 32768f;
        }
        if (alaw != packet.Data)
        {
            VoiceChatBytePool.Instance.Return(alaw);
        }
        return length;
    }

    // The 16-bit value as a 13-bit magnitude in segments of 16 steps; the sign bit set means
    // positive, and the even bits are inverted.
    private static byte ALawEncode(int pcm)
    {
        int sign = pcm >= 0 ? 0x80 : 0;
        int magnitude = (pcm >= 0 ? pcm : -pcm - 1) >> 3;
        int code;
        if (magnitude < 0x20)
        {
            code = magnitude >> 1;
        }
        else
        {
            int segment = 7;
            for (int mask = 0x800; (magnitude & mask) == 0; mask >>= 1)
            {
                segment--;
            }
            code = (segment << 4) | ((magnitude >> segment) & 0x0F);
        }
        return (byte)((sign | code) ^ 0x55);
    }

    // The middle of the step that the code stands for.
    private static int ALawDecode(byte alaw)
    {
        int code = alaw ^ 0x55;
        int segment = (code >> 4) & 7;
        int magnitude = code & 0x0F;
        magnitude = segment == 0 ? (magnitude << 1) | 1 : (((magnitude | 0x10) << 1) | 1) << (segment - 1);
        return (code & 0x80) != 0 ? magnitude << 3 : -(magnitude << 3);
    }
}
