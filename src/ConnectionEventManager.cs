/*
 * Handles login replies on the "C." channel: reply "A" is a registered login carrying a sex byte
 * and an authorization level, and reply "B" is a guest login. Both paths store the sex, the level
 * and a masked tick-count stamp in the local user's properties. The guest path also destroys the
 * VoiceChat object, and the registered path first asks for microphone permission.
 */
using System;

using UnityEngine;

using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Requests;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;

public class ConnectionEventManager
{
	public ConnectionEventManager()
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
		// REGISTERED USER LOGIN
		case "A": RegisteredUserLogin(param.GetByte("S"), (AuthorizationLevel)param.GetByte("i"), param.GetUtfString("|")); break;
		// GUEST LOGIN
		case "B": GuestLogin(param.GetByte("S"), param.GetUtfString("|")); break;
		default: break;
		}
	}
	
    private void GuestLogin(byte sex, string hash)
    {
		SmartFox sfs = ConnectionManager.Instance.GetSFSClient;
		User me = sfs.MySelf;
		// The "(" stamp records when this client last contacted the server;
		// UserEventManager.StayAlive reads it to decide whether a keep-alive is due.
		me.Properties["("] = Environment.TickCount & int.MaxValue;
		me.Properties["S"] = sex;
		me.Properties["i"] = AuthorizationLevel.GUEST;

		// Guests have no voice chat
		GameObject go = GameObject.Find("VoiceChat");
		if (go != null)
		{
			UnityEngine.Object.DestroyImmediate(go);
		}
    }

    private void RegisteredUserLogin(byte sex, AuthorizationLevel level, string hash)
    {
		if(!Application.HasUserAuthorization(UserAuthorization.Microphone))
		{
			Application.RequestUserAuthorization(UserAuthorization.Microphone);
		}
		SmartFox sfs = ConnectionManager.Instance.GetSFSClient;
		User me = sfs.MySelf;
		me.Properties["("] = Environment.TickCount & int.MaxValue;
		me.Properties["S"] = sex;
		me.Properties["i"] = level;
    }
}
