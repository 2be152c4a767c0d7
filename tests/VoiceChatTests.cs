// Voice chat. The microphone's sound sent while transmitting, played on the speaker's
// avatar, the codecs and the packets on a BitStream.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using Sfs2X.Util;
using UnityEngine;
using Xunit;

public class VoiceChatTests
{
    // One second of a 310 Hz tone at 16 kHz (no two following samples of 640 alike).
    private static float[] Tone(float amplitude, int count = 16000)
    {
        // Sample i is amplitude × sin(2π·310·i/16000). For example i = 0 gives 0, and with
        // amplitude 0.5 the peaks come close to ±0.5.
        return Enumerable.Range(0, count).Select(i => amplitude * (float)Math.Sin(2 * Math.PI * 310 * i / 16000)).ToArray();
    }

    private static float Peak(VoiceChatPacket packet)
    {
        // Decodes one packet into a 640-sample buffer. The peak is taken only over the count that
        // Decompress reports, not the whole buffer.
        float[] sound = new float[640];
        return sound.Take(VoiceChatCodec.Decompress(packet, sound)).Max(Math.Abs);
    }

    /// <summary>
    /// Builds an SFSObject from name/value pairs. Bools stay bools and every other value is
    /// converted to a float, so 2 and 0 go out as floats. An odd number of arguments makes pairs[i
    /// + 1] throw.
    /// </summary>
    private static SFSObject Floats(params object[] pairs)
    {
        SFSObject o = new SFSObject();
        for (int i = 0; i < pairs.Length; i += 2)
        {
            if (pairs[i + 1] is bool)
            {
                o.PutBool((string)pairs[i], (bool)pairs[i + 1]);
            }
            else
            {
                o.PutFloat((string)pairs[i], Convert.ToSingle(pairs[i + 1]));
            }
        }
        return o;
    }

    [Fact]
    public void MicrophoneGoesOutOnceWhileTransmittingAfterASecondLogin()
    {
        string wav = Path.GetTempFileName();
        using (MemoryStream data = new MemoryStream())
        using (BinaryWriter w = new BinaryWriter(data))
        {
            // Each float becomes a 16-bit sample f × 32767, so 0.5 gives 16383.
            short[] pcm = Tone(0.5f).Select(f => (short)(f * 32767)).ToArray();
            // Writes a mono 16-bit PCM WAV header. The RIFF size is 36 + data bytes, the byte rate
            // is 32000 = 16000 Hz × 2 bytes, and the block align is 2.
            w.Write("RIFF".ToCharArray()); w.Write(36 + pcm.Length * 2); w.Write("WAVEfmt ".ToCharArray());
            w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(16000); w.Write(32000); w.Write((short)2); w.Write((short)16);
            w.Write("data".ToCharArray()); w.Write(pcm.Length * 2);
            pcm.ToList().ForEach(w.Write);
            File.WriteAllBytes(wav, data.ToArray());
        }
        // The microphone reads from this file through UNITY_MIC_WAV. The finally block clears the
        // variable and deletes the file even if the test fails.
        Environment.SetEnvironmentVariable("UNITY_MIC_WAV", wav);
        try
        {
            using (Game game = new Game())
            {
                game.Login("guide", "guide");
                game.EnterWorld();
                // The session is closed and opened again before recording, so the test covers the
                // microphone after a second login. The meter is the first SoundVolume under the
                // new avatar.
                game.Run("press b", "wait 2", "press OK");
                game.Login("guide", "guide");
                SoundVolume meter = game.EnterWorld().GetComponentsInChildren<SoundVolume>()[0];
                SmartFox other = game.Other("visiteur", "visiteur");
                List<SFSObject> sent = new List<SFSObject>();
                other.AddEventListener(SFSEvent.EXTENSION_RESPONSE, e => { if ((string)e.Params["cmd"] == "M.C") sent.Add((SFSObject)e.Params["params"]); });

                // Without Transmit, nothing may reach the other user even after a long wait.
                game.Run("wait 10");
                other.ProcessEvents();
                Assert.Empty(sent);
                VoiceChatRecorder.Instance.Transmit = true;
                // At least 12 "M.C" messages must arrive within 2000. The meter is on while
                // transmitting and off again once Transmit is false.
                Assert.True(game.Until(() => { other.ProcessEvents(); return sent.Count >= 12; }, 2000));
                Assert.True(meter.enabled);
                VoiceChatRecorder.Instance.Transmit = false;
                Assert.False(meter.enabled);

                List<byte[]> bytes = sent.Select(p => p.GetByteArray("M").Bytes).ToList();
                // No two consecutive 640-sample blocks of the tone are alike, so identical
                // payloads in a row would mean one block was sent twice.
                for (int i = 1; i < bytes.Count; i++)
                {
                    Assert.False(bytes[i].SequenceEqual(bytes[i - 1]), "sample " + i + " sent twice");
                }
                foreach (SFSObject p in sent)
                {
                    // Rebuilds the packet from the message: "F" is the compression byte, "k" the
                    // length and "M" the data.
                    VoiceChatPacket packet = new VoiceChatPacket { Compression = (VoiceChatCompression)p.GetByte("F"), Length = p.GetInt("k"), Data = p.GetByteArray("M").Bytes };
                    Assert.Equal(VoiceChatCompression.AlawZlib, packet.Compression);
                    // Each decoded block must peak within 0.48–0.52 of the tone's 0.5 amplitude.
                    Assert.InRange(Peak(packet), 0.48f, 0.52f);
                }

                // Messages still in flight after transmitting stops are drained and discarded. A
                // further wait must then bring none.
                game.Run("wait 5");
                Thread.Sleep(300);
                other.ProcessEvents();
                sent.Clear();
                game.Run("wait 20");
                other.ProcessEvents();
                Assert.Empty(sent);
                other.Disconnect();
            }
        }
        finally
        {
            Environment.SetEnvironmentVariable("UNITY_MIC_WAV", null);
            File.Delete(wav);
        }
    }

    [Fact]
    public void SpeakerIsHeardOnItsAvatarWithOpenIconAndMeter()
    {
        using (Game game = new Game())
        {
            game.Login("visiteur", "visiteur");
            game.EnterWorld();
            SmartFox speaker = game.Other("orateur", "orateur");
            SmartFox admin = game.Other("admin", "admin");
            // The speaker sends "V.J" with the Floats values and this client's user id under "U".
            // Its avatar, Avatarorateur, is looked up below.
            SFSObject spawn = Floats("X", 2, "Y", Scenes.GroundHeight, "Z", 2, "A", 0, "B", 0, "C", 0, "V", 0, "R", 0, "m", false);
            spawn.PutInt("U", ConnectionManager.Instance.GetSFSClient.MySelf.Id);
            speaker.Send(new ExtensionRequest("V.J", spawn));
            SFSObject floor = new SFSObject();
            floor.PutInt("U", speaker.MySelf.Id);
            // The admin sends "M.A" with the speaker's id under "U", after which the muted
            // microphone icon appears.
            admin.Send(new ExtensionRequest("M.A", floor));
            Assert.True(game.UntilScreen("micro=muteMicro"), game.Screen);
            // "M.D" with m set to true switches the icon to the opened microphone.
            speaker.Send(new ExtensionRequest("M.D", Floats("m", true)));
            Assert.True(game.UntilScreen("micro=openedMicro"), game.Screen);

            float[] tone = Tone(0.5f);
            // Sends ten 640-sample blocks, 0.4 s of the 16 kHz tone, as "M.C". Data is cut to
            // Length before it goes out.
            for (int i = 0; i < 10; i++)
            {
                VoiceChatPacket packet = VoiceChatCodec.Compress(tone.Skip(i * 640).Take(640).ToArray());
                SFSObject p = new SFSObject();
                p.PutByte("F", (byte)packet.Compression);
                p.PutInt("k", packet.Length);
                p.PutByteArray("M", new ByteArray(packet.Data.Take(packet.Length).ToArray()));
                speaker.Send(new ExtensionRequest("M.C", p));
            }
            AudioSource source = GameObject.Find("Avatarorateur").GetComponent<AudioSource>();
            SoundVolume meter = source.GetComponentsInChildren<SoundVolume>()[0];
            Assert.True(game.Until(() => source.isPlaying), game.Screen);
            // The clip playing on the speaker's avatar must hold the tone, with its peak in
            // 0.48–0.52.
            float[] played = new float[source.clip.samples];
            source.clip.GetData(played, 0);
            Assert.InRange(played.Max(), 0.48f, 0.52f);
            Assert.True(meter.enabled);
            game.Run("wait 2");
            // After the wait, the meter's forward axis must point at the main camera, within 0.01
            // of the unit direction.
            Vector3 toCamera = (Camera.main.transform.position - meter.transform.position).normalized;
            Assert.True(Vector3.Distance(toCamera, meter.transform.forward) < 0.01f, "the meter does not face the camera");

            // "M.D" with m set to false mutes the speaker: the icon returns to muteMicro, and both
            // playback and the meter stop.
            speaker.Send(new ExtensionRequest("M.D", Floats("m", false)));
            Assert.True(game.UntilScreen("micro=muteMicro"), game.Screen);
            Assert.True(game.Until(() => !source.isPlaying && !meter.enabled), game.Screen);
            speaker.Disconnect();
            admin.Disconnect();
        }
    }

    [Theory]
    [InlineData(VoiceChatPreset.Alaw_16k, VoiceChatCompression.Alaw)]
    [InlineData(VoiceChatPreset.Alaw_Zlib_16k, VoiceChatCompression.AlawZlib)]
    public void EachCompressionRoundTripsASample(VoiceChatPreset preset, VoiceChatCompression kind)
    {
        // The preset is a shared singleton value. The finally block restores Alaw_Zlib_16k, which
        // the other tests expect.
        VoiceChatSettings.Instance.Preset = preset;
        try
        {
            float[] tone = Tone(0.5f, 640);
            VoiceChatPacket packet = VoiceChatCodec.Compress(tone);
            Assert.Equal(kind, packet.Compression);
            float[] back = new float[640];
            // All 640 samples come back, each within 0.01 of the input.
            Assert.Equal(640, VoiceChatCodec.Decompress(packet, back));
            Assert.All(Enumerable.Range(0, 640), i => Assert.InRange(back[i] - tone[i], -0.01f, 0.01f));
            if (kind == VoiceChatCompression.AlawZlib)
            {
                // A-law uses one byte per sample, so a Length under 640 shows that zlib shrank the
                // block.
                Assert.True(packet.Length < 640);
                // Noise that zlib cannot shrink goes as plain A-law.
                Random random = new Random(1);
                float[] noise = Enumerable.Range(0, 640).Select(i => (float)random.NextDouble() * 2 - 1).ToArray();
                packet = VoiceChatCodec.Compress(noise);
                Assert.Equal(VoiceChatCompression.Alaw, packet.Compression);
                Assert.Equal(640, VoiceChatCodec.Decompress(packet, back));
                // The tolerance is wider here because the noise reaches large amplitudes, where
                // A-law steps are coarser.
                Assert.All(Enumerable.Range(0, 640), i => Assert.InRange(back[i] - noise[i], -0.02f, 0.02f));
            }
        }
        finally
        {
            VoiceChatSettings.Instance.Preset = VoiceChatPreset.Alaw_Zlib_16k;
        }
    }

    [Theory]
    [InlineData(6)]
    [InlineData(5)]
    public void PacketOnABitStreamReadsBackTheSame(int length)
    {
        // With length 6 all six bytes count, while with 5 the last byte lies past Length. Only the
        // first Length bytes are compared, so bytes past Length do not have to survive the round
        // trip.
        VoiceChatPacket packet = new VoiceChatPacket { Compression = VoiceChatCompression.AlawZlib, Length = length, Data = new byte[] { 1, 2, 3, 4, 5, 6 } };
        BitStream output = new BitStream();
        output.WritePacket(packet);
        VoiceChatPacket back = new BitStream(output.ToArray()).ReadPacket();
        Assert.Equal(VoiceChatCompression.AlawZlib, back.Compression);
        Assert.Equal(length, back.Length);
        Assert.Equal(packet.Data.Take(length), back.Data.Take(length));
    }
}
