/*
 * Creates, places and destroys the local avatar and the avatars of remote users. Each avatar's
 * GameObject is stored in its user's Properties under "GO", which is how later calls find it and
 * how duplicate creation is detected. The local avatar is built once and kept across scene loads.
 * Entering a room then positions it, asks the server extension for the remote avatars and sets up
 * the microphone icon.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class AvatarManager {
	//byte variable (SFS specificity)
	private byte sexe;
	
	//GameObject for each avatar/camera target
	public GameObject Avatar {
		get {return myAvatar;}
	}
	private GameObject cameraTarget, myAvatar;
	
	public AvatarManager() {
	}
	
	/// <summary>
	/// Only the offline path reads this value; online, CreateMyAvatar replaces it with the user
	/// property "S".
	/// </summary>
	public void SetSexe(byte s) {
		sexe = s;
	}

	//Prepare avatar structure
	private bool CreateMyAvatar() {		
		// The avatar survives scene loads, so later calls reuse the existing one.
		if (myAvatar != null) {
			return true;
		}
		
		Transform avatarTransform;
		// A non-null extension manager means a server connection exists.
		if (ConnectionManager.Instance.GetExtensionManager != null) { //Online mode
			Sfs2X.Entities.User user = ConnectionManager.Instance.GetSFSClient.MySelf;
			var prop = user.Properties;
			
			//retrieves sexe if it exists
			object s;
			
			// When the "S" property is missing, the value defaults to 0, which selects the male
			// prefab.
			if (prop.TryGetValue("S", out s)) {
				sexe = (byte)s;
			} else {
				sexe = 0;
			}
			
			if (sexe == 0) { //boy
				avatarTransform = (Transform)GameObject.Instantiate(BundleManager.Instance.clientAvatarMalePrefab);
			}
			else {
				avatarTransform = (Transform)GameObject.Instantiate(BundleManager.Instance.clientAvatarFemalePrefab);
			}
		
			//reference gameObject
			myAvatar = avatarTransform.gameObject;
			prop["GO"] = myAvatar;
		
			myAvatar.name = "Avatar" + user.Name;
		
			//avatar name display
			TextMesh[] avNames = myAvatar.GetComponentsInChildren<TextMesh>();
			// The first TextMesh found under the prefab is treated as the name tag.
			avNames[0].text = user.Name;
		}
		else { //Offline mode
			if (sexe == 0) { //boy
				avatarTransform = (Transform)GameObject.Instantiate(BundleManager.Instance.clientAvatarMalePrefab);
			}
			else {
				avatarTransform = (Transform)GameObject.Instantiate(BundleManager.Instance.clientAvatarFemalePrefab);
			}
			
			myAvatar = avatarTransform.gameObject;
			
			myAvatar.name = "Avatar";
			
			TextMesh[] avNames = myAvatar.GetComponentsInChildren<TextMesh>();
			avNames[0].text = " ";
		}
		
		myAvatar.tag = "Player";
		cameraTarget = myAvatar.transform.FindChild("pCube1").gameObject;
		
		GameObject.DontDestroyOnLoad(myAvatar);
		InteractiveMenuManager.Instance.SetAvatar(myAvatar.GetComponent<AnimateMyAvatar>());
		
		return true;
	}
	
	//Set position and setup of the client avatar
	public void MyAvatarEnterRoom(Transform startingPos) {
		if (!CreateMyAvatar()) {
			return;
		}
		
		Transform myTransform = myAvatar.transform;
		myTransform.position = startingPos.position;
		myTransform.rotation = startingPos.rotation;
		
		//Ask to retrieve remote avatar
		if (ConnectionManager.Instance.GetExtensionManager != null) {
			AnimateMyAvatar animMyAv = myAvatar.GetComponent<AnimateMyAvatar>();
			// The avatar's current position, rotation and movement codes are sent along with the
			// request.
			ConnectionManager.Instance.GetExtensionManager.GetRemoteAvatars(myTransform.position, myTransform.rotation, animMyAv.MovementTranslate(), animMyAv.MovementRotation());
		}
		
		//Push avatar to camera setup
		Camera.main.SendMessage("SetTarget", cameraTarget.transform);
		
		// A null client or a missing "m" variable throws, and any exception leaves the icon
		// hidden.
		try {
			var cli = ConnectionManager.Instance.GetSFSClient;
			if (cli != null && cli.MySelf.GetVariable("m").GetBoolValue()) {
				EnableMicroPicto(true);
			}
			else {
				EnableMicroPicto(false);
			}
		}
		catch (Exception) {
			EnableMicroPicto(false);
		}
	}
	
	//Prepare client avatar for external plugging
	public void MyAvatarEnterRoom() {
		// Works like the overload above but leaves the avatar's position and the camera target
		// unchanged.
		if (!CreateMyAvatar()) {
			return;
		}
		
		Transform myTransform = myAvatar.transform;
		AnimateMyAvatar animMyAv = myAvatar.GetComponent<AnimateMyAvatar>();
		if (ConnectionManager.Instance.GetExtensionManager != null) {
			ConnectionManager.Instance.GetExtensionManager.GetRemoteAvatars(myTransform.position, myTransform.rotation, animMyAv.MovementTranslate(), animMyAv.MovementRotation());
		}
		
		try {
			var cli = ConnectionManager.Instance.GetSFSClient;
			// A null client throws here and is caught like the other failures.
			if (cli.MySelf.GetVariable("m").GetBoolValue()) {
				EnableMicroPicto(true);
			}
			else {
				EnableMicroPicto(false);
			}
		}
		catch (Exception) {
			EnableMicroPicto(false);
		}
	}
	
	//Destroy client avatar
	public void DestroyMyAvatar() {
		if (myAvatar != null) {
			// Disabling the script stops its updates before Destroy takes effect at the end of the
			// frame.
			myAvatar.GetComponent<AnimateMyAvatar>().enabled = false;
			GameObject.Destroy(myAvatar);
			myAvatar = null;
		}
	}
	
	//Add a new remote avatar unless it already exists
	public bool RemoteAvatarEnterRoom(Sfs2X.Entities.User user, Vector3 pos, Quaternion quat, float move, float rot, byte sex, bool isSitting, bool isMicroOpen) {
		//Ignore already created avatar
		if (user.Properties.ContainsKey("GO")) {
			return true;
		}
		
		Transform remoteAvatarTransform;
		if (sex == 0) { //boy
			remoteAvatarTransform = (Transform)GameObject.Instantiate(BundleManager.Instance.remoteAvatarMalePrefab, pos, quat);
		}
		else {
			remoteAvatarTransform = (Transform)GameObject.Instantiate(BundleManager.Instance.remoteAvatarFemalePrefab, pos, quat);
		}
		GameObject remoteAvatar = remoteAvatarTransform.gameObject;
	
		//Settings
		remoteAvatar.name = "Avatar" + user.Name;
		user.Properties["GO"] = remoteAvatar;
		
		AnimateRemoteAvatar animRemoteAv = remoteAvatar.GetComponent<AnimateRemoteAvatar>();
		// Seeds the movement codes directly, so the new avatar continues its current motion
		// without waiting for an order.
		animRemoteAv.SetMovementValues(move, rot);
		
		//Name display
		TextMesh[] avNames = remoteAvatar.GetComponentsInChildren<TextMesh>();
		avNames[0].text = user.Name;
		
		try {
			// ShowMicroPicto resets the icon to muted, so ToggleMicro must be called after it.
			if (user.GetVariable("m").GetBoolValue()) {
				animRemoteAv.ShowMicroPicto(true);
				animRemoteAv.ToggleMicro(isMicroOpen);
			}
			else {
				animRemoteAv.ShowMicroPicto(false);
			}
		}
		catch (Exception) {
			animRemoteAv.ShowMicroPicto(false);
		}
		
		if (ChatManager.Instance != null) {
			ChatManager.Instance.RemoteUserEnterRoom(user);
		}
	
		return true;
	}
	
	//Destroy remote avatar
	public void RemoteAvatarLeaveRoom(Sfs2X.Entities.User user) {
		// The chat is told even when the user has no avatar.
		if (ChatManager.Instance != null) {
			ChatManager.Instance.RemoteUserLeaveRoom(user);
		}
		
		object theGameObject;
		if (user.Properties.TryGetValue("GO", out theGameObject)) {
			GameObject remoteAvatar = (GameObject)theGameObject;
			
			VisitEventManager.CleanGuideList(remoteAvatar);
			
			GameObject.Destroy(remoteAvatar);
			// Removing the key lets a later RemoteAvatarEnterRoom build the avatar again.
			user.Properties.Remove("GO");
		}
	}
	
	//Display or not the microphone picto above the head of the client avatar
	public void EnableMicroPicto(bool val) {
		if (myAvatar != null) {
			myAvatar.GetComponent<AnimateMyAvatar>().ShowMicroPicto(val);
		}
	}
	
	//Display asked picto above the head of the client avatar
	public void ToggleMicro(bool val) {
		if (myAvatar != null) {
			myAvatar.GetComponent<AnimateMyAvatar>().ToggleMicro(val);
		}
	}
	
	public void Follow(Sfs2X.Entities.User user) {
		object goObject;
		// Does nothing unless both the local avatar and the user's avatar exist.
		if (myAvatar != null && user.Properties.TryGetValue("GO", out goObject)) {
			GameObject go = goObject as GameObject;
			myAvatar.GetComponent<AnimateMyAvatar>().Follow(go.transform);
		}
	}
	
	public Transform AvatarPosition() {
		if (myAvatar != null) {
			return myAvatar.transform;
		}
		
		return null;
	}
	
}
