/*
 * Sits on remote avatars and plays the voice samples received for them: each sample is
 * decompressed into a one-second clip looping on the avatar's audio source, which starts 0.12 s
 * (three samples) after the first one and stops when it has played all it was given. While it plays, the
 * level of each sample drives the avatar's SoundVolume meter.
 */
using UnityEngine;
using System;

public class VoiceChatPlayer : MonoBehaviour
{
    private AudioClip clip;
    private int written;
    private float startTime;

    public void OnNewSample(VoiceChatPacket packet)
    {
        float[] sample = VoiceChatFloatPool.Instance.Get();
        int length = VoiceChatCodec.Decompress(packet, sample);
        Array.Clear(sample, length, sample.Length - length);

        if (clip == null)
        {
            int frequency = VoiceChatSettings.Instance.Frequency;
            clip = AudioClip.Create(name, frequency, 1, frequency, false, false);
            written = 0;
            startTime = Time.time + 0.12f;
        }
        clip.SetData(sample, written % clip.samples);
        written += length;
        ShowLevel(gameObject, Level(sample, length));
        VoiceChatFloatPool.Instance.Return(sample);
    }

    private void Update()
    {
        if (clip == null || Time.time < startTime)
        {
            return;
        }
        AudioSource source = GetComponent<AudioSource>();
        if (source.clip != clip)
        {
            source.clip = clip;
            source.loop = true;
            source.Play();
        }
        else if ((Time.time - startTime) * clip.frequency >= written)
        {
            source.Stop();
            clip = null;
            ShowLevel(gameObject, -1);
        }
    }

    // The peak of a sample, between 0 and 1.
    public static float Level(float[] sample, int length)
    {
        float peak = 0;
        for (int i = 0; i < length; i++)
        {
            peak = Math.Max(peak, Math.Abs(sample[i]));
        }
        return Math.Min(peak, 1);
    }

    // Shows the avatar's meter at that level, or hides it for a negative one.
    public static void ShowLevel(GameObject avatar, float level)
    {
        if (avatar == null)
        {
            return;
        }
        foreach (SoundVolume meter in avatar.GetComponentsInChildren<SoundVolume>())
        {
            if (level < 0)
            {
                meter.enabled = false;
                continue;
            }
            if (!meter.enabled)
            {
                meter.enabled = true;
                meter.ActiveMicro(true);
            }
            meter.SetVolume(level);
        }
    }
}
