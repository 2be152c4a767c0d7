/*
 * Turns chat lines that start with "/" into server extension requests for admin and guide users,
 * and applies the server's move command to the local avatar. Each outgoing request is named by the
 * "A." prefix plus one letter. Before each send, the local user's "(" property is set to the
 * current tick count. The user's authorization level is read from the "i" user property, and if
 * that property is missing every admin command is refused.
 */
using System;
using UnityEngine;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;

public class AdminCommandEventManager {
  /// <summary>
  /// Prefix shared by every extension request sent here; "K", "A" or "M" is appended to it.
  /// </summary>
  private String command = "A.";
 
  /// <summary>
  /// Only "M" is acted on; "P" and any other code are ignored.
  /// </summary>
  public void OnExtensionResponse(String cmd, SFSObject param) {
    switch(cmd) {
    case "P":
      break;
    case "M":
      MoveMe(param);
      break;
    default:
      break;
    }
  }
  /// <summary>
  /// Admins and guides return early and stay where they are. Everyone else, including users with no
  /// "i" property, is placed at X/Y/Z facing the Euler angles A/B/C. A missing key or avatar
  /// throws, and the exception is only logged.
  /// </summary>
  public void MoveMe(SFSObject param) {
    object levelobject;
    if(ConnectionManager.Instance.GetSFSClient.MySelf.Properties.TryGetValue("i", out levelobject)) {
      AuthorizationLevel mylevel = (AuthorizationLevel)levelobject;
      if(mylevel==AuthorizationLevel.ADMIN
         || mylevel==AuthorizationLevel.GUIDE) {
        return;
      }
    }
    try {
      Vector3 pos = new Vector3(param.GetFloat("X"),param.GetFloat("Y"),param.GetFloat("Z"));
      Quaternion rot = Quaternion.Euler(param.GetFloat("A"),param.GetFloat("B"),param.GetFloat("C"));
      ConnectionManager.Instance.GetAvatarManager.Avatar.GetComponent<AnimateMyAvatar>().LetsGoIdle(pos, rot);
    }  catch(Exception e) {
      Debug.Log("MoveMe "+ e);
    }
  }
  public bool SendAdminCommand(String line) {
    try {
      // Null, empty or non-slash lines are not commands, so false lets the caller treat them as
      // ordinary chat.
      if(line==null ||line.Length==0 || line[0] != '/') {
        return false;
      }
      SmartFox sfs = ConnectionManager.Instance.GetSFSClient;
      User me = sfs.MySelf;
      object levelobject;
      if(!me.Properties.TryGetValue("i", out levelobject)) {
        return false;
      }
      AuthorizationLevel mylevel = (AuthorizationLevel)levelobject;
      if(mylevel!=AuthorizationLevel.ADMIN
         && mylevel!=AuthorizationLevel.GUIDE) {
        return false;
      }
	
      // Only the first word is upper-cased, so "/kick Name" matches while the name keeps its case.
      int separator = line.IndexOf(' ');
      String command;
      if(separator == -1)
        command = line.ToUpper();
      else
        command = line.Substring(0,separator).ToUpper();
		
      if(command == "/KICK" && separator != -1) {
        SFSObject param = new SFSObject();
        param.PutUtfString("N", line.Substring(separator+1));
        // Masking with Int32.MaxValue clears the sign bit, so the stamp stays non-negative after
        // the tick count wraps.
        me.Properties["("] = Environment.TickCount & Int32.MaxValue;
        sfs.Send(new ExtensionRequest(this.command + "K",param));
        return true;
      }
      if(command == "/ADMIN_MESSAGE" && separator != -1) {
        SFSObject param = new SFSObject();
        param.PutUtfString("M", line.Substring(separator+1));
        sfs.MySelf.Properties["("] = Environment.TickCount & Int32.MaxValue;
        sfs.Send(new ExtensionRequest(this.command + "A",param));
        return true;
      }
      // Sends the local avatar's position and rotation under the same keys MoveMe reads. It
      // returns true even when there is no avatar, so the line is still consumed.
      if(command == "/MAGNET") {
        Transform avatar = ConnectionManager.Instance.GetAvatarManager.AvatarPosition();
        if(avatar!=null) {
          SFSObject param = new SFSObject();
          param.PutFloat("X",avatar.position.x);
          param.PutFloat("Y",avatar.position.y);
          param.PutFloat("Z",avatar.position.z);
          Vector3 euler = avatar.rotation.eulerAngles;
          param.PutFloat("A",euler.x);
          param.PutFloat("B",euler.y);
          param.PutFloat("C",euler.z);
          sfs.MySelf.Properties["("] = Environment.TickCount & Int32.MaxValue;
          sfs.Send(new ExtensionRequest(this.command + "M",param));
        }
        return true;
      }
      if(command == "/FOLLOW") {
        // When the line has no space, separator+1 is 0 and the whole line is taken as the user
        // name.
        User avataruser =  ConnectionManager.Instance.GetSFSClient.LastJoinedRoom.GetUserByName(line.Substring(separator+1));
        if(avataruser!=null) {
          ConnectionManager.Instance.GetAvatarManager.Follow(avataruser);
          return true;
        }
        return false;
      }
      return false;
    }
    catch(Exception) {
      return false;		
    }
  }
  /// <summary>
  /// Sends the same request as /KICK, but without the authorization check.
  /// </summary>
  public void KickUser(User user) {
    SmartFox sfs = ConnectionManager.Instance.GetSFSClient;
    User me = sfs.MySelf;
    SFSObject param = new SFSObject();
    param.PutUtfString("N", user.Name);
    me.Properties["("] = Environment.TickCount & Int32.MaxValue;
    sfs.Send(new ExtensionRequest(this.command + "K",param));
  }
  /// <summary>
  /// Sends the same request as /MAGNET, and does nothing when there is no avatar.
  /// </summary>
  public void GatherEveryone() {
    Transform avatar = ConnectionManager.Instance.GetAvatarManager.AvatarPosition();
    if(avatar!=null) {
      SmartFox sfs = ConnectionManager.Instance.GetSFSClient;
      SFSObject param = new SFSObject();
      param.PutFloat("X",avatar.position.x);
      param.PutFloat("Y",avatar.position.y);
      param.PutFloat("Z",avatar.position.z);
      Vector3 euler = avatar.rotation.eulerAngles;
      param.PutFloat("A",euler.x);
      param.PutFloat("B",euler.y);
      param.PutFloat("C",euler.z);
      sfs.MySelf.Properties["("] = Environment.TickCount & Int32.MaxValue;
      sfs.Send(new ExtensionRequest(this.command + "M",param));
    }
  }
}
