/*
 * Carries avatar movement between the local player and the server in both directions.
 * OnExtensionResponse receives incoming extension responses and picks a handler by a one-letter
 * command. Each handler reads fields from the SFSObject and skips messages about the local user.
 * It then finds the target user's GameObject under the "GO" user property and passes positions,
 * Euler-derived rotations and speeds to its AnimateRemoteAvatar or AnimateMyAvatar component. The
 * outgoing methods build an SFSObject with the same single-letter keys (X, Y, Z for a position, A,
 * B, C for Euler angles, V and R for translation and rotation values) and send it as an extension
 * request named with the "V." prefix plus a letter. Every sender first checks the connection,
 * resetting ConnectionManager instead of sending when it is down, and stamps the "(" user property
 * with a masked tick count.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Sfs2X;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;

/// <summary>
/// Plain class with no base type; its only state is the request prefix and the stamp counter. It
/// reaches the client, avatar manager, extension manager and chat state through their singletons on
/// every call.
/// </summary>
public class AvatarEventManager {

	/// <summary>
	/// Prefix joined to one letter for every outgoing request name, so AvatarStopMove sends "V.N";
	/// the cases in OnExtensionResponse compare against bare letters with no prefix.
	/// </summary>
	string command = "V.";
	/// <summary>
	/// Counter written as "F" and then incremented by BroadcastPosition, both SendMovementRotation
	/// overloads, SpawnMyRemoteAvatar and GetRemoteAvatars. Successive stamped messages from one
	/// instance therefore carry 0, 1, 2 and so on; every other sender leaves it untouched.
	/// </summary>
	long moveStamp; // forces message order

	
	
	// ============================================================
	// Handles all the CallBacks from the server
	public void OnExtensionResponse(string cmd, SFSObject param) {
		// Each case delegates to one private handler; "U" and any letter not listed fall through
		// with no action and no log. Letters M, K, N, L, O, P, Q, R, S, J, C and D are shared with
		// the outgoing requests below, whose keys match what the same-letter handler reads.
		switch (cmd) {
			case "J" : SpawnRemoteAvatar(param);
				break;
			case "C" : SendRemoteInfo(param);
				break;
			case "O" : RemoteAvatarIsIdle(param);	
				break;
			case "N" : RemoteAvatarStopMoving(param);
				break;
			case "L" : RemoteAvatarStopRotating(param);
				break;
			case "M":  RemoteAvatarStartMoving(param);
				break;
			case "K" : RemoteAvatarStartRotation(param);
				break;
			case "P" : RemoteAvatarStopMovingContinueRotation(param);
				break;
			case "Q" : RemoteAvatarStopRotationContinueMove(param);
				break;
			case "S" : RemoteAvatarColliding(param);
				break;
			case "R" : RemoteAvatarStartMovingStartRotation(param);
				break;
			case "T" : MoveToSpawnPoint(param);
				break;
			case "D" : StartPathfinding(param);
				break;
			case "U":
				break;
		}
	}

	/// <summary>
	/// Incoming "D": unlike the other messages, A, B and C here are the x, y and z of a destination
	/// point, not Euler angles, matching what SendPathfinding writes.
	/// </summary>
	private void StartPathfinding(SFSObject param) {
		try {
			SmartFox sfs = ConnectionManager.Instance.GetSFSClient;
			int dest = param.GetInt("U");
			// A message naming the local user is dropped here and in every remote-avatar handler,
			// since these handlers only drive AnimateRemoteAvatar.
			if (dest == sfs.MySelf.Id) return;
			User user = sfs.LastJoinedRoom.GetUserById(dest);			
			object value;
			// A user whose "GO" property is not set yet has no avatar to move, so the message is
			// discarded rather than queued for later.
			if (!user.Properties.TryGetValue("GO", out value)) return;
			Vector3 start = new Vector3(param.GetFloat("X"), param.GetFloat("Y"), param.GetFloat("Z"));
			Vector3 end = new Vector3(param.GetFloat("A"), param.GetFloat("B"), param.GetFloat("C"));
			GameObject remote = (GameObject) value;
			// The typed comparison uses Unity's overloaded equality, so a GameObject that was
			// destroyed but is still stored in the property also counts as null and is skipped.
			if (remote != null) {
				remote.GetComponent<AnimateRemoteAvatar>().StartPathfinding(start, end);				
			}
		} catch (System.Exception exp) {
			// Any exception thrown while reading the message or driving the avatar is only logged,
			// so one bad message does not stop later dispatches.
			Debug.Log("Pathfinding " + exp);
		}
	}

	// ============================================================
	// Move to a specific spawn point
	private void MoveToSpawnPoint(SFSObject param) {
		try {
			string name = param.GetUtfString("r");
			// "r" holds a spawn-point suffix: "Arrivee" maps to the scene object named
			// "SpawnPoint", anything else gets "Spawn" in front, so "3" becomes "Spawn3".
			if (name == "Arrivee") name = "SpawnPoint";
			else name = "Spawn"+name;
			// save the new spawn point
			ConnectionManager conn = ConnectionManager.Instance;
			// The name is saved before any lookup, so ConnectionManager keeps the new spawn point
			// even when the local avatar is missing or the scene object cannot be found.
			conn.SpawnPointName = name;
			// Move only if necessary
			object value;
			// This handler reads no "U" and acts on the local user's own "GO" avatar through
			// AnimateMyAvatar, whoever the message concerns.
			if (conn.GetSFSClient.MySelf.Properties.TryGetValue("GO", out value)) {
				AnimateMyAvatar avatar = (value as GameObject).GetComponent<AnimateMyAvatar>();
				// GameObject.Find returns null when no active object has that name; the .transform
				// access then throws into the catch below and the avatar is not moved.
				Transform t = GameObject.Find(name).transform;
				avatar.LetsGoIdle(t.position, t.rotation);
			}
		} catch (System.Exception exp) {
			Debug.Log("MoveToSpawnpoint " + exp);
		}
	}

	// ============================================================
	// Character stopped moving
	private void RemoteAvatarIsIdle(SFSObject param) {
		// Incoming "O", counterpart of AvatarIsIdle: the rest pose is passed to Idle, with the
		// orientation rebuilt by Quaternion.Euler from the A, B, C angles that the sender took
		// from eulerAngles.
		try {
			SmartFox sfs = ConnectionManager.Instance.GetSFSClient;
			int dest = param.GetInt("U");
			// Not for me
			if (dest == sfs.MySelf.Id) return;
			User user = sfs.LastJoinedRoom.GetUserById(dest);			
			object value;
			if (!user.Properties.TryGetValue("GO", out value)) return;
			// A null stored under "GO" is treated the same as a missing property.
			if (value==null) return;
			((GameObject) value).GetComponent<AnimateRemoteAvatar>().Idle(new Vector3(param.GetFloat("X"), param.GetFloat("Y"), param.GetFloat("Z")),
				Quaternion.Euler(param.GetFloat("A"), param.GetFloat("B"), param.GetFloat("C")));
		} catch (System.Exception exp) {
			Debug.Log("RemoteAvatarIsIdle " + exp);
		}
	}
	// ============================================================
	// Sop character translation at a given position
	private void RemoteAvatarStopMoving(SFSObject param) {
		// Incoming "N", counterpart of AvatarStopMove: only a position is carried, no rotation.
		try {
			SmartFox sfs = ConnectionManager.Instance.GetSFSClient;
			int dest = param.GetInt("U");
			// Not for me
			if (dest == sfs.MySelf.Id) return;
			User user = sfs.LastJoinedRoom.GetUserById(dest);			
			object value;
			if (!user.Properties.TryGetValue("GO", out value)) return;
			if (value==null) return;
			((GameObject) value).GetComponent<AnimateRemoteAvatar>().StopMoving(new Vector3(param.GetFloat("X"), param.GetFloat("Y"), param.GetFloat("Z")));
		} catch (System.Exception exp) {
			Debug.Log("RemoteAvatarStopMoving " + exp);
		}
	}
	// ============================================================
	// Stop character rotation.
	private void RemoteAvatarStopRotating(SFSObject param) {
		// Incoming "L", counterpart of AvatarStopRotation: only the final orientation A, B, C is
		// carried, rebuilt into a Quaternion before StopRotation.
		try {
			SmartFox sfs = ConnectionManager.Instance.GetSFSClient;
			int dest = param.GetInt("U");
			// Not for me
			if (dest == sfs.MySelf.Id) return;
			User user = sfs.LastJoinedRoom.GetUserById(dest);			
			object value;
			if (!user.Properties.TryGetValue("GO", out value)) return;
			if (value==null) return;
			((GameObject) value).GetComponent<AnimateRemoteAvatar>().StopRotation(Quaternion.Euler(param.GetFloat("A"), param.GetFloat("B"), param.GetFloat("C")));
		} catch (System.Exception exp) {
			Debug.Log("RemoteAvatarStopRotating " + exp);
		}
	}
	// ============================================================
	// Start character translation at a given position.
	private void RemoteAvatarStartMoving(SFSObject param) {
		// Incoming "M" has three shapes, one per AvatarStartMove overload, and the keys present
		// decide which StartMoving overload runs.
		try {
			SmartFox sfs = ConnectionManager.Instance.GetSFSClient;
			int dest = param.GetInt("U");
			// Not for me
			if (dest == sfs.MySelf.Id) return;
			User user = sfs.LastJoinedRoom.GetUserById(dest);			
			object value;
			if (!user.Properties.TryGetValue("GO", out value)) return;
			GameObject go = (GameObject) value;
			if (go != null) {
				// move to a specific position
				if (param.ContainsKey("X")) {
					// X is checked first, so a message carrying both a position and angles counts
					// as a move to a position and its angles are ignored; V is read in every
					// branch.
					go.GetComponent<AnimateRemoteAvatar>().StartMoving(new Vector3(param.GetFloat("X"), param.GetFloat("Y"), param.GetFloat("Z")), param.GetFloat("V"));
				}
				// move in a specific direction
				else if (param.ContainsKey("A")) {
					// Reached only when X is absent, as with AvatarStartMove(Quaternion, float),
					// which writes A, B, C and V.
					go.GetComponent<AnimateRemoteAvatar>().StartMoving(Quaternion.Euler(param.GetFloat("A"), param.GetFloat("B"), param.GetFloat("C")), param.GetFloat("V"));
				}
				else {	// keep the same direction
					// Reached by messages from AvatarStartMove(float), which writes V alone.
					go.GetComponent<AnimateRemoteAvatar>().StartMoving(param.GetFloat("V"));
				}
			}
		} catch (System.Exception exp) {
			Debug.Log("RemoteAvatarStartMoving " + exp);
		}
	}
	// ============================================================
	// Start character rotation at a given position.
	private void RemoteAvatarStartRotation(SFSObject param) {
		// Incoming "K" mirrors "M" for rotation. The three AvatarStartRotation overloads send X,
		// Y, Z, or A, B, C, or neither, always with R. The same X-before-A order picks the
		// StartRotation overload.
		try {
			SmartFox sfs = ConnectionManager.Instance.GetSFSClient;
			int dest = param.GetInt("U");
			// Not for me
			if (dest == sfs.MySelf.Id) return;
			User user = sfs.LastJoinedRoom.GetUserById(dest);			
			object value;
			if (!user.Properties.TryGetValue("GO", out value)) return;
			GameObject go = (GameObject) value;
			if (go != null) {
				// rotate based on a target eposition
				if (param.ContainsKey("X")) {
					go.GetComponent<AnimateRemoteAvatar>().StartRotation(new Vector3(param.GetFloat("X"), param.GetFloat("Y"), param.GetFloat("Z")), param.GetFloat("R"));
				}
				// rotate from a given orientation
				else if (param.ContainsKey("A")) {
					go.GetComponent<AnimateRemoteAvatar>().StartRotation(Quaternion.Euler(param.GetFloat("A"), param.GetFloat("B"), param.GetFloat("C")), param.GetFloat("R"));
				}
				else {	// keep the same orientation
					// Reached by AvatarStartRotation(float), which writes R alone.
					go.GetComponent<AnimateRemoteAvatar>().StartRotation(param.GetFloat("R"));
				}
			}
		} catch (System.Exception exp) {
			Debug.Log("RemoteAvatarStartRotation " + exp);
		}
	}

	// ============================================================
	// Stop character translation and continue rotation at a given position
	private void RemoteAvatarStopMovingContinueRotation(SFSObject param) {
		try {
			SmartFox sfs = ConnectionManager.Instance.GetSFSClient;
			int dest = param.GetInt("U");
			// Not for me
			if (dest == sfs.MySelf.Id) return;
			User user = sfs.LastJoinedRoom.GetUserById(dest);			
			object value;
			if (!user.Properties.TryGetValue("GO", out value)) return;
			GameObject go = (GameObject) value;
			if (go != null) {
				// Incoming "P": a present R marks the full form from
				// AvatarStopMoveContinueRotation(Vector3, Quaternion, float); without it the
				// message came from the position-only overload.
				if (param.ContainsKey("R")) {
					go.GetComponent<AnimateRemoteAvatar>().StopMovingContinueRotation(new Vector3(param.GetFloat("X"), param.GetFloat("Y"), param.GetFloat("Z")),
						Quaternion.Euler(param.GetFloat("A"), param.GetFloat("B"), param.GetFloat("C")), param.GetFloat("R"));
				}
				else {
					// A, B and C are not read in this branch because the position-only sender
					// never writes them.
					go.GetComponent<AnimateRemoteAvatar>().StopMovingContinueRotation(new Vector3(param.GetFloat("X"), param.GetFloat("Y"), param.GetFloat("Z")));
				}
			}
		} catch (System.Exception exp) {
			Debug.Log("RemoteAvatarStopMovingContinueRotation " + exp);
		}
	}

	// ============================================================
	// Stop the character rotation and continue translation at a given position
	private void RemoteAvatarStopRotationContinueMove(SFSObject param) {
		try {
			SmartFox sfs = ConnectionManager.Instance.GetSFSClient;
			int dest = param.GetInt("U");
			// Not for me
			if (dest == sfs.MySelf.Id) return;
			User user = sfs.LastJoinedRoom.GetUserById(dest);			
			object value;
			if (!user.Properties.TryGetValue("GO", out value)) return;
			GameObject go = (GameObject) value;
			if (go != null) {
				// Incoming "Q": a present V marks the full form with position, orientation and
				// speed. Otherwise only the A, B, C orientation written by
				// AvatarStopRotationContinueMove(Quaternion) is present.
				if (param.ContainsKey("V")) {
					go.GetComponent<AnimateRemoteAvatar>().StopRotationContinueMove(new Vector3(param.GetFloat("X"), param.GetFloat("Y"), param.GetFloat("Z")),
						Quaternion.Euler(param.GetFloat("A"), param.GetFloat("B"), param.GetFloat("C")), param.GetFloat("V"));
				}
				else {
					// X, Y and Z are not read here, since the one-argument sender writes only the
					// angles.
					go.GetComponent<AnimateRemoteAvatar>().StopRotationContinueMove(Quaternion.Euler(param.GetFloat("A"), param.GetFloat("B"), param.GetFloat("C")));
				}
			}
		} catch (System.Exception exp) {
			Debug.Log("RemoteAvatarStopRotationContinueMove " + exp);
		}
	}

	// ============================================================
	// Character collided at a given position.
	private void RemoteAvatarColliding(SFSObject param) {
		// Incoming "S", counterpart of AvatarIsColliding: that sender writes its Vector3 rotation
		// straight into A, B, C. For the Quaternion.Euler rebuild here to match, the caller must
		// pass Euler angles in degrees.
		try {
			SmartFox sfs = ConnectionManager.Instance.GetSFSClient;
			int dest = param.GetInt("U");
			// Not for me
			if (dest == sfs.MySelf.Id) return;
			User user = sfs.LastJoinedRoom.GetUserById(dest);			
			object value;
			if (!user.Properties.TryGetValue("GO", out value)) return;
			if (value==null) return;
			((GameObject) value).GetComponent<AnimateRemoteAvatar>().Colliding(new Vector3(param.GetFloat("X"), param.GetFloat("Y"), param.GetFloat("Z")),
						Quaternion.Euler(param.GetFloat("A"), param.GetFloat("B"), param.GetFloat("C")));
		} catch (System.Exception exp) {
			Debug.Log("RemoteAvatarColliding " + exp);
		}
	}

	// ============================================================
	// Start both translation and rotation at a given position.
	private void RemoteAvatarStartMovingStartRotation(SFSObject param) {
		try {
			SmartFox sfs = ConnectionManager.Instance.GetSFSClient;
			int dest = param.GetInt("U");
			// Not for me
			if (dest == sfs.MySelf.Id) return;
			User user = sfs.LastJoinedRoom.GetUserById(dest);			
			object value;
			if (!user.Properties.TryGetValue("GO", out value)) return;
			GameObject go = (GameObject) value;
			if (go != null) {
				// Incoming "R" has six shapes, one per AvatarStartMoveStartRotation overload, told
				// apart by which of V, X, A and R are present. Trace: the (Vector3, float, float)
				// sender writes X, Y, Z, V and R, so V and X are present, A is absent, and the
				// position-with-speeds branch below runs.
				if (param.ContainsKey("V")) {
					if (param.ContainsKey("X")) {
						// A is tested only after X, so X, V, A and R together select the
						// four-argument form with both position and orientation.
						if (param.ContainsKey("A")) {
							go.GetComponent<AnimateRemoteAvatar>().StartMovingStartRotation(new Vector3(param.GetFloat("X"), param.GetFloat("Y"), param.GetFloat("Z")),
								Quaternion.Euler(param.GetFloat("A"), param.GetFloat("B"), param.GetFloat("C")), param.GetFloat("V"), param.GetFloat("R"));
						}
						else {
							go.GetComponent<AnimateRemoteAvatar>().StartMovingStartRotation(new Vector3(param.GetFloat("X"), param.GetFloat("Y"), param.GetFloat("Z")), param.GetFloat("V"), param.GetFloat("R"));
						}
					}
					else if (param.ContainsKey("A")) {
						// Without X, R separates the (Quaternion, float, float) sender from the
						// (Quaternion, float) one, which writes V and the angles only.
						if (param.ContainsKey("R")) {
							go.GetComponent<AnimateRemoteAvatar>().StartMovingStartRotation(Quaternion.Euler(param.GetFloat("A"), param.GetFloat("B"), param.GetFloat("C")), param.GetFloat("V"), param.GetFloat("R"));
						}
						else {
							go.GetComponent<AnimateRemoteAvatar>().StartMovingStartRotation(Quaternion.Euler(param.GetFloat("A"), param.GetFloat("B"), param.GetFloat("C")), param.GetFloat("V"));
						}
					}
					else {
						// Only V and R remain here, as written by
						// AvatarStartMoveStartRotation(float, float).
						go.GetComponent<AnimateRemoteAvatar>().StartMovingStartRotation(param.GetFloat("V"), param.GetFloat("R"));
					}
				}
				else {
					// No V means the (Vector3, float) sender, which writes X, Y, Z and R but no
					// speed.
					go.GetComponent<AnimateRemoteAvatar>().StartMovingStartRotation(new Vector3(param.GetFloat("X"), param.GetFloat("Y"), param.GetFloat("Z")), param.GetFloat("R"));					
				}
			}
		} catch (System.Exception exp) {
			Debug.Log("RemoteAvatarStartMovingStartRotation " + exp);
		}
	}

	// ============================================================
	// Send back to the server my transform, available to all the userrs
	private void SendRemoteInfo(SFSObject param) {
		// Incoming "C": the user named by U asks for this client's state. When X is present that
		// user is spawned locally first. A reply is then sent with SpawnMyRemoteAvatar, a "J"
		// request addressed to that user. KeyNotFoundException is swallowed without logging,
		// unlike every other exception here.
		try {
			int dest = param.GetInt("U");
			// Not for me
			User me = ConnectionManager.Instance.GetSFSClient.MySelf;
			// A request naming the local user gets neither a spawn nor a reply.
			if (dest == me.Id) return;
			// get my position
			object value;
			// Without a local avatar there is no transform to report, so nothing is sent and the
			// requester is not spawned either, even when X is present.
			if (!ConnectionManager.Instance.GetSFSClient.MySelf.Properties.TryGetValue("GO", out value) ) return;
			GameObject avatar = (GameObject) value;
			if (avatar == null) return;
			ConnectionManager conn = ConnectionManager.Instance;
			SmartFox sfs = conn.GetSFSClient;
			// first spawn
			if (param.ContainsKey("X")) {
				Vector3 pos = new Vector3(param.GetFloat("X"), param.GetFloat("Y"), param.GetFloat("Z"));
				Quaternion quat = Quaternion.Euler(new Vector3(param.GetFloat("A"), param.GetFloat("B"), param.GetFloat("C")));
				User destination = sfs.LastJoinedRoom.GetUserById(dest);
				// "S" is read as a byte and "K" counts only by its presence. The last argument is
				// fixed to false here, whereas SpawnRemoteAvatar passes the "m" value.
				conn.GetAvatarManager.RemoteAvatarEnterRoom(destination, pos, quat, param.GetFloat("V"), param.GetFloat("R"),
					param.GetByte("S"), param.ContainsKey("K"), false);
			}
			// The reply uses the avatar's live transform at the time of the request, not the pose
			// received in param.
			Transform sendTo = avatar.transform;
			Vector3 position = sendTo.position;
			Quaternion rotation = sendTo.rotation;
			ChatManager chat = ChatManager.Instance;
			AnimateMyAvatar animator = avatar.GetComponent<AnimateMyAvatar>();
			// The animator's MovementTranslate and MovementRotation results go out as V and R. The
			// microphone flag is true only when the chat both shows the microphone and has it
			// active.
			SpawnMyRemoteAvatar(dest, position, rotation, animator.MovementTranslate(), animator.MovementRotation(),
				chat.ShowMicro && chat.IsMicroActive);
		} catch (System.Collections.Generic.KeyNotFoundException) {
		} catch (System.Exception exp) {
			Debug.Log("SendRemoteInfo " + exp);
		}
	}

	// ============================================================
	// Spawn a new remote avatar in app and places him at 
	// the position specified
	private void SpawnRemoteAvatar(SFSObject param) {
		// Incoming "J", the message SpawnMyRemoteAvatar sends: the user named by U is spawned with
		// the sent pose, speeds, "S", "K" and "m" values.
		try {
			int dest = param.GetInt("U");
			ConnectionManager conn = ConnectionManager.Instance;
			SmartFox sfs = conn.GetSFSClient;
			// Messages naming the local user are ignored, and so are messages without X, which
			// spawn nothing.
			if (dest != sfs.MySelf.Id) {
				User user = sfs.LastJoinedRoom.GetUserById(dest);
				if (param.ContainsKey("X")) {
					Vector3 pos = new Vector3(param.GetFloat("X"), param.GetFloat("Y"), param.GetFloat("Z"));
					Quaternion quat = Quaternion.Euler(new Vector3(param.GetFloat("A"), param.GetFloat("B"), param.GetFloat("C")));
					conn.GetAvatarManager.RemoteAvatarEnterRoom(user, pos, quat, param.GetFloat("V"), param.GetFloat("R"),
						param.GetByte("S"), param.ContainsKey("K"), param.GetBool("m"));
				}
			}
		} catch (System.Exception exp) {
			Debug.Log("SpawnRemoteAvatar " + exp);
		}
	}

	#region client to server messages
	// ============================================================
	// messages from remote client to server
	// ============================================================

	// starts a pathfinding request
	public void SendPathfinding(Vector3 start, Vector3 end) {
		// Sends "D" with the start in X, Y, Z and the destination in A, B, C; no moveStamp is
		// attached.
		SFSObject param = new SFSObject();
		param.PutFloat("X", start.x);
		param.PutFloat("Y", start.y);
		param.PutFloat("Z", start.z);
		param.PutFloat("A", end.x);
		param.PutFloat("B", end.y);
		param.PutFloat("C", end.z);
		var smartFox = ConnectionManager.Instance.GetSFSClient;
		// Shared by every sender: when the client is disconnected the ConnectionManager is reset
		// and the message is dropped, not retried or queued.
		if (!smartFox.IsConnected) {
			ConnectionManager.Instance.Reset();
			return;
		}
		// Also shared: the "(" user property is refreshed before each send. Masking with
		// int.MaxValue clears the sign bit, so when Environment.TickCount has wrapped to
		// int.MinValue + 5 the stored value is 5, always non-negative.
		smartFox.MySelf.Properties["("] = System.Environment.TickCount & int.MaxValue;
		smartFox.Send(new ExtensionRequest(command + "D", param, null));
	}	

	// Uses MoveStamp to keep messages order
	public void BroadcastPosition(Vector3 position, Quaternion rotation, string anim) {
		// Sends "F" with the full pose, an animation name in "E" and the next moveStamp.
		SFSObject param = new SFSObject();
		param.PutFloat("X", position.x);
		param.PutFloat("Y", position.y);
		param.PutFloat("Z", position.z);
		// eulerAngles gives degrees in the 0 to 360 range; receivers of A, B, C rebuild rotations
		// with Quaternion.Euler, which accepts that range.
		Vector3 euler = rotation.eulerAngles;
		param.PutFloat("A", euler.x);
		param.PutFloat("B", euler.y);
		param.PutFloat("C", euler.z);
		param.PutUtfString("E", anim);
		// The stamp is written before the increment, so the first stamped message carries 0 and
		// each following one, from any stamped sender, is one higher.
		param.PutLong("F",moveStamp); moveStamp++;				
		var smartFox = ConnectionManager.Instance.GetSFSClient;
		if (!smartFox.IsConnected) {
			ConnectionManager.Instance.Reset();
			return;
		}
		smartFox.MySelf.Properties["("] = System.Environment.TickCount & int.MaxValue;
		smartFox.Send(new ExtensionRequest(command + "F", param, null));
	}

	/// <summary>
	/// Sends "H" with translation V, rotation R, the extension manager's ping as a short in "P",
	/// the stamp and the full pose.
	/// </summary>
	public void SendMovementRotation(float move, float rot, Vector3 position, Quaternion rotation) {
		SFSObject param = new SFSObject();
		param.PutFloat("V", move);
		param.PutFloat("R", rot);
		param.PutShort("P", ConnectionManager.Instance.GetExtensionManager.GetPing);
		param.PutLong("F",moveStamp);
		param.PutFloat("X", position.x);
		param.PutFloat("Y", position.y);
		param.PutFloat("Z", position.z);
		Vector3 euler = rotation.eulerAngles;
		param.PutFloat("A", euler.x);
		param.PutFloat("B", euler.y);
		param.PutFloat("C", euler.z);
		// Incrementing after the pose is written still sends the pre-increment value, the same as
		// the senders that increment right after PutLong.
		moveStamp++;
		var smartFox = ConnectionManager.Instance.GetSFSClient;
		if (!smartFox.IsConnected) {
			ConnectionManager.Instance.Reset();
			return;
		}
		smartFox.MySelf.Properties["("] = System.Environment.TickCount & int.MaxValue;
		smartFox.Send(new ExtensionRequest(command + "H", param, null));

	}
	
	/// <summary>
	/// Short form of "H" with speeds, ping and stamp but no pose.
	/// </summary>
	public void SendMovementRotation(float move, float rotation) {
		SFSObject param = new SFSObject();
		param.PutFloat("V", move);
		param.PutFloat("R", rotation);
		param.PutShort("P", ConnectionManager.Instance.GetExtensionManager.GetPing);
		param.PutLong("F",moveStamp); moveStamp++;
		var smartFox = ConnectionManager.Instance.GetSFSClient;
		if (!smartFox.IsConnected) {
			ConnectionManager.Instance.Reset();
			return;
		}
		smartFox.MySelf.Properties["("] = System.Environment.TickCount & int.MaxValue;
		smartFox.Send(new ExtensionRequest(command + "H", param, null));
	}

	/// <summary>
	/// Reply half of the "C" exchange, called by SendRemoteInfo: sends "J" with pose, speeds, stamp
	/// and microphone flag as "m". It carries no "S" or "K" keys of its own.
	/// </summary>
	public void SpawnMyRemoteAvatar(int dest, Vector3 position, Quaternion rotation, float move, float rot, bool microOpen) {
		SFSObject param = new SFSObject();
		param.PutFloat("X", position.x);
		param.PutFloat("Y", position.y);
		param.PutFloat("Z", position.z);
		Vector3 euler = rotation.eulerAngles;
		param.PutFloat("A", euler.x);
		param.PutFloat("B", euler.y);
		param.PutFloat("C", euler.z);
		param.PutFloat("V", move);
		param.PutFloat("R", rot);
		param.PutLong("F",moveStamp); moveStamp++;
		param.PutBool("m", microOpen);
		// dest is the requester's id taken from the incoming "C" message.
		param.PutInt("U", dest);
		var smartFox = ConnectionManager.Instance.GetSFSClient;
		if (!smartFox.IsConnected) {
			ConnectionManager.Instance.Reset();
			return;
		}
		smartFox.MySelf.Properties["("] = System.Environment.TickCount & int.MaxValue;
		smartFox.Send(new ExtensionRequest(command+"J", param, null));
	}
		
	/// <summary>
	/// Sends "C" with this client's pose, speeds and a stamp. These are the same X to R keys that
	/// SendRemoteInfo reads when an incoming "C" carries X.
	/// </summary>
	public void GetRemoteAvatars(Vector3 position, Quaternion rotation, float move, float rot) {
		SFSObject param = new SFSObject();
		param.PutFloat("X", position.x);
		param.PutFloat("Y", position.y);
		param.PutFloat("Z", position.z);
		Vector3 euler = rotation.eulerAngles;
		param.PutFloat("A", euler.x);
		param.PutFloat("B", euler.y);
		param.PutFloat("C", euler.z);
		param.PutFloat("V", move);
		param.PutFloat("R", rot);
		param.PutLong("F",moveStamp); moveStamp++;
		var smartFox = ConnectionManager.Instance.GetSFSClient;
		if (!smartFox.IsConnected) {
			ConnectionManager.Instance.Reset();
			return;
		}
		smartFox.MySelf.Properties["("] = System.Environment.TickCount & int.MaxValue;
		smartFox.Send(new ExtensionRequest(command+"C", param, null));
	}

	/// <summary>
	/// Sends "O" with the rest pose, which RemoteAvatarIsIdle reads back as a position and an
	/// orientation.
	/// </summary>
	public void AvatarIsIdle(Vector3 position, Quaternion rotation) {
		SFSObject param = new SFSObject();
		param.PutFloat("X", position.x);
		param.PutFloat("Y", position.y);
		param.PutFloat("Z", position.z);
		Vector3 euler = rotation.eulerAngles;
		param.PutFloat("A", euler.x);
		param.PutFloat("B", euler.y);
		param.PutFloat("C", euler.z);
		var smartFox = ConnectionManager.Instance.GetSFSClient;
		if (!smartFox.IsConnected) {
			ConnectionManager.Instance.Reset();
			return;
		}
		smartFox.MySelf.Properties["("] = System.Environment.TickCount & int.MaxValue;
		smartFox.Send(new ExtensionRequest(command+"O", param, null));
	}

	/// <summary>
	/// "N" carries only a position and no stamp.
	/// </summary>
	public void AvatarStopMove(Vector3 position) {
		SFSObject param = new SFSObject();
		param.PutFloat("X", position.x);
		param.PutFloat("Y", position.y);
		param.PutFloat("Z", position.z);
		var smartFox = ConnectionManager.Instance.GetSFSClient;
		if (!smartFox.IsConnected) {
			ConnectionManager.Instance.Reset();
			return;
		}
		smartFox.MySelf.Properties["("] = System.Environment.TickCount & int.MaxValue;
		smartFox.Send(new ExtensionRequest(command + "N", param, null));
	}

	/// <summary>
	/// The three "M" senders write speed only, position plus speed, or orientation plus speed.
	/// RemoteAvatarStartMoving tells them apart by the X and A keys, so a message must not mix
	/// both.
	/// </summary>
	public void AvatarStartMove(float move) {
		SFSObject param = new SFSObject();
		param.PutFloat("V", move);
		var smartFox = ConnectionManager.Instance.GetSFSClient;
		if (!smartFox.IsConnected) {
			ConnectionManager.Instance.Reset();
			return;
		}
		smartFox.MySelf.Properties["("] = System.Environment.TickCount & int.MaxValue;
		smartFox.Send(new ExtensionRequest(command+"M", param, null));
	}

	/// <summary>
	/// Position form of "M": X, Y, Z and V.
	/// </summary>
	public void AvatarStartMove(Vector3 position, float move) {
		SFSObject param = new SFSObject();
		param.PutFloat("X", position.x);
		param.PutFloat("Y", position.y);
		param.PutFloat("Z", position.z);
		param.PutFloat("V", move);
		var smartFox = ConnectionManager.Instance.GetSFSClient;
		if (!smartFox.IsConnected) {
			ConnectionManager.Instance.Reset();
			return;
		}
		smartFox.MySelf.Properties["("] = System.Environment.TickCount & int.MaxValue;
		smartFox.Send(new ExtensionRequest(command+"M", param, null));
	}

	/// <summary>
	/// Orientation form of "M": A, B, C and V, with no X so the receiver takes the direction
	/// branch.
	/// </summary>
	public void AvatarStartMove(Quaternion rot, float move) {
		SFSObject param = new SFSObject();
		Vector3 euler = rot.eulerAngles;
		param.PutFloat("A", euler.x);
		param.PutFloat("B", euler.y);
		param.PutFloat("C", euler.z);
		param.PutFloat("V", move);
		var smartFox = ConnectionManager.Instance.GetSFSClient;
		if (!smartFox.IsConnected) {
			ConnectionManager.Instance.Reset();
			return;
		}
		smartFox.MySelf.Properties["("] = System.Environment.TickCount & int.MaxValue;
		smartFox.Send(new ExtensionRequest(command+"M", param, null));
	}

	/// <summary>
	/// "L" carries only the final orientation.
	/// </summary>
	public void AvatarStopRotation(Quaternion rotation) {
		SFSObject param = new SFSObject();
		Vector3 euler = rotation.eulerAngles;
		param.PutFloat("A", euler.x);
		param.PutFloat("B", euler.y);
		param.PutFloat("C", euler.z);
		var smartFox = ConnectionManager.Instance.GetSFSClient;
		if (!smartFox.IsConnected) {
			ConnectionManager.Instance.Reset();
			return;
		}
		smartFox.MySelf.Properties["("] = System.Environment.TickCount & int.MaxValue;
		smartFox.Send(new ExtensionRequest(command+"L", param, null));
	}

	/// <summary>
	/// Speed-only form of "K": R alone, so the receiver keeps the avatar's current orientation.
	/// </summary>
	public void AvatarStartRotation(float rot) {
		SFSObject param = new SFSObject();
		param.PutFloat("R", rot);
		var smartFox = ConnectionManager.Instance.GetSFSClient;
		if (!smartFox.IsConnected) {
			ConnectionManager.Instance.Reset();
			return;
		}
		smartFox.MySelf.Properties["("] = System.Environment.TickCount & int.MaxValue;
		smartFox.Send(new ExtensionRequest(command+"K", param, null));
	}

	/// <summary>
	/// Orientation form of "K": A, B, C and R.
	/// </summary>
	public void AvatarStartRotation(Quaternion quat, float rot) {
		SFSObject param = new SFSObject();
		Vector3 euler = quat.eulerAngles;
		param.PutFloat("A", euler.x);
		param.PutFloat("B", euler.y);
		param.PutFloat("C", euler.z);
		param.PutFloat("R", rot);
		var smartFox = ConnectionManager.Instance.GetSFSClient;
		if (!smartFox.IsConnected) {
			ConnectionManager.Instance.Reset();
			return;
		}
		smartFox.MySelf.Properties["("] = System.Environment.TickCount & int.MaxValue;
		smartFox.Send(new ExtensionRequest(command+"K", param, null));
	}

	/// <summary>
	/// Target-position form of "K": X, Y, Z and R; X takes priority on the receiving side.
	/// </summary>
	public void AvatarStartRotation(Vector3 position, float rot) {
		SFSObject param = new SFSObject();
		param.PutFloat("X", position.x);
		param.PutFloat("Y", position.y);
		param.PutFloat("Z", position.z);
		param.PutFloat("R", rot);
		var smartFox = ConnectionManager.Instance.GetSFSClient;
		if (!smartFox.IsConnected) {
			ConnectionManager.Instance.Reset();
			return;
		}
		smartFox.MySelf.Properties["("] = System.Environment.TickCount & int.MaxValue;
		smartFox.Send(new ExtensionRequest(command+"K", param, null));
	}


	/// <summary>
	/// Full form of "P"; the presence of R is what the receiver uses to pick this form.
	/// </summary>
	public void AvatarStopMoveContinueRotation(Vector3 position, Quaternion rotation, float rot) {
		SFSObject param = new SFSObject();
		param.PutFloat("X", position.x);
		param.PutFloat("Y", position.y);
		param.PutFloat("Z", position.z);
		Vector3 euler = rotation.eulerAngles;
		param.PutFloat("A", euler.x);
		param.PutFloat("B", euler.y);
		param.PutFloat("C", euler.z);
		param.PutFloat("R", rot);
		var smartFox = ConnectionManager.Instance.GetSFSClient;
		if (!smartFox.IsConnected) {
			ConnectionManager.Instance.Reset();
			return;
		}
		smartFox.MySelf.Properties["("] = System.Environment.TickCount & int.MaxValue;
		smartFox.Send(new ExtensionRequest(command+"P", param, null));
	}

	/// <summary>
	/// Position-only form of "P"; writing R here would make the receiver read angles that are not
	/// sent.
	/// </summary>
	public void AvatarStopMoveContinueRotation(Vector3 position) {
		SFSObject param = new SFSObject();
		param.PutFloat("X", position.x);
		param.PutFloat("Y", position.y);
		param.PutFloat("Z", position.z);
		var smartFox = ConnectionManager.Instance.GetSFSClient;
		if (!smartFox.IsConnected) {
			ConnectionManager.Instance.Reset();
			return;
		}
		smartFox.MySelf.Properties["("] = System.Environment.TickCount & int.MaxValue;
		smartFox.Send(new ExtensionRequest(command+"P", param, null));
	}

	/// <summary>
	/// Full form of "Q"; the presence of V is what the receiver uses to pick this form.
	/// </summary>
	public void AvatarStopRotationContinueMove(Vector3 position, Quaternion rotation, float move) {
		SFSObject param = new SFSObject();
		param.PutFloat("X", position.x);
		param.PutFloat("Y", position.y);
		param.PutFloat("Z", position.z);
		Vector3 euler = rotation.eulerAngles;
		param.PutFloat("A", euler.x);
		param.PutFloat("B", euler.y);
		param.PutFloat("C", euler.z);
		param.PutFloat("V", move);
		var smartFox = ConnectionManager.Instance.GetSFSClient;
		if (!smartFox.IsConnected) {
			ConnectionManager.Instance.Reset();
			return;
		}
		smartFox.MySelf.Properties["("] = System.Environment.TickCount & int.MaxValue;
		smartFox.Send(new ExtensionRequest(command+"Q", param, null));
	}

	/// <summary>
	/// Orientation-only form of "Q"; it must not write V, or the receiver would read a position
	/// that is not sent.
	/// </summary>
	public void AvatarStopRotationContinueMove(Quaternion rotation) {
		SFSObject param = new SFSObject();
		Vector3 euler = rotation.eulerAngles;
		param.PutFloat("A", euler.x);
		param.PutFloat("B", euler.y);
		param.PutFloat("C", euler.z);
		var smartFox = ConnectionManager.Instance.GetSFSClient;
		if (!smartFox.IsConnected) {
			ConnectionManager.Instance.Reset();
			return;
		}
		smartFox.MySelf.Properties["("] = System.Environment.TickCount & int.MaxValue;
		smartFox.Send(new ExtensionRequest(command+"Q", param, null));
	}

	/// <summary>
	/// Speeds-only form of "R": with no X or A, the receiver takes its last branch.
	/// </summary>
	public void AvatarStartMoveStartRotation(float move, float rot) {
		SFSObject param = new SFSObject();
		param.PutFloat("R", rot);
		param.PutFloat("V", move);
		var smartFox = ConnectionManager.Instance.GetSFSClient;
		if (!smartFox.IsConnected) {
			ConnectionManager.Instance.Reset();
			return;
		}
		smartFox.MySelf.Properties["("] = System.Environment.TickCount & int.MaxValue;
		smartFox.Send(new ExtensionRequest(command+"R", param, null));
	}

	/// <summary>
	/// Most complete form of "R": X, V, A and R are all present.
	/// </summary>
	public void AvatarStartMoveStartRotation(Vector3 position, Quaternion rotation, float move, float rot) {
		SFSObject param = new SFSObject();
		param.PutFloat("X", position.x);
		param.PutFloat("Y", position.y);
		param.PutFloat("Z", position.z);
		param.PutFloat("V", move);
		Vector3 euler = rotation.eulerAngles;
		param.PutFloat("A", euler.x);
		param.PutFloat("B", euler.y);
		param.PutFloat("C", euler.z);
		param.PutFloat("R", rot);
		var smartFox = ConnectionManager.Instance.GetSFSClient;
		if (!smartFox.IsConnected) {
			ConnectionManager.Instance.Reset();
			return;
		}
		smartFox.MySelf.Properties["("] = System.Environment.TickCount & int.MaxValue;
		smartFox.Send(new ExtensionRequest(command+"R", param, null));
	}	

	/// <summary>
	/// Writes V and the angles but no R, which the receiver detects to pick the two-argument
	/// orientation overload.
	/// </summary>
	public void AvatarStartMoveStartRotation(Quaternion rotation, float move) {
		SFSObject param = new SFSObject();
		param.PutFloat("V", move);
		Vector3 euler = rotation.eulerAngles;
		param.PutFloat("A", euler.x);
		param.PutFloat("B", euler.y);
		param.PutFloat("C", euler.z);
		var smartFox = ConnectionManager.Instance.GetSFSClient;
		if (!smartFox.IsConnected) {
			ConnectionManager.Instance.Reset();
			return;
		}
		smartFox.MySelf.Properties["("] = System.Environment.TickCount & int.MaxValue;
		smartFox.Send(new ExtensionRequest(command+"R", param, null));
	}	

	/// <summary>
	/// Orientation form of "R" with both speeds.
	/// </summary>
	public void AvatarStartMoveStartRotation(Quaternion rotation, float move, float rot) {
		SFSObject param = new SFSObject();
		param.PutFloat("V", move);
		Vector3 euler = rotation.eulerAngles;
		param.PutFloat("A", euler.x);
		param.PutFloat("B", euler.y);
		param.PutFloat("C", euler.z);
		param.PutFloat("R", rot);
		var smartFox = ConnectionManager.Instance.GetSFSClient;
		if (!smartFox.IsConnected) {
			ConnectionManager.Instance.Reset();
			return;
		}
		smartFox.MySelf.Properties["("] = System.Environment.TickCount & int.MaxValue;
		smartFox.Send(new ExtensionRequest(command+"R", param, null));
	}	

	/// <summary>
	/// Position form of "R" with both speeds and no angles.
	/// </summary>
	public void AvatarStartMoveStartRotation(Vector3 position, float move, float rot) {
		SFSObject param = new SFSObject();
		param.PutFloat("X", position.x);
		param.PutFloat("Y", position.y);
		param.PutFloat("Z", position.z);
		param.PutFloat("V", move);
		param.PutFloat("R", rot);
		var smartFox = ConnectionManager.Instance.GetSFSClient;
		if (!smartFox.IsConnected) {
			ConnectionManager.Instance.Reset();
			return;
		}
		smartFox.MySelf.Properties["("] = System.Environment.TickCount & int.MaxValue;
		smartFox.Send(new ExtensionRequest(command+"R", param, null));
	}

	/// <summary>
	/// The only "R" form without V; the receiver treats a missing V as this
	/// position-and-rotation-speed case.
	/// </summary>
	public void AvatarStartMoveStartRotation(Vector3 position, float rot) {
		SFSObject param = new SFSObject();
		param.PutFloat("X", position.x);
		param.PutFloat("Y", position.y);
		param.PutFloat("Z", position.z);
		param.PutFloat("R", rot);
		var smartFox = ConnectionManager.Instance.GetSFSClient;
		if (!smartFox.IsConnected) {
			ConnectionManager.Instance.Reset();
			return;
		}
		smartFox.MySelf.Properties["("] = System.Environment.TickCount & int.MaxValue;
		smartFox.Send(new ExtensionRequest(command+"R", param, null));
	}

	/// <summary>
	/// "S" writes its Vector3 rotation argument without conversion, unlike the other senders, which
	/// take eulerAngles from a Quaternion.
	/// </summary>
	public void AvatarIsColliding(Vector3 position, Vector3 rotation) {
		SFSObject param = new SFSObject();
		param.PutFloat("X", position.x);
		param.PutFloat("Y", position.y);
		param.PutFloat("Z", position.z);
		param.PutFloat("A", rotation.x);
		param.PutFloat("B", rotation.y);
		param.PutFloat("C", rotation.z);
		var smartFox = ConnectionManager.Instance.GetSFSClient;
		if (!smartFox.IsConnected) {
			ConnectionManager.Instance.Reset();
			return;
		}
		smartFox.MySelf.Properties["("] = System.Environment.TickCount & int.MaxValue;
		smartFox.Send(new ExtensionRequest(command+"S", param, null));
	}
	#endregion
}
