/*
 * The voice chat settings: the preset sets the frequency, the size of a sample and the
 * compression.
 */
public class VoiceChatSettings
{
    /// <summary>
    /// Created once, when the class is first used; the private constructor keeps code outside the
    /// class from making others.
    /// </summary>
    public static readonly VoiceChatSettings Instance = new VoiceChatSettings();

    /// <summary>
    /// The four fields are written only by the Preset setter, so the other three always follow the
    /// last preset that matched a case.
    /// </summary>
    private VoiceChatPreset preset;
    private int frequency;
    private int sampleSize;
    private VoiceChatCompression compression;

    private VoiceChatSettings()
    {
        // Going through the property, not the field, fills frequency, compression and sampleSize,
        // which would otherwise stay at their defaults.
        Preset = VoiceChatPreset.Alaw_Zlib_16k;
    }

    public int Frequency
    {
        get { return frequency; }
    }

    /// <summary>
    /// Values per sample, derived by the Preset setter: 320 at 8 kHz and 160 at 4 kHz.
    /// </summary>
    public int SampleSize
    {
        get { return sampleSize; }
    }

    public VoiceChatCompression Compression
    {
        get { return compression; }
    }

    public VoiceChatPreset Preset
    {
        get { return preset; }
        set
        {
            preset = value;
            // A preset outside these cases is still stored, but frequency and compression keep
            // their previous values and sampleSize is recomputed from the old frequency.
            switch (preset)
            {
                case VoiceChatPreset.Speex_8K: frequency = 8000; compression = VoiceChatCompression.Speex; break;
                case VoiceChatPreset.Speex_16K: frequency = 16000; compression = VoiceChatCompression.Speex; break;
                case VoiceChatPreset.Alaw_4k: frequency = 4000; compression = VoiceChatCompression.Alaw; break;
                case VoiceChatPreset.Alaw_8k: frequency = 8000; compression = VoiceChatCompression.Alaw; break;
                case VoiceChatPreset.Alaw_16k: frequency = 16000; compression = VoiceChatCompression.Alaw; break;
                case VoiceChatPreset.Alaw_Zlib_4k: frequency = 4000; compression = VoiceChatCompression.AlawZlib; break;
                case VoiceChatPreset.Alaw_Zlib_8k: frequency = 8000; compression = VoiceChatCompression.AlawZlib; break;
                case VoiceChatPreset.Alaw_Zlib_16k: frequency = 16000; compression = VoiceChatCompression.AlawZlib; break;
            }
            // 40 ms of sound a sample: 640 at 16 kHz.
            sampleSize = frequency / 25;
        }
    }
}
