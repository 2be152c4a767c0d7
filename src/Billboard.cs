/*
 * Turns this object toward the main camera after that camera renders.
 */
using UnityEngine;

//Orients sprites/texts to the main camera
public class Billboard : MonoBehaviour {
	void Start () {

	}
	
	void OnPostRender() {
		if (Camera.current == Camera.main) {
			transform.LookAt(Camera.main.transform);
		}
	}
}
