/*
 * Sends and receives voice-chat traffic on the "M." channel. Outgoing calls enable or disable
 * another user's microphone by id, stream encoded audio packets, and announce whether the local
 * microphone is active. Each outgoing call checks the connection first; if it is down, the call
 * resets the connection manager and gives up. Otherwise it stamps the "(" property so the
 * keep-alive timer stays quiet. Incoming "C" carries audio and incoming "D" carries a microphone
 * state. Both drop messages from the local user and find the sender's avatar GameObject through
 * its "GO" property.
 */
using System;

using UnityEngine;

using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Requests;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Util;

using NSpeex;

public class MicroEventManager
{
	private string command = "M.";
	public MicroEventManager()
	{
	}

    /// <summary>
    /// Called by the CustomExtensionManager when a custom SmartFox message is received
    /// </summary>
    /// <param name="cmd">Command name</param>
    /// <param name="param">Command parameters</param>
	public void OnExtensionResponse(string cmd, SFSObject param)
	{
		switch (cmd)
		{
		case "C": PlayVoiceChat(param); break;
		case "D": ChangeMicroPicto(param); break;
		default: break;
		}
    }

    /// <summary>
    /// Enable a user's microphone
    /// </summary>
    public void EnableMicroFor(User u)
    {
		SFSObject param = new SFSObject();
		// The server gets only the numeric user id under "U"; the same key carries the sender id
		// in incoming messages.
		param.PutInt("U", u.Id);
		SmartFox sfs = ConnectionManager.Instance.GetSFSClient;
		if (!sfs.IsConnected)
		{
			ConnectionManager.Instance.Reset();
			return;
		}
        sfs.MySelf.Properties["("] = Environment.TickCount & int.MaxValue;
        sfs.Send(new ExtensionRequest(command + "A", param));
    }

    /// <summary>
    /// Disable a user's microphone
    /// </summary>
    public void DisableMicroFor(User u)
    {
        SFSObject param = new SFSObject();
		param.PutInt("U", u.Id);
		SmartFox sfs = ConnectionManager.Instance.GetSFSClient;
		if (!sfs.IsConnected)
		{
			ConnectionManager.Instance.Reset();
			return;
		}
        sfs.MySelf.Properties["("] = Environment.TickCount & int.MaxValue;
        sfs.Send(new ExtensionRequest(command + "B", param));
    }

	public void SendAudio(VoiceChatPacket packet)
	{
        SFSObject param = new SFSObject();
		// Compression mode, length and bytes travel under "F", "k" and "M", the same keys
		// PlayVoiceChat reads back.
		param.PutByte("F", (byte)packet.Compression);
		param.PutInt("k", packet.Length);
		// Only the first Length bytes of Data are copied, so the sent array matches the count in
		// "k"; for example, a 320-byte buffer with Length 38 sends 38 bytes.
		byte[] data = new byte[packet.Length];
		Array.Copy(packet.Data, 0, data, 0, packet.Length);
		param.PutByteArray("M", new ByteArray(data));
		SmartFox sfs = ConnectionManager.Instance.GetSFSClient;
		if (!sfs.IsConnected)
		{
			ConnectionManager.Instance.Reset();
			return;
		}
        sfs.MySelf.Properties["("] = Environment.TickCount & int.MaxValue;
        sfs.Send(new ExtensionRequest(command + "C", param));
	}

    /// <summary>
    /// Play a voice chat sample received from a remote user
    /// </summary>
    /// <param name="parts">Params content</param>
    private void PlayVoiceChat(SFSObject parts)
	{
		// Ignore packets sent by myself.
		int fromId = parts.GetInt("U");
		// Packets carrying the local user's id are skipped, so a client never plays its own voice.
		if (fromId == ConnectionManager.Instance.GetSFSClient.MySelf.Id) return;

		VoiceChatPacket packet = new VoiceChatPacket();
		packet.Length = parts.GetInt("k");
		packet.NetworkId = fromId;
		packet.Compression = (VoiceChatCompression)parts.GetByte("F");
		packet.Data = parts.GetByteArray("M").Bytes;
		// The sender is looked up in the last joined room; an unknown id, a missing or null "GO"
		// property, or an avatar without a VoiceChatPlayer ends the method silently.
		User sender = ConnectionManager.Instance.GetSFSClient.LastJoinedRoom.GetUserById(packet.NetworkId);
		if (sender == null) return;
        object playerGo;
		if (!sender.Properties.TryGetValue("GO", out playerGo) || playerGo == null) return;
		GameObject playerInGame = (GameObject)playerGo;
        VoiceChatPlayer vcp = playerInGame.GetComponent<VoiceChatPlayer>();
        if (vcp == null) return;
		vcp.OnNewSample(packet);
	}

    /// <summary>
    /// Change state of remote microphone logo
    /// </summary>
    /// <param name="parts">parameter encapsulated</param>
    private void ChangeMicroPicto(SFSObject parts)
	{
		try
		{
			SmartFox sfs = ConnectionManager.Instance.GetSFSClient;
			int userId = parts.GetInt("U");
			if (userId == sfs.MySelf.Id) return;
			User other = sfs.LastJoinedRoom.GetUserById(userId);
            object go;
			// Unlike PlayVoiceChat, a null user lookup or a missing component here throws, and the
			// exception is caught below and logged, so one bad message cannot break the dispatch.
			if (!other.Properties.TryGetValue("GO", out go)) return;
            GameObject gameObj = (GameObject)go;
			if (gameObj != null)
			{
				bool microEnabled = parts.GetBool("m");
				gameObj.GetComponent<AnimateRemoteAvatar>().ToggleMicro(microEnabled);
			}
		}
		catch (Exception e)
		{
			Debug.Log("ChangeMicroPicto " + e);
		}
    }
	
	/// <summary>
    /// Tell the other users to change the state of my microphone logo
    /// </summary>
    /// <param name="val">Whether the microphone is active</param>
	public void ActiveRemoteMicroPicto(bool val)
	{
		SFSObject param = new SFSObject();
		param.PutBool("m", val);
		SmartFox sfs = ConnectionManager.Instance.GetSFSClient;
		if (!sfs.IsConnected)
		{
			ConnectionManager.Instance.Reset();
			return;
		}
        sfs.MySelf.Properties["("] = Environment.TickCount & int.MaxValue;
        sfs.Send(new ExtensionRequest(command + "D", param));
	}
}
