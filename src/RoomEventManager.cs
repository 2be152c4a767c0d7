using System;

using UnityEngine;

using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Requests;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;

public class RoomEventManager
{
	private string command = "R.";
	public RoomEventManager()
	{
	}
	
    /// <summary>
    /// Called by the CustomExtensionManager when a custom SmartFox message is received
    /// </summary>
    /// <param name="cmd">Command name</param>
    /// <param name="param">Command parameters</param>
	public void OnExtensionResponse(string cmd, SFSObject param)
	{
	}

	public void JoinRoom(string roomName)
	{
        SFSObject param = new SFSObject();
		param.PutUtfString("r", roomName);
		SmartFox sfs = ConnectionManager.Instance.GetSFSClient;
		if (!sfs.IsConnected)
		{
			ConnectionManager.Instance.Reset();
			return;
		}
		sfs.MySelf.Properties["("] = Environment.TickCount & int.MaxValue;
        sfs.Send(new ExtensionRequest(this.command + "A", param));
	}
}
