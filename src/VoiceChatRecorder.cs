/*
 * The persistent singleton on the VoiceChat object: records the chosen microphone and, while
 * transmitting, hands out each sample as a VoiceChatPacket through NewSample.
 */
using UnityEngine;
using System;

public class VoiceChatRecorder : MonoBehaviour
{
    public event Action<VoiceChatPacket> NewSample;

    private static VoiceChatRecorder myInstance;
    private string device;
    private int networkId;
    private bool transmit;
    private AudioClip clip;

    private void Awake()
    {
        if (myInstance == null)
        {
            myInstance = this;
        }
        else
        {
            Destroy(gameObject);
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
        set { transmit = value; }
    }

    public void StartRecording()
    {
        clip = Microphone.Start(device, true, 1, VoiceChatSettings.Instance.Frequency);
    }

    public void StopRecording()
    {
        Microphone.End(device);
        clip = null;
    }
}
