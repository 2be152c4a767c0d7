using UnityEngine;

public class FlyingControlMobil : MonoBehaviour 
{
  // Returns "up" and "down" with zero for standby and "-1" to "1" for movement
  public float valeur;
  
  // The guitextures for the left and right mobile control button
  private GUITexture guiUp;       
  private GUITexture guiDown;

  // The following gets inited only if there is a child named "Up"
  // and another one called "Down" 
  void Awake () 
  {
    guiUp = transform.Find("Up").GetComponent<GUITexture>();
    guiDown = transform.Find("Down").GetComponent<GUITexture>();

    if (guiUp.texture == null || guiDown.texture == null)
    {
      Debug.LogError("Flying Mobile Controller not present.");
      gameObject.active = false;
      return;
    }
  }

  // Making the controller react to each frame
  void Update () 
  {
    // How many fingers?
    int fingers = Input.touchCount;

    // if there is at least one, otherwise zero
    if (fingers != 0) 
    {
      // look all the active fingers, up to the first one on a button...
      for(int i=0;i<fingers;i++)
      {
        // take one
        Touch finger = Input.GetTouch(i);

        // to see if it is over the left or right buttons.
        if (guiUp.HitTest(finger.position)) 
        {
          valeur = 1f;
          break;
        }
        else if (guiDown.HitTest(finger.position)) 
        {
          valeur = -1f;
          break;
        }
        else 
        {
          valeur = 0f;
        }
      }
    }
    else 
    {
      valeur = 0f;
    }
  }

  // Function to enable the controller
  public void Enable () 
  {
    enabled = true;
  }

  // Function to disable it
  public void Disable () 
  {
    enabled = false;
  }
}
