/*
 * Orbit camera that trails the avatar, rotates on a one-finger drag, zooms on a two-finger pinch,
 * and glides between the avatar and another object. SetTarget(t, objet) only records start and end
 * poses and raises changeTarget; LateUpdate then interpolates over smooth seconds through
 * smoothChange before resuming normal tracking. Dragging and pinching are ignored while the
 * joystick or fly buttons are in use, and both controls are read from objects found by name in
 * Start. The deplacer flag remembers a manual drag, so the camera keeps that angle until movement
 * input resumes.
 */
using UnityEngine;
using Sfs2X.Entities;

public class CameraAlvilorQuiRessembleARien : MonoBehaviour {
  public Transform target;
  public Transform saveTarget;
  public float AvatarDistance = 10f;
  public float CatheDistance = 10f;
  public float AvatarMaxDistance = 20f;
  public float CatheMaxDistance = 220.0f;
  public float CatheMinDistance = 134.0f;
  public float AvatarMinDistance = 1f;
  public float height = 0.5f;
  public int zoomRate = 40;
  public float heightDamping = 2.0f;
  public float rotationDamping = 3.0f;
  public float xSpeed = 200.0f;
  public float ySpeed = 200.0f;
  /// <summary>
  /// Distance from the target used each frame, clamped to minDistance..maxDistance;
  /// AvatardesiredDistance keeps the avatar's value across target switches.
  /// </summary>
  private float desiredDistance;
  private float AvatardesiredDistance;
  private float maxDistance;
  private float minDistance;
  private Quaternion currentRotation;
  private Quaternion AvatarcurrentRotation;
  private Quaternion CathecurrentRotation;
  /// <summary>
  /// Pitches strictly between 80 and MaxDeg degrees are refused. The camera therefore looks down at
  /// most 80 degrees, or up at most 70 when MaxDeg is 290.
  /// </summary>
  private float MaxDeg ;
  private float xDeg  = 0.0f;
  private float yDeg  = 0.0f;
  private bool  init  = true;
  /// <summary>
  /// Set after a drag or while focused on another object. It keeps the follow branch from
  /// overriding the dragged angle until joystick or fly input arrives.
  /// </summary>
  private bool  deplacer = false;
  private bool  changeTarget = false;  
	
  private float  temps = 0.0f;
  private bool   justCanged = false;  
  /// <summary>
  /// posidep/rotdep are the transition's end pose and savePos/saveRot its start.
  /// avatarPos/avatarRot hold the camera pose last used on the avatar, so a return glides back to
  /// it.
  /// </summary>
  private Vector3 posidep;
  private Vector3 savePos;  
  private Vector3 avatarPos;
  private Quaternion rotdep;
  private Quaternion saveRot;
  private Quaternion avatarRot;
  private AudioListener listener;
  private float progress = 0.0f;
  private float dist = 0.0f;
  private float speed = 0.0f;  
  public float smooth = 1.0f;  
  
  private Transform AvatarTrans;
  
  // Player logic to know which target the camera should fcus on 
  // (handles dual drite/cathe in the same camera)
  private string currentObject ="";
  
  private Joystick joystick;
  private FlyingControlMobil flymobil;
	
  void Start () {
    Vector3 euler = transform.eulerAngles;
    xDeg = euler.x;
    yDeg = euler.y;
    this.desiredDistance = AvatarDistance;
    this.AvatardesiredDistance = this.desiredDistance;

    listener = this.GetComponent<AudioListener>();
    currentObject = "avatar";
    // Both named objects must exist in the scene, because LateUpdate reads them every frame.
    joystick = GameObject.Find("Joystick").GetComponent<Joystick>();
    flymobil = GameObject.Find("FlyingMobil").GetComponent<FlyingControlMobil>();
  }

  // This should be called to reactivate the camera when you come back 
  // from interactions with various online & interactive elements
  void OnEnable () {
    // With init set, the next frame goes through the follow branch and captures the avatar
    // transform again.
    init = true;
    camera.enabled = true;
    if(listener != null)
      listener.enabled = true;
  }

  // This should be called to deactivate the camera when you are no 
  // longer in world view (checking bourses for instance)
  void OnDisable () {
    camera.enabled = false;
    if(listener != null)
      listener.enabled = false;
  }
	
  void LateUpdate () {   
    // If the camera is dormant, don't update it
    if (!target) {
      return;
    }
    
    // Store me at startup
    if(init && currentObject == "avatar") 
      AvatarTrans = target.parent;
      
    // Move the camera progressively to a new target (avatar => cathe or 
    // cathe => avatar). the camera is focused on this target during the
    // time it takes to move from one to the other)    
    if(changeTarget && !init) {     
      // Do this on the first iteration only	
      if(justCanged) {
        if( currentObject == "avatar" ) {
          AvatarTrans.GetComponent<AnimateMyAvatar>().enabled = true;
        }
        else {
          AvatarTrans.GetComponent<AnimateMyAvatar>().enabled = false;
        }
        justCanged = !justCanged;
        temps = Time.time;                       
        // speed*elapsed/dist gives rate of about elapsed/smooth. With smooth 1 and 0.5 s gone,
        // rate is about 0.5, and Lerp and Slerp clamp anything past 1. A zero distance makes rate
        // 1, so the camera jumps straight to the end.
        dist = (savePos - posidep).sqrMagnitude;
        speed = dist/(this.smooth);
        progress = Time.deltaTime * speed;
      }
      if( Time.time >= temps+this.smooth) {
        changeTarget = !changeTarget;
      }
      else {
        progress += Time.deltaTime * speed;
      }
      float rate = dist > 0.0f ? progress/dist : 1.0f;
      smoothChange(savePos,posidep,saveRot,rotdep,rate);
    }
    else {  // Move / resume to a set camera position and values
      // Only the avatar resets the pitch bound and distance limits; for any other focus the last
      // limits stay.
      if(currentObject == "avatar") 
      {
        this.MaxDeg = 290.0f;
        this.desiredDistance = AvatardesiredDistance;
        this.minDistance = AvatarMinDistance;
        this.maxDistance = AvatarMaxDistance;
      }
      
      // Pinch zoom with 2 fingers while the virtual controls are idle
      if( !MapManager.Instance.enabled && Input.touchCount == 2 ) 
      {
        if(joystick.position.x == 0) 
        {
          if(joystick.position.y == 0) 
          {
            if(flymobil.valeur == 0) 
            {
              // Store both touches.
              Touch touchZero = Input.GetTouch(0);
              Touch touchOne = Input.GetTouch(1);

              // Find the position in the previous frame of each touch.
              Vector2 touchZeroLastPos = touchZero.position - touchZero.deltaPosition;
              Vector2 touchOneLastPos = touchOne.position - touchOne.deltaPosition;


              // Find the magnitude of the vector (the distance) between the touches in each frame.
              Vector2 currentTouchesDist = touchZero.position - touchOne.position;
              Vector2 lastTouchesDist = touchZeroLastPos - touchOneLastPos;

              // Find the difference in the distances between each frame. 

              desiredDistance += (currentTouchesDist.magnitude - lastTouchesDist.magnitude)*0.01f * Time.deltaTime * zoomRate * Mathf.Abs(desiredDistance);
            }
          }
        }
      }
			
      // Starts at the target and backs off along the chosen rotation below, so the camera ends
      // desiredDistance from it.
      transform.position = target.position;
      
      desiredDistance = Mathf.Clamp(desiredDistance, minDistance, maxDistance);

      var currentHeight = transform.position.y;  

      // Apply rotations when using drag inputs (not zoom) on screen
      if(!MapManager.Instance.enabled && joystick.position == Vector2.zero
         && flymobil.valeur == 0.0f
         && Input.touchCount == 1
         && Input.GetTouch(0).phase != TouchPhase.Stationary )
      {
        deplacer = true;
        
        Touch touch = Input.GetTouch(0);
        // The chat and route windows take GUI coordinates with y measured from the top, so y is
        // flipped; the other two checks take raw screen positions.
        Vector2 coords = new Vector2(touch.position.x, Screen.height - touch.position.y);
        
        if ( !ChatManager.Instance || ( !ChatManager.Instance.IsPositionInsideTheWindow(coords) &&
            !InteractiveObject.IsPositionInsideTheWindow(touch.position) &&
            !ParcoursManager.Instance.IsPositionInsideTheWindow(coords) && 
            !InteractiveMenuManager.Instance.IsPositionInsideTheWindow(touch.position) ))
          {
            // Drag deltas are per-frame increments added to the current angles, not absolute
            // angles.
            xDeg = touch.deltaPosition.x * xSpeed * .01f;
            yDeg = touch.deltaPosition.y * ySpeed * .01f;
          }
          else {
            xDeg = 0;
            yDeg = 0;
          }
          Vector3 euler = transform.eulerAngles;
          
          // Example: a pitch of 75 dragged to 85 falls inside the band, and 75 is nearer 80 than
          // 290, so it snaps to 80.
          var goalH = euler.x-yDeg;
          if(goalH< this.MaxDeg && goalH>80.0f) {
            if(Mathf.Abs(euler.x-this.MaxDeg) > Mathf.Abs(euler.x-80.0f))
              goalH = 80.0f;
            else
              goalH = this.MaxDeg;
          }
          
          this.currentRotation = Quaternion.Euler(goalH,
                                                  (xDeg+euler.y), 0);

          
          if( currentObject == "avatar" )
            this.AvatarcurrentRotation = this.currentRotation;
          else
            if( currentObject == "cathe" )
            this.CathecurrentRotation = this.currentRotation;
        
        transform.position = transform.position - (this.currentRotation * Vector3.forward * desiredDistance);          
      }
      // Avatar following:
      else if((joystick.position.x != 0 || init 
               || (joystick.position.y != 0 || this.deplacer == false)
               || flymobil.valeur != 0.0f ) && currentObject == "avatar") 
      {
        deplacer = false;

        // Aims 20 degrees below the avatar's pitch along its heading, easing toward that at
        // rotationDamping per second.
        var wantedRotationAngle = target.eulerAngles.y;
        var wantedHeightAngle   = target.eulerAngles.x + 20.0f;
        var wantedHeight        = target.position.y + height;

        var currentRotationAngle = transform.eulerAngles.y;
        var currentHeightAngle   = transform.eulerAngles.x;

        // Damp the rotation around the y-axis
        currentRotationAngle = Mathf.LerpAngle (currentRotationAngle, wantedRotationAngle, rotationDamping * Time.deltaTime);
        currentHeightAngle   = Mathf.LerpAngle (currentHeightAngle, wantedHeightAngle, rotationDamping * Time.deltaTime);

        // Damp the height
        currentHeight = Mathf.Lerp (currentHeight, wantedHeight, heightDamping * Time.deltaTime);

        this.AvatardesiredDistance = desiredDistance;
        
        if(changeTarget && !init) {   				   
          currentRotation = this.AvatarcurrentRotation;
        }
        else {
          this.currentRotation = Quaternion.Euler(currentHeightAngle, currentRotationAngle, transform.eulerAngles.z);
          this.AvatarcurrentRotation = this.currentRotation; 
        }
				
        // The first follow pass ends initialization; only after that does SetTarget(t, objet) plan
        // glides.
        init = false;
        
        transform.position -= this.currentRotation * Vector3.forward * desiredDistance;
        
      }      
      else {   // "cathe" zoom                                               
        // Idle: holds the rotation saved for the current focus, or the camera's own rotation for
        // an unnamed focus.
        if(currentObject == "avatar") {
          currentRotation = this.AvatarcurrentRotation;
          this.AvatardesiredDistance = this.desiredDistance;						
        }
        else if(currentObject == "cathe"){                    
          deplacer = true;
          currentRotation = this.CathecurrentRotation;
        }     
        else {
          deplacer = true;          
          currentRotation = transform.rotation;        
        }
        
        transform.position -=  currentRotation * Vector3.forward  *  desiredDistance;
      }
      
      // Because it is cleared here, a SetTarget call made during initialization never starts a
      // glide.
      changeTarget = false;
      transform.LookAt(target);
    }
  }
  
  /// <summary>
  /// Re-enables the component, which runs OnEnable and sets init, and switches the target at once.
  /// </summary>
  public Transform SetTarget(Transform t) {
    enabled = true;
    target = t;
    return t;
  }
  
  /// <summary>
  /// During initialization the target is left unchanged and the focus is forced to "avatar".
  /// Otherwise the current camera pose becomes the start, and the end is the saved avatar pose or
  /// t's own pose. The avatar pose is saved after the end is chosen, so leaving the avatar records
  /// where to come back to.
  /// </summary>
  public Transform SetTarget(Transform t, string objet) {
    changeTarget = true;

    if(!init) {
      if(objet == "avatar") {      
        posidep = avatarPos;
        rotdep = avatarRot;
      }
      else {
        posidep = t.position;
        rotdep = t.rotation;
      }
      savePos = transform.position;
      saveRot = transform.rotation;
      target = t;
      saveTarget = t;
    }
    else {
      saveTarget = target;
      objet = "avatar";
    }
    
    if(this.currentObject == "avatar") {
      avatarPos = transform.position;
      avatarRot = transform.rotation;
    }
    
    this.currentObject = objet;
    justCanged = true;
    
    return t;
  }
  
  /// <summary>
  /// Position is interpolated linearly and rotation spherically, both by the same rate.
  /// </summary>
  private  void smoothChange(Vector3 startpos, Vector3 EndPosition, Quaternion startrot, Quaternion EndRotation, float rate) {    
    transform.position = Vector3.Lerp(startpos,EndPosition,rate);   
    transform.rotation = Quaternion.Slerp(startrot,EndRotation,rate);
  }   
}	
