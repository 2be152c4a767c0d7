/*
 * Plays two queued camera animations with the main camera off; any key or touch switches to the
 * main camera, enables the chat and menu managers, and destroys this object.
 */
using UnityEngine;

public class Intro : MonoBehaviour 
{
    Camera mainCamera;
	
  void Awake () 
  {
    // 0.7 and 0.33333 play the clips at 70% and a third of normal speed.
    this.animation.PlayQueued("Camera1Animation").speed = 0.7f;
		
    finalAnimation = this.animation.PlayQueued("Camera2Animation");
    finalAnimation.speed = 0.33333f;
  }
	
  void Start()
  {
    mainCamera = Camera.mainCamera;
    mainCamera.enabled = false;
  }
	
  AnimationState finalAnimation;
  void Update()
  {
    if (finalAnimation == null || Input.anyKey || Input.touchCount > 0)
    {
      camera.enabled = false;
      mainCamera.enabled = true;
      enabled = false;
      
      if(ChatManager.Instance != null)
        ChatManager.Instance.enabled = true;

      InteractiveMenuManager.Instance.enabled = true;

      Destroy(this.gameObject);
    }
  }
}
