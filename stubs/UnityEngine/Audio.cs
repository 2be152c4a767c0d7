// Stand-in for the Unity engine (UnityEngine): audio (AudioClip, AudioSource, AudioListener, Microphone).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        internal float[] data;
        internal Action beforeRead;

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool _3D, bool stream)
        {
            AudioClip c = new AudioClip();
            c.name = name;
            c.samples = lengthSamples;
            c.channels = Math.Max(1, channels);
            c.frequency = frequency;
            c.data = new float[lengthSamples * c.channels];
            return c;
        }

        /// <summary>Reads frames from offsetSamples on (wrapping around the end) into data.</summary>
        public bool GetData(float[] data, int offsetSamples)
        {
            beforeRead?.Invoke();
            if (this.data.Length == 0)
            {
                return false;
            }
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = this.data[(offsetSamples * channels + i) % this.data.Length];
            }
            return true;
        }

        public bool SetData(float[] data, int offsetSamples)
        {
            if (this.data.Length == 0)
            {
                return false;
            }
            for (int i = 0; i < data.Length; i++)
            {
                this.data[(offsetSamples * channels + i) % this.data.Length] = data[i];
            }
            return true;
        }

        internal float Peak()
        {
            beforeRead?.Invoke();
            return data.Length == 0 ? 0f : data.Max(Math.Abs);
        }

        internal static AudioClip FromWav(string name, byte[] bytes)
        {
            float[] samples;
            int channels, rate;
            if (!ReadWav(bytes, out samples, out channels, out rate))
            {
                return Create(name, 0, 1, 44100, false, false);
            }
            AudioClip c = Create(name, samples.Length / channels, channels, rate, false, false);
            c.data = samples;
            return c;
        }

        /// <summary>16-bit PCM WAV to interleaved samples in -1..1.</summary>
        internal static bool ReadWav(byte[] b, out float[] samples, out int channels, out int rate)
        {
            samples = null;
            channels = 0;
            rate = 0;
            if (b == null || b.Length < 12 || b[0] != 'R' || b[1] != 'I' || b[2] != 'F' || b[3] != 'F')
            {
                return false;
            }
            int bits = 0;
            for (int p = 12; p + 8 <= b.Length;)
            {
                string id = System.Text.Encoding.ASCII.GetString(b, p, 4);
                int size = BitConverter.ToInt32(b, p + 4);
                int body = p + 8;
                if (id == "fmt " && body + 16 <= b.Length)
                {
                    channels = BitConverter.ToInt16(b, body + 2);
                    rate = BitConverter.ToInt32(b, body + 4);
                    bits = BitConverter.ToInt16(b, body + 14);
                }
                else if (id == "data" && bits == 16 && channels > 0)
                {
                    int n = Math.Min(size, b.Length - body) / 2;
                    n -= n % channels;
                    samples = new float[n];
                    for (int i = 0; i < n; i++)
                    {
                        samples[i] = BitConverter.ToInt16(b, body + 2 * i) / 32768f;
                    }
                    return true;
                }
                p = body + size + (size & 1);
            }
            return false;
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        private bool playing;
        private float startTime;

        /// <summary>True from Play until the clip's length has passed (forever when looping), or Stop.</summary>
        public bool isPlaying => playing && clip != null && (loop || Time.time - startTime < clip.length);

        /// <summary>Prints what it plays: AudioSource.Play name samples=N peak=P.</summary>
        public void Play()
        {
            if (clip == null)
            {
                return;
            }
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "AudioSource.Play {0} samples={1} peak={2:0.###}", clip.name, clip.samples, clip.Peak()));
            playing = true;
            startTime = Time.time;
        }

        public void Stop() => playing = false;
        /// <summary>
        /// Pause keeps no playback position and does the same as Stop, and this stub has no
        /// UnPause, unlike Unity.
        /// </summary>
        public void Pause() => playing = false;
    }

    public class AudioListener : Behaviour
    {
        /// <summary>
        /// This value is only stored and no code here reads it, whereas in Unity it scales the
        /// volume of all output.
        /// </summary>
        public static float volume = 1f;
    }

    /// <summary>Devices: UNITY_MIC_DEVICES (comma list), else one device "Microphone". A recording's samples come
    /// from the WAV file named by UNITY_MIC_WAV (mixed to mono, looped, resampled), else silence, in real time.</summary>
    public static class Microphone
    {
        private sealed class Recording
        {
            public AudioClip clip;
            public Stopwatch clock;
            public bool loop;
            public bool active = true;
            public long written;
        }

        private static readonly Dictionary<string, Recording> recordings = new Dictionary<string, Recording>();
        private static float[] wav;
        private static int wavRate;
        private static bool wavRead;

        public static string[] devices => Environment.GetEnvironmentVariable("UNITY_MIC_DEVICES") is string list
            ? (list.Length == 0 ? new string[0] : list.Split(',')) : new string[] { "Microphone" };

        internal static void Reset()
        {
            recordings.Clear();
            wavRead = false;
            wav = null;
        }

        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            if (devices.Length == 0)
            {
                Debug.LogError("Microphone.Start: no microphone device");
                return null;
            }
            Recording r = new Recording();
            r.clip = AudioClip.Create("Microphone", lengthSec * frequency, 1, frequency, false, false);
            r.clip.beforeRead = delegate { Fill(r); };
            r.clock = Stopwatch.StartNew();
            r.loop = loop;
            recordings[deviceName ?? string.Empty] = r;
            return r.clip;
        }

        private static Recording Find(string deviceName)
        {
            Recording r;
            return recordings.TryGetValue(deviceName ?? string.Empty, out r) ? r : null;
        }

        public static void End(string deviceName)
        {
            Recording r = Find(deviceName);
            if (r != null)
            {
                Fill(r);
                r.active = false;
                recordings.Remove(deviceName ?? string.Empty);
            }
        }

        /// <summary>The frame the recording will write next, inside the clip.</summary>
        public static int GetPosition(string deviceName)
        {
            Recording r = Find(deviceName);
            if (r == null || r.clip.samples == 0)
            {
                return 0;
            }
            Fill(r);
            return r.active ? (int)(r.written % r.clip.samples) : r.clip.samples;
        }

        private static void Fill(Recording r)
        {
            if (!r.active)
            {
                return;
            }
            int length = r.clip.samples, rate = r.clip.frequency;
            long now = (long)(r.clock.Elapsed.TotalSeconds * rate);
            if (!r.loop && now >= length)
            {
                now = length;
                r.active = false;
            }
            LoadWav();
            for (long i = Math.Max(r.written, now - length); i < now; i++)
            {
                r.clip.data[i % length] = wav != null && wav.Length > 0 ? wav[(long)(i * (double)wavRate / rate) % wav.Length] : 0f;
            }
            r.written = now;
        }

        private static void LoadWav()
        {
            if (wavRead)
            {
                return;
            }
            wavRead = true;
            string path = Environment.GetEnvironmentVariable("UNITY_MIC_WAV");
            float[] samples;
            int channels;
            if (!string.IsNullOrEmpty(path) && File.Exists(path) && AudioClip.ReadWav(File.ReadAllBytes(path), out samples, out channels, out wavRate))
            {
                wav = new float[samples.Length / channels];
                for (int i = 0; i < wav.Length; i++)
                {
                    float sum = 0f;
                    for (int c = 0; c < channels; c++)
                    {
                        sum += samples[i * channels + c];
                    }
                    wav[i] = sum / channels;
                }
            }
        }
    }
}
