/*
 * Routes every incoming extension response to one of eight per-channel managers and gives the rest
 * of the client one object through which to send requests on those channels. The constructor
 * creates all eight managers. Because UserEventManager starts its ping and keep-alive timers when
 * built, creating this object starts that background traffic, and Dispose is what stops it.
 * Incoming command names have the form "prefix.command": the prefix picks the manager and the
 * remainder is passed on. The remaining public members forward unchanged to the manager that owns
 * the channel.
 */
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

public class CustomExtensionManager : IDisposable
{
	/// <summary>
	/// One manager per channel prefix; each is created once in the constructor and lives as long as
	/// this object.
	/// </summary>
	private ConnectionEventManager cev;
	private AvatarEventManager aem;
	private UserEventManager uem;
	private AdminCommandEventManager acem;
	private ChatEventManager cem;
	private MicroEventManager mem;
	private VisitEventManager vem;
	private RoomEventManager rem;
    /// <summary>
    /// Instanciates the event managers
    /// </summary>
	public CustomExtensionManager()
	{	
		cev = new ConnectionEventManager();
		aem = new AvatarEventManager();
		uem = new UserEventManager();
		acem = new AdminCommandEventManager();
		cem = new ChatEventManager();
		mem = new MicroEventManager();
		vem = new VisitEventManager();
		rem = new RoomEventManager();
	}

    /// <summary>
    /// Called by SmartFox when a custom message is received
    /// </summary>
    /// <param name="evt"> Event containing extension infos</param>
	public void OnExtensionResponse(BaseEvent evt)
	{
		// evt.Params["cmd"] holds the full command name, for example "D.F" for an incoming private
		// message.
		string packetId = (string)evt.Params["cmd"];
		string[] splitPacketId = packetId.Split('.');
		// A name with no dot yields a single part and is dropped. Only the first two parts are
		// used, so "D.F.x" would still route to prefix "D" with command "F".
		if (splitPacketId.Length < 2) return;
        // Prefixes map to managers: "A" admin, "V" avatar, "D" chat, "C" connection, "U" user, "M"
        // microphone, "P" visit and "R" room; any other prefix is ignored. The params object is
        // cast to SFSObject before it is passed on.
        switch (splitPacketId[0])
		{
		case "A": acem.OnExtensionResponse(splitPacketId[1], (SFSObject)evt.Params["params"]); break;
		case "V": aem.OnExtensionResponse(splitPacketId[1], (SFSObject)evt.Params["params"]); break;
		case "D": if (cem != null) cem.OnExtensionResponse(splitPacketId[1], (SFSObject)evt.Params["params"]); break;
		case "C": cev.OnExtensionResponse(splitPacketId[1], (SFSObject)evt.Params["params"]); break;
		case "U": uem.OnExtensionResponse(splitPacketId[1], (SFSObject)evt.Params["params"]); break;
		case "M": if (mem != null) mem.OnExtensionResponse(splitPacketId[1], (SFSObject)evt.Params["params"]); break;
		case "P": if (vem != null) vem.OnExtensionResponse(splitPacketId[1], (SFSObject)evt.Params["params"]); break;
		case "R": if (rem != null) rem.OnExtensionResponse(splitPacketId[1], (SFSObject)evt.Params["params"]); break;
		default:
            break;	
        }
    }

	/// <summary>
	/// Returns whatever the admin manager reports for the command.
	/// </summary>
	public bool SendAdminCommand(string command)
	{
		return acem.SendAdminCommand(command);
	}

	/// <summary>
    /// Send a message to everybody in a room
    /// </summary>
    /// <param name="msg">Message content</param>
    public void SendPublicMessage(string msg)
	{
		cem.SendPublicMessage(msg);
    }
	
    public void SendPosition(Vector3 position, Quaternion rotation, string anim)
	{
		aem.BroadcastPosition(position, rotation, anim);
    }
	
	public void KickUser(User user)
	{
		acem.KickUser(user);
	}
	
	public void GatherEveryone()
	{
		acem.GatherEveryone();
	}
	
	/// <summary>
	/// Last measured round trip in milliseconds from the user manager, capped at short.MaxValue; it
	/// stays zero until the first ping reply arrives.
	/// </summary>
	public short GetPing
	{
		get { return uem.GetPing; }
	}
	
	/// <summary>
	/// The movement methods below pass straight through to the avatar manager; the overloads differ
	/// only in which position, orientation and float values they carry.
	/// </summary>
	public void SendMovement(float movement, float rotation)
		{ aem.SendMovementRotation(movement, rotation); }
	public void SendMovement(float movement, float rotation, Vector3 pos, Quaternion orient)
		{ aem.SendMovementRotation(movement, rotation, pos, orient); }
	public void GetRemoteAvatars(Vector3 position, Quaternion rotation, float move, float rot)
		{ aem.GetRemoteAvatars(position, rotation, move, rot); }
	public void SendPrivateMessage(string msg, string dest)
		{ cem.SendPrivateMessage(msg, dest); }
	public void SendGroupMessage(long high, long low, string msg)
		{ cem.SendGroupMessage(high, low, msg); }
	public void QuitGroupChat(long high, long low)
		{ cem.QuitGroupChat(high, low); }
	public void AddGroupMember(GroupChat chat, string newUser)
		{ cem.AddGroupMember(chat, newUser); }
	public void CreateNewChatGroup(ICollection users)
		{ cem.CreateNewChatGroup(users); }
	public void AvatarIsIdle(Vector3 position, Quaternion rotation)
		{ aem.AvatarIsIdle(position, rotation); }
	public void AvatarStopMove(Vector3 position)
		{ aem.AvatarStopMove(position); }
	public void AvatarStopRotation(Quaternion rotation)
		{ aem.AvatarStopRotation(rotation); }
	public void AvatarStartMove(float move)
		{ aem.AvatarStartMove(move); }
	public void AvatarStartMove(Vector3 pos, float move)
		{ aem.AvatarStartMove(pos, move); }
	public void AvatarStartMove(Quaternion rot, float move)
		{ aem.AvatarStartMove(rot, move); }
	public void AvatarStartRotation(float rot)
		{ aem.AvatarStartRotation(rot); }
	public void AvatarStartRotation(Quaternion quat, float rot)
		{ aem.AvatarStartRotation(quat,	rot); }
	public void AvatarStartRotation(Vector3 position, float rot)
		{ aem.AvatarStartRotation(position,	rot); }
	public void AvatarStopMoveContinueRotation(Vector3 position, Quaternion rotation, float rot)
		{ aem.AvatarStopMoveContinueRotation(position, rotation, rot); }
	public void AvatarStopMoveContinueRotation(Vector3 position)
		{ aem.AvatarStopMoveContinueRotation(position); }
	public void AvatarStopRotationContinueMove(Vector3 position, Quaternion rotation, float move)
		{ aem.AvatarStopRotationContinueMove(position, rotation, move); }
	public void AvatarStopRotationContinueMove(Quaternion rotation)
		{ aem.AvatarStopRotationContinueMove(rotation); }
	public void AvatarStartMoveStartRotation(float move, float rot)
		{ aem.AvatarStartMoveStartRotation(move, rot); }
	public void AvatarStartMoveStartRotation(Vector3 position, Quaternion rotation, float move, float rot)
		{ aem.AvatarStartMoveStartRotation(position, rotation, move, rot); }
	public void AvatarStartMoveStartRotation(Vector3 position, float rot)
		{ aem.AvatarStartMoveStartRotation(position, rot); }
	public void AvatarStartMoveStartRotation(Quaternion rotation, float move, float rot)
		{ aem.AvatarStartMoveStartRotation(rotation, move, rot); }
	public void AvatarStartMoveStartRotation(Quaternion rotation, float move)
		{ aem.AvatarStartMoveStartRotation(rotation, move); }
	public void AvatarStartMoveStartRotation(Vector3 position, float move, float rot)
		{ aem.AvatarStartMoveStartRotation(position, move, rot); }
	public void AvatarIsColliding(Vector3 position, Vector3 rotation)
		{ aem.AvatarIsColliding(position, rotation); }
	public void SendPathfindingInfo(Vector3 start, Vector3 end)
		{ aem.SendPathfinding(start, end); }
	/// <summary>
	/// Microphone requests go to MicroEventManager, which sends them on the "M." channel with the
	/// target user's id.
	/// </summary>
	public void EnableMicroFor(User u)
		{ mem.EnableMicroFor(u); }
	public void DisableMicroFor(User u)
		{ mem.DisableMicroFor(u); }
	/// <summary>
	/// Audio is sent only while connected; if the connection has dropped, the microphone manager
	/// resets the connection manager and the packet is discarded.
	/// </summary>
	public void SendAudio(VoiceChatPacket packet)
		{ mem.SendAudio(packet); }
	public void ActiveRemoteMicroPicto(bool val)
		{ mem.ActiveRemoteMicroPicto(val); }
	/// <summary>
	/// The visit manager is the one that receives replies under prefix "P".
	/// </summary>
	public void GetVisitList()
		{ vem.GetVisitList(); }
	public void CreateEventRoom(string uid)
		{ vem.CreateEventRoom(uid); }
	public void OpenEvent(string uid)
		{ vem.OpenEvent(uid); }
	public void CloseEvent(string uid)
		{ vem.CloseEvent(uid); }
	public void GuideReturn()
		{ vem.GuideReturn(); }
	/// <summary>
	/// Room joins are sent as "R.A" with the room name under key "r".
	/// </summary>
	public void JoinRoom(string roomName)
		{ rem.JoinRoom(roomName); }
	/// <summary>
	/// Disposes the user manager, which stops its ping and keep-alive timers; the other managers
	/// are not touched.
	/// </summary>
	public void Dispose()
		{ uem.Dispose(); }
}
