/*
 * Turns this object toward the main camera each frame, after the updates.
 */
using UnityEngine;

//Orients sprites/texts to the main camera
public class Billboard : MonoBehaviour {
	void Start () {

	}
	
	void LateUpdate() {
		Camera mainCamera = Camera.main;
		if (mainCamera != null) {
			transform.LookAt(mainCamera.transform);
		}
	}
}
