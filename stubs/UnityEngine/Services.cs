// Stand-in for the Unity engine (UnityEngine): Time, Application, Debug, PlayerPrefs, QualitySettings, Handheld, BitStream, WWW.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>
    /// Imitates the engine services the client calls: a frame clock moved by Advance, application
    /// and platform calls that print to the console, a quality level, float preferences kept in a
    /// text file, a byte-order serialization stream and an HTTP download run in the background.
    /// </summary>
    public static class Time
    {
        private static Stopwatch clock = Stopwatch.StartNew();

        public static float deltaTime { get; private set; }
        public static float time { get; private set; }
        public static int frameCount { get; private set; }
        public static float timeScale = 1f;

        public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;

        internal static void Advance(float dt)
        {
            deltaTime = dt * timeScale;
            time += deltaTime;
            frameCount++;
        }

        internal static void Reset()
        {
            clock = Stopwatch.StartNew();
            deltaTime = time = 0f;
            frameCount = 0;
            timeScale = 1f;
        }
    }

    public enum UserAuthorization
    {
        Microphone = 2,
    }

    public static class Application
    {
        public static bool isEditor => false;

        public static bool runInBackground { get; set; }
        public static string loadedLevelName { get; internal set; }

        /// <summary>Swaps the scene at the end of the frame (see Player).</summary>
        public static void LoadLevel(string name) => Player.LoadLevel(name);
        /// <summary>
        /// This always answers true, whereas Unity reports whether the user has actually granted
        /// the permission.
        /// </summary>
        public static bool HasUserAuthorization(UserAuthorization mode) => true;

        /// <summary>Prints the call the page would receive.</summary>
        public static void ExternalCall(string functionName, params object[] args)
        {
            string[] parts = new string[args.Length];
            for (int i = 0; i < args.Length; i++)
            {
                parts[i] = Convert.ToString(args[i], CultureInfo.InvariantCulture);
            }
            Console.WriteLine("Application.ExternalCall " + functionName + "(" + string.Join(", ", parts) + ")");
        }

        /// <summary>
        /// This does nothing here, whereas Unity asks the user for the permission and gives back an
        /// operation to wait on.
        /// </summary>
        public static void RequestUserAuthorization(UserAuthorization mode)
        {
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine("Debug.Log " + message);
        public static void LogError(object message) => Console.WriteLine("Debug.LogError " + message);
    }

    public static class Handheld
    {
        public static void PlayFullScreenMovie(string path, Color bgColor) => Console.WriteLine("Handheld.PlayFullScreenMovie " + path);
    }

    public static class QualitySettings
    {
        internal const int DefaultLevel = 3;
        private static int level = DefaultLevel;

        public static string[] names => new string[] { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" };
        public static int GetQualityLevel() => level;
        public static void SetQualityLevel(int index) => level = Math.Max(0, Math.Min(index, names.Length - 1));
    }

    /// <summary>Kept in a text file: UNITY_PLAYERPREFS, else playerprefs.txt in the current directory; written on each Set.</summary>
    public static class PlayerPrefs
    {
        private static Dictionary<string, float> values;

        private static string FilePath => Environment.GetEnvironmentVariable("UNITY_PLAYERPREFS") is string p && p.Length > 0 ? p : "playerprefs.txt";

        // One line per key: key (URI-escaped) and value, tab-separated.
        private static Dictionary<string, float> Values
        {
            get
            {
                if (values == null)
                {
                    values = new Dictionary<string, float>();
                    foreach (string line in File.Exists(FilePath) ? File.ReadAllLines(FilePath) : new string[0])
                    {
                        string[] f = line.Split('\t');
                        float v;
                        if (f.Length == 2 && float.TryParse(f[1], NumberStyles.Float, CultureInfo.InvariantCulture, out v))
                        {
                            values[Uri.UnescapeDataString(f[0])] = v;
                        }
                    }
                }
                return values;
            }
        }

        internal static void Reset() => values = null;

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            float v;
            return Values.TryGetValue(key, out v) ? v : defaultValue;
        }

        public static void SetFloat(string key, float value)
        {
            Values[key] = value;
            StringBuilder s = new StringBuilder();
            foreach (KeyValuePair<string, float> kv in Values)
            {
                s.Append(Uri.EscapeDataString(kv.Key)).Append('\t').Append(kv.Value.ToString(CultureInfo.InvariantCulture)).Append('\n');
            }
            File.WriteAllText(FilePath, s.ToString());
        }
    }

    /// <summary>Serialize writes the value (writing stream) or reads the next one (reading stream), in order.</summary>
    public class BitStream
    {
        private readonly List<byte> output;
        private readonly byte[] input;
        private int position;

        /// <summary>A stream to write; ToArray gives the bytes written.</summary>
        public BitStream()
        {
            output = new List<byte>();
        }

        /// <summary>A stream that reads these bytes.</summary>
        public BitStream(byte[] data)
        {
            input = data;
        }

        public bool isReading => input != null;
        public bool isWriting => input == null;
        public byte[] ToArray() => output != null ? output.ToArray() : (byte[])input.Clone();

        // Writing appends the value's bytes; reading takes the next ones (an error past the end).
        private byte[] Io(byte[] bytes)
        {
            if (isWriting)
            {
                output.AddRange(bytes);
                return bytes;
            }
            if (position + bytes.Length > input.Length)
            {
                throw new InvalidOperationException("BitStream: read past the end of the data.");
            }
            position += bytes.Length;
            return input.AsSpan(position - bytes.Length, bytes.Length).ToArray();
        }

        public void Serialize(ref short value) => value = BitConverter.ToInt16(Io(BitConverter.GetBytes(value)), 0);
        public void Serialize(ref int value) => value = BitConverter.ToInt32(Io(BitConverter.GetBytes(value)), 0);
    }

    /// <summary>A real HTTP GET (one shared HttpClient, so http_proxy is honoured); a coroutine can yield it.</summary>
    public sealed class WWW : IDisposable
    {
        private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        private readonly CancellationTokenSource cancel = new CancellationTokenSource();
        private readonly string address;
        private volatile bool done;
        private byte[] data;
        private string failure;
        private Texture2D tex;
        private AudioClip clip;

        public WWW(string url)
        {
            address = url;
            Task.Run(async delegate
            {
                try
                {
                    using (HttpResponseMessage r = await client.GetAsync(url, cancel.Token))
                    {
                        data = await r.Content.ReadAsByteArrayAsync();
                        if (!r.IsSuccessStatusCode)
                        {
                            failure = (int)r.StatusCode + " " + r.ReasonPhrase;
                        }
                    }
                }
                catch (Exception e)
                {
                    failure = e.Message;
                }
                finally
                {
                    done = true;
                }
            });
        }

        public string url => address;
        public bool isDone => done;
        public string error => done ? failure : null;
        public byte[] bytes => done && data != null ? data : new byte[0];

        public string text
        {
            get
            {
                byte[] b = bytes;
                int skip = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(b, skip, b.Length - skip);
            }
        }

        /// <summary>A blank placeholder texture named after the URL.</summary>
        public Texture2D texture => tex ?? (tex = new Texture2D(8, 8) { name = address });

        /// <summary>A clip named after the URL; its samples come from the bytes when they are a WAV file, else it is empty.</summary>
        public AudioClip audioClip => clip ?? (clip = AudioClip.FromWav(address, bytes));

        public void Dispose() => cancel.Cancel();
    }
}
