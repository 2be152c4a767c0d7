using System;
using System.Collections.Generic;
using System.Collections;

using UnityEngine;

using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Requests;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;

using NSpeex;

public class ChatEventManager
{
	private string command = "D.";
	public ChatEventManager()
	{
	}
	
	public void OnExtensionResponse(string cmd, SFSObject param)
	{
		switch (cmd)
		{
		// RECEIVE GROUP MESSAGE
		case "D":	AddGroupMessage(param); break;
		// REMOVE USER FROM GROUP CHAT
		case "G": RemoveGroupMember(param); break;
		// ADD GROUP CHAT
		case "A": AddGroupChat(param); break;
		// NEW PRIVATE MESSAGE RECEIVED
		case "F": AddPrivateMessage(param); break;
		case "E":
			if (param.ContainsKey("O"))
			{
				AddPublicMessage(param.GetUtfString("O"), param.GetUtfString("M"));
			}
			else
			{
				AddPublicMessage(null, param.GetUtfString("M"));
			}
			break;
		case "B": AddGroupMember(param); break;
		default: break;
		}
	}
	
    /// <summary>
    /// Add a group message to the chat box
    /// </summary>
    /// <param name="param">Group ids, author and message content</param>
	private void AddGroupMessage(SFSObject param)
	{
		try
		{
			long high = param.GetLong("G");
			long low = param.GetLong("J");
			ChatManager.Instance.AddGroupMessage(high, low, param.GetUtfString("O"), param.GetUtfString("M"));
		}
		catch (Exception e)
		{
			Debug.Log("AddGroupMessage " + e);
		}
	}
	
    /// <summary>
    /// Remove a user from a group chat
    /// </summary>
    /// <param name="param">Group ids and the user to remove</param>
    private void RemoveGroupMember(SFSObject param)
	{
		try
		{
			long high = param.GetLong("G");
			long low = param.GetLong("J");
			ChatManager.Instance.RemoveGroupMember(high, low, param.GetUtfString("q"));
		}
		catch (Exception e)
		{
			Debug.Log("RemoveGroupMember " + e);
		}
	}
		
    /// <summary>
    /// Add a new group chat
    /// </summary>
    /// <param name="param">Group ids, users, message content and author</param>
    private void AddGroupChat(SFSObject param)
	{
		try
		{
			long high = param.GetLong("G");
			long low = param.GetLong("J");
			string[] users = param.GetUtfStringArray("T");
			string msg = param.GetUtfString("M");
			string from = param.GetUtfString("O");
			ChatManager.Instance.AddGroupChat(high, low, users, msg, from);
		}
		catch (Exception e)
		{
			Debug.Log("AddGroupChat " + e);
		}
	}
	
    /// <summary>
    /// Add a new member to a group chat
    /// </summary>
    /// <param name="param">Group ids, the new user and the user who added him</param>
    private void AddGroupMember(SFSObject param)
	{
		try
		{
			long high = param.GetLong("G");
			long low = param.GetLong("J");
			string newUser = param.GetUtfString("n");
			string user = param.GetUtfString("p");
			ChatManager.Instance.AddNewGroupMember(high, low, newUser, user);
		}
		catch (Exception e)
		{
			Debug.Log("AddGroupMember " + e);
		}
	}
	
    /// <summary>
    /// Add a private message to the chat box
    /// </summary>
    /// <param name="param">Message content and author or recipient</param>
    private void AddPrivateMessage(SFSObject param)
	{
		try
		{
          	string msg = param.GetUtfString("M");
			if (param.ContainsKey("O"))
			{
				ChatManager.Instance.AddPrivateMessageFrom(param.GetUtfString("O"), msg);
			}
			else
			{
				ChatManager.Instance.AddPrivateMessageTo(param.GetUtfString("p"), msg);
			}
		}
		catch (Exception e)
		{
			Debug.Log("AddPrivateMessage " + e);
		}
	}

	private void AddPublicMessage(string sender, string msg)
	{
		ChatManager.Instance.AddPublicMessage(sender, msg);
	}

	/// <summary>
    /// Send a message to everybody in a room
    /// </summary>
    /// <param name="msg">Message content</param>
    public void SendPublicMessage(string msg)
	{
        SFSObject param = new SFSObject();
        param.PutUtfString("M", msg);
		SmartFox sfs = ConnectionManager.Instance.GetSFSClient;
		if (!sfs.IsConnected)
		{
			ConnectionManager.Instance.Reset();
			return;
		}
		sfs.MySelf.Properties["("] = Environment.TickCount & int.MaxValue;
        sfs.Send(new ExtensionRequest(this.command + "E", param));
    }
	
	/// <summary>
    /// Send a message to specific user in a room
    /// </summary>
    /// <param name="msg">Message content</param>
    /// <param name="dest">Destination user name</param>
    public void SendPrivateMessage(string msg, string dest)
	{
        SFSObject param = new SFSObject();
        param.PutUtfString("M", msg);
		param.PutUtfString("p", dest);
		SmartFox sfs = ConnectionManager.Instance.GetSFSClient;
		if (!sfs.IsConnected)
		{
			ConnectionManager.Instance.Reset();
			return;
		}
		sfs.MySelf.Properties["("] = Environment.TickCount & int.MaxValue;
        sfs.Send(new ExtensionRequest(this.command + "F", param));
    }
	
	/// <summary>
    /// Send a message to group
    /// </summary>
    /// <param name="high">High part of the group id</param>
    /// <param name="low">Low part of the group id</param>
    /// <param name="msg">Message content</param>
    public void SendGroupMessage(long high, long low, string msg)
	{
        SFSObject param = new SFSObject();
		param.PutLong("G", high);
		param.PutLong("J", low);
        param.PutUtfString("M", msg);
		SmartFox sfs = ConnectionManager.Instance.GetSFSClient;
		if (!sfs.IsConnected)
		{
			ConnectionManager.Instance.Reset();
			return;
		}
		sfs.MySelf.Properties["("] = Environment.TickCount & int.MaxValue;
        sfs.Send(new ExtensionRequest(this.command + "D", param));
    }
	
	public void QuitGroupChat(long high, long low)
	{
		SFSObject param = new SFSObject();
		param.PutLong("G", high);
		param.PutLong("J", low);
		SmartFox sfs = ConnectionManager.Instance.GetSFSClient;
		if (!sfs.IsConnected)
		{
			ConnectionManager.Instance.Reset();
			return;
		}
		sfs.MySelf.Properties["("] = Environment.TickCount & int.MaxValue;
		sfs.Send(new ExtensionRequest(command + "G", param));
	}
	
	/// <summary>
    /// Add a user to a chat
    /// </summary>
    /// <param name="chat">The chat to extend</param>
    /// <param name="newUser">Name of the user to add</param>
    public void AddGroupMember(GroupChat chat, string newUser)
	{
        SFSObject param = new SFSObject();
		param.PutUtfString("n", newUser);
		if (!chat.Is(0, 0))
		{
			param.PutLong("G", chat.High);
			param.PutLong("J", chat.Low);
			param.PutUtfStringArray("T", chat.Users());
		}
		else
		{
			param.PutUtfString("p", chat.Users()[0]);
		}
		SmartFox sfs = ConnectionManager.Instance.GetSFSClient;
		if (!sfs.IsConnected)
		{
			ConnectionManager.Instance.Reset();
			return;
		}
		sfs.MySelf.Properties["("] = Environment.TickCount & int.MaxValue;
        sfs.Send(new ExtensionRequest(this.command + "B", param));
    }
	
	/// <summary>
    /// Create a new group chat
    /// </summary>
    /// <param name="data">Names of the users in the group</param>
    public void CreateNewChatGroup(ICollection data)
	{
		string[] users = new String[data.Count];
		data.CopyTo(users, 0);
        SFSObject param = new SFSObject();
		param.PutUtfStringArray("T", users);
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
