// Stand-in for the NSpeex codec (not served by NuGet): the encoder and decoder the voice chat calls.
// Plain: it keeps the high byte of each 16-bit sample, one byte a sample; no Speex coding.
using System;

namespace NSpeex
{
    public class SpeexEncoder
    {
        public SpeexEncoder(BandMode mode)
        {
        }

        public int Encode(short[] inData, int inOffset, int inCount, byte[] outData, int outOffset, int outCount)
        {
            int n = Math.Min(inCount, outCount);
            for (int i = 0; i < n; i++)
            {
                outData[outOffset + i] = (byte)(inData[inOffset + i] >> 8);
            }
            return n;
        }
    }

    public class SpeexDecoder
    {
        public SpeexDecoder(BandMode mode)
        {
        }

        public int Decode(byte[] inData, int inOffset, int inCount, short[] outData, int outOffset, bool lostFrame)
        {
            int n = Math.Min(inCount, outData.Length - outOffset);
            for (int i = 0; i < n; i++)
            {
                outData[outOffset + i] = (short)((sbyte)inData[inOffset + i] << 8);
            }
            return n;
        }
    }
}
