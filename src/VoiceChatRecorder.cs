/*
 * The persistent singleton on the VoiceChat object: records the chosen microphone and, while
 * transmitting, hands out each sample (SampleSize values of recorded sound) compressed as the
 * settings say, as a VoiceChatPacket through NewSample; its level drives the own avatar's meter.
 */
using UnityEngine;
using System;

/// <summary>
/// Captures one microphone into a one-second looping clip and, each frame, cuts the newly recorded
/// audio into SampleSize pieces. StartRecording must run before Update does anything. Transmit
/// decides whether the pieces are sent or only skipped over.
/// </summary>
public class VoiceChatRecorder : MonoBehaviour
{
    public event Action<VoiceChatPacket> NewSample;

    /// <summary>
    /// The first instance to wake keeps this slot; any later one destroys its own GameObject.
    /// </summary>
    private static VoiceChatRecorder myInstance;
    private string device;
    private int networkId;
    private bool transmit;
    private AudioClip clip;
    private int readPosition;

    private void Awake()
    {
        if (myInstance == null)
        {
            myInstance = this;
        }
        else
        {
            Destroy(gameObject);
            // Returning here keeps the duplicate from being marked to survive scene loads.
            return;
        }
        DontDestroyOnLoad(this);
    }

    public static VoiceChatRecorder Instance
    {
        get { return myInstance; }
    }

    public string[] AvailableDevices
    {
        get { return Microphone.devices; }
    }

    public string Device
    {
        get { return device; }
        set { device = value; }
    }

    public int NetworkId
    {
        get { return networkId; }
        set { networkId = value; }
    }

    public bool Transmit
    {
        get { return transmit; }
        set
        {
            transmit = value;
            if (!transmit)
            {
                // Turning transmission off passes -1 as the own avatar's level, in place of the
                // measured level that Update passes while transmitting.
                VoiceChatPlayer.ShowLevel(MyAvatar, -1);
            }
        }
    }

    public void StartRecording()
    {
        // A null device picks the default microphone. The clip loops over one second, so it holds
        // Frequency values (16000 with the default preset), and the read position restarts along
        // with it.
        clip = Microphone.Start(device, true, 1, VoiceChatSettings.Instance.Frequency);
        readPosition = 0;
    }

    public void StopRecording()
    {
        Microphone.End(device);
        // Clearing the clip makes Update return at once.
        clip = null;
    }

    private GameObject MyAvatar
    {
        get
        {
            ConnectionManager cm = ConnectionManager.Instance;
            // Null when there is no connection manager or avatar manager yet.
            return cm != null && cm.GetAvatarManager != null ? cm.GetAvatarManager.Avatar : null;
        }
    }

    // Hands out each whole sample recorded since the last frame.
    private void Update()
    {
        if (clip == null)
        {
            return;
        }
        int size = VoiceChatSettings.Instance.SampleSize;
        int position = Microphone.GetPosition(device);
        // One pooled buffer is refilled for every sample in the loop and returned once after it.
        float[] sample = VoiceChatFloatPool.Instance.Get();
        // Counts the values recorded ahead of readPosition around the ring. With 16000 values,
        // readPosition 15800 and position 600: (600 - 15800 + 16000) % 16000 = 800, so one
        // 640-value sample is taken and readPosition becomes 440. That leaves 160, too few for
        // another sample.
        while ((position - readPosition + clip.samples) % clip.samples >= size)
        {
            // Audio is read even when not transmitting, so readPosition keeps pace with the
            // microphone and no backlog goes out when Transmit turns on.
            clip.GetData(sample, readPosition);
            readPosition = (readPosition + size) % clip.samples;
            if (transmit)
            {
                VoiceChatPacket packet = VoiceChatCodec.Compress(sample);
                packet.NetworkId = networkId;
                if (NewSample != null)
                {
                    NewSample(packet);
                }
                // Handlers of NewSample must be done with packet.Data when they return, since the
                // array goes back to the byte pool here.
                VoiceChatBytePool.Instance.Return(packet.Data);
                VoiceChatPlayer.ShowLevel(MyAvatar, VoiceChatPlayer.Level(sample, size));
            }
        }
        VoiceChatFloatPool.Instance.Return(sample);
    }
}
