/*
 * Drives the local avatar from the on-screen joystick, the flying slider and the nav mesh agent,
 * and reports each change of motion to the server as a small delta message. Update either lets the
 * nav agent walk a click-to-move or follow path, or, when the agent is off, turns joystick input
 * into rotation, a CharacterController move, an animation and a motion code.
 * SendMovementToTheServer compares that code pair with the last one sent (oldMove, oldRotation)
 * and sends only transitions. SitDown, StandUp and the LetsGoIdle overloads change the same shared
 * state from outside, so any change to the codes must keep both sides consistent.
 */
using UnityEngine;

[RequireComponent(typeof(CharacterController))]
[RequireComponent(typeof(NavMeshAgent))]
public class AnimateMyAvatar : MonoBehaviour
{
	CharacterController controller;
	/// <summary>
	/// Enabled only by MoveToPoint or Follow; while it is enabled, Update lets it drive the avatar
	/// instead of the joystick.
	/// </summary>
	NavMeshAgent navAgent;
	GameObject nameObject;
	
	bool canMove=true;
	Vector3 moveDirection = Vector3.zero;
	string currentAnimation="idle";
	
	/// <summary>
	/// Last position, rotation and motion codes reported to the server; these are the baseline that
	/// SendMovementToTheServer compares new input against.
	/// </summary>
	Vector3 oldPosition;
	Quaternion oldQuaternion;
	float oldRotation=0;
	float oldMove=0;
	/// <summary>
	/// Seconds since the last full position report; it limits collision reports to one every 0.25
	/// s.
	/// </summary>
	float passedTime=0;
	bool useMicro=false;
	GameObject pictoMicro;
	
	Transform follow;
	
	Joystick joystick;
	FlyingControlMobil flymobil;
	
	//public vars
	public float speed=3.0f;
	public float rotationSpeed=60.0f;
	public float gravity = 20.0f;
	public float flyingSpeed=3.0f;
	
	private bool isMoving=false;
	private bool isFlying=false;
	/// <summary>
	/// Cleared on take-off and set again only by OnControllerColliderHit after landing on a
	/// Ground-tagged object; while false, MoveToPoint is ignored.
	/// </summary>
	private bool enablePath=true;
	private bool changedGround=false;
	
	void Awake()
	{
		controller=GetComponent<CharacterController>();
		navAgent=GetComponent<NavMeshAgent>();
		// All clips are stopped and moved to layer -1 so the CrossFade calls below replace one
		// another on a single layer.
		this.animation.Stop();
		follow=null;
		
		// These child paths and the scene objects named Joystick and FlyingMobil must exist;
		// otherwise Awake throws a NullReferenceException.
		nameObject = transform.FindChild("pCube1/AvatarName").gameObject;
		isFlying=false;
		currentAnimation = "idle";
		this.animation.CrossFade(currentAnimation);

		foreach (AnimationState state in GetComponent<Animation>())
		{
			state.layer = -1;
		}	
		
		canMove=true;
		oldPosition=this.transform.position;
		oldQuaternion=this.transform.rotation;
		
		pictoMicro = transform.FindChild("pCube1/ControlVolume").gameObject;
		pictoMicro.active=false;
		
		joystick = GameObject.Find("Joystick").GetComponent<Joystick>();
		flymobil = GameObject.Find("FlyingMobil").GetComponent<FlyingControlMobil>();
	}
	
	public void Start()
	{
		NavMeshHit hit;
		// Snaps the spawn point onto the nearest nav mesh point within 1 unit, using area mask 1,
		// and then turns the agent off so the CharacterController moves the avatar.
		if(NavMesh.SamplePosition(transform.position, out hit,1.0f,1))
		{
			transform.position=hit.position;
		}
		navAgent.enabled=false;
	}
	
	/// <summary>
	/// Returns the move code last sent to the server, not a speed.
	/// </summary>
	public float MovementTranslate()
	{
		return this.oldMove;
	}
	
	public float MovementRotation()
	{
		return oldRotation;
	}
	
	public bool IsMoving
	{
		get
		{
			return(this.isMoving);
		}
	}
	/// <summary>
	/// Shows the micro picto.
	/// </summary>
	/// <param name='val'>
	///display or not the volume controller picto (true) or unregister the message and hide the volume controller (false).
	/// </param>
	public	void ShowMicroPicto(bool val)
	{
		// Showing the icon always starts with the muted texture; ToggleMicro only swaps textures
		// and never changes visibility.
		useMicro=val;
		pictoMicro.active=val;
		if(val)
		{
			pictoMicro.renderer.material.mainTexture=BundleManager.Instance.muteMicro;
		}
	}
	/// <summary>
	/// Toggles the micro.
	/// </summary>
	/// <param name='val'>
	///false for muted, true for connected.
	/// </param>
	public void ToggleMicro(bool val)
	{
		if(val)
		{
			pictoMicro.renderer.material.mainTexture=BundleManager.Instance.openedMicro;			
		}
		else
		{
			pictoMicro.renderer.material.mainTexture=BundleManager.Instance.muteMicro;
		}
	}
	
	void Update()
	{
			// Camera.current is null outside rendering, so the name tag and mic icon turn to face the
			// main camera, when one exists.
			Camera mainCamera=Camera.main;
			if(mainCamera!=null)
			{
				nameObject.transform.LookAt(mainCamera.transform);
				if(useMicro)
				{
					pictoMicro.transform.LookAt(mainCamera.transform);					
				}
			}
			
			if(navAgent.enabled)
			{//goto or follow
				// The path is computed and the agent has arrived within 0.1 units: a plain goto ends
				// with an idle report, while a follow takes a new destination at the target's current
				// position, so the follower catches up in hops rather than tracking the target every
				// frame.
				if(!navAgent.pathPending && navAgent.remainingDistance<=0.1) 
				{
					if(follow==null)
					{
						LetsGoIdle();
					}
					else
					{						
						Vector3 target = follow.position ;
						navAgent.destination = target;
						ConnectionManager.Instance.GetExtensionManager.SendPathfindingInfo(this.transform.position,target);
						
					}
						
					if(currentAnimation!="idle")
					{
						currentAnimation="idle";
						this.animation.CrossFade("idle");
					}
					return;
				}
				else if(Input.GetAxis("Vertical")!=0.0f || Input.GetAxis("Horizontal")!=0.0f)
				{
					navAgent.enabled=false;
					follow=null;
				}
				else
				{
					if(currentAnimation!="walk")
					{
						currentAnimation="walk";
						this.animation.CrossFade("walk");
					}
					return;
				}
			}
			if(canMove)
			{
				// While a follow target is set, manual input is ignored.
				if(follow!=null)
				return;
				if((Input.GetKey(KeyCode.PageUp)) && (!controller.isGrounded))
				{
					isFlying=true;
					moveDirection = transform.TransformDirection(new Vector3(0, 1, 0)) * flyingSpeed;
				}
				
				if(controller.isGrounded || isFlying)
				{
					float inputModifyFactor=0;
					
					//left right
					float jostickAngle=joystick.position.x;
					// Dead zone: for |x| <= 0.4 the avatar does not turn. Only the sign of the
					// scaled value is used, so x = 0.7 gives 0.28, a factor of 1 and a turn of
					// rotationSpeed * deltaTime, which is 60 * 0.02 = 1.2 degrees at 50 fps.
					if(Mathf.Abs(jostickAngle)<=0.4)
						jostickAngle=0;
					else
						jostickAngle*=0.4f;
					
					if(jostickAngle==0.0f)
					{
						inputModifyFactor=0.0f;
					}
					else
					{
						if(jostickAngle>0.0f)
						{
							inputModifyFactor=1.0f;
						}
						else
						{
							inputModifyFactor=-1.0f;
						}
						
						navAgent.enabled=false;
						transform.Rotate(0,inputModifyFactor*rotationSpeed*Time.deltaTime,0);
					}
					
					//up down
					float motionSpeed=0.0f;
					// motionString names the animation clip, and motionSpeed is the code sent to
					// the server as move: 0 idle, 1 walk, -1 walk back, 3 run, 2 flying idle, 9
					// flying forward, -9 flying back and 4 flying run.
					string motionString="";
					// Only the sign of y and the touch count choose the gait; the stick magnitude
					// never scales the speed.
					float motionSpeedWithJoystick=joystick.position.y*0.25f;
					
					if(motionSpeedWithJoystick==0.0f)
					{
						navAgent.enabled=false;
						moveDirection = transform.TransformDirection(new Vector3(0,0,0));
						
						if(!isFlying)
						{
							motionSpeed=0.0f;
							motionString="idle";
						}						
						else
						{
							motionSpeed=2.0f;
							motionString="flyingIdle";
						}
					}
					else if(motionSpeedWithJoystick<0.0f)
					{//back
						if(!isFlying)
						{
							motionString="walkB";
							motionSpeed=-1.0f;
							moveDirection = transform.TransformDirection(new Vector3(0, 0, motionSpeed)) * speed;
						}
						else
						{
							motionString="flyingBack";
							motionSpeed=-9.0f;
							moveDirection = transform.TransformDirection(new Vector3(0, 0, -2)) * speed;
						}
						
						navAgent.enabled=false;
					}
					else if(Input.touchCount>1)
					{//run
						if(!isFlying)
						{
							motionString="run";
							motionSpeed=3.0f;
							moveDirection = transform.TransformDirection(new Vector3(0, 0, 1)) * speed*2;
						}
						else
						{
							motionString="flyingForward";
							motionSpeed=4f;
							moveDirection = transform.TransformDirection(new Vector3(0, 0, 1)) * speed*4;
						}
						navAgent.enabled=false;
					}
					else
					{//walk
						if(!isFlying)
						{
							motionString="walk";
							motionSpeed=1.0f;
							moveDirection = transform.TransformDirection(new Vector3(0, 0, motionSpeed)) * speed;
						}
						else
						{
							motionString="flyingForward";
							motionSpeed=9.0f;
							moveDirection = transform.TransformDirection(new Vector3(0, 0, 2)) * speed;
						}
						navAgent.enabled=false;
					}
					
					                                                   
					// The flying slider above zero starts flight, blocks click-to-move until
					// landing and changes each flying code into a climbing one: rest gives 5 with
					// the up clip, 9 gives 8, -9 gives 6 and 4 gives 7.
					if(flymobil.valeur>0.0f)
					{
						if(!isFlying)
						{
							isFlying=true;
							changedGround=true;
							enablePath=false;
						}
						
						if(motionSpeedWithJoystick==0.0f)
						{//updown
							
							motionString="up";
							motionSpeed=5.0f;
						}
						else if(motionSpeed==9.0f)
						{//forward
							motionSpeed=8.0f;
						}
						else if(motionSpeed==-9.0f)
						{//backward
							motionSpeed=6;
						}
						else if(motionSpeed==4f)
						{//forward
							motionSpeed=7;
						}
						
						moveDirection.y=flyingSpeed;
					}
					
		
					// Below zero the codes become descending ones (-5, -8, -6, -7), and flight
					// ends only when the controller already touches ground, so the avatar can sink
					// while still flagged as flying.
					if(flymobil.valeur<0.0f)
					{
						if(controller.isGrounded)
							isFlying=false;
						
						if(motionSpeedWithJoystick==0.0f)
						{//updown
							motionString="down";
							motionSpeed=-5.0f;
						}
						else if(motionSpeed==9.0f)
						{//forward
							motionSpeed=-8;
						}
						else if(motionSpeed==-9.0f)
						{//backward
							motionSpeed=-6;
						}
						else if(motionSpeed==4)
						{//forward
							motionSpeed=-7;
						}
						
						moveDirection.y=-flyingSpeed;
					}
					
					
					isMoving=(jostickAngle!=0.0f || motionSpeedWithJoystick!=0.0f);
					
					
					if(motionString!=currentAnimation)
					{
						currentAnimation=motionString;
						this.animation.CrossFade(currentAnimation);
					}
					
					// moveDirection is rebuilt every grounded frame, so only one frame of gravity
					// is applied here, enough to keep isGrounded true.
					if(!isFlying)
					moveDirection.y-=gravity*Time.deltaTime;
					
					controller.Move(moveDirection * Time.deltaTime);
					
					if(ConnectionManager.Instance!=null && ConnectionManager.Instance.GetExtensionManager!=null)
					{
						SendMovementToTheServer(inputModifyFactor,motionSpeed);
					}
					passedTime+=Time.deltaTime;
				}
				else
				{
					// Airborne and not flying: moveDirection is not rebuilt, so gravity builds up
					// over the frames of the fall.
					if(!isFlying)
					moveDirection.y-=gravity*Time.deltaTime;
					controller.Move(moveDirection * Time.deltaTime);
					isMoving=false;
				}
			}
		
	}
	
	/// <summary>
	/// Snaps the avatar to a given pose, ends flight and any follow, reports idle and resets the
	/// delta baseline, so the next input is sent as a fresh start.
	/// </summary>
	public void LetsGoIdle(Vector3 position, Quaternion quat)
	{		
		isFlying=false;
		navAgent.enabled=false;
		follow=null;
		transform.position=position;
		transform.rotation=quat;
		
		if(ConnectionManager.Instance.GetExtensionManager!=null)
		ConnectionManager.Instance.GetExtensionManager.AvatarIsIdle(transform.position,transform.rotation);
		oldMove=0;
		oldRotation=0;
		passedTime=0;
		oldPosition=transform.position;
		oldQuaternion=transform.rotation;
		
	}
	
	/// <summary>
	/// Same idle report, end of follow and baseline reset as the overload above, but the pose and
	/// the flying flag stay as they are.
	/// </summary>
	public void LetsGoIdle()
	{	
		
		navAgent.enabled=false;
		follow=null;
		
		if(ConnectionManager.Instance.GetExtensionManager!=null)
		ConnectionManager.Instance.GetExtensionManager.AvatarIsIdle(transform.position,transform.rotation);
		oldMove=0;
		oldRotation=0;
		passedTime=0;
		oldPosition=transform.position;
		oldQuaternion=transform.rotation;
	}
	
	void SendMovementToTheServer(float rot, float move)
	{
		// While touching a wall, no deltas are sent; the absolute pose is sent at most every 0.25
		// s and only if it changed. The baseline is zeroed so that, once free, any input counts as
		// a new start.
		if((controller.collisionFlags & CollisionFlags.Sides)!=0)
		{
			if(passedTime>=0.25f)
			{
				if(oldPosition!=transform.position || oldQuaternion!=transform.rotation)
				{
					ConnectionManager.Instance.GetExtensionManager.AvatarIsColliding(transform.position,transform.rotation.eulerAngles);
					passedTime=0;
					oldMove=0;
					oldRotation=0;
					oldPosition=transform.position;
					oldQuaternion=transform.rotation;
				}
			}
			return;
		}
		// An unchanged code pair sends nothing; every branch below handles one transition from the
		// old pair to the new one.
		if(move==oldMove && rot==oldRotation)
			return;
		
		if(move==0.0f && rot==0.0f)
		{
			
			// Going from moving only to still sends a stop with the position, from turning only it
			// sends the rotation, and from both it sends a full idle pose.
			if(oldMove!=0 && oldRotation==0)
			{
				
				ConnectionManager.Instance.GetExtensionManager.AvatarStopMove(transform.position);
				oldMove=0;
				
				oldPosition=transform.position;
			}
			else if(oldMove==0 && oldRotation!=0)
			{
				ConnectionManager.Instance.GetExtensionManager.AvatarStopRotation(transform.rotation);
				
				oldRotation=0;
				oldQuaternion=transform.rotation;
			}
			else if(oldMove!=0 && oldRotation!=0)
			{
				ConnectionManager.Instance.GetExtensionManager.AvatarIsIdle(transform.position,transform.rotation);
				
				oldMove=0;
				oldRotation=0;
				passedTime=0;
				oldPosition=transform.position;
				oldQuaternion=transform.rotation;
			}
			
		}
		else if(move!=0.0f && rot!=0.0f)
		{//start move and start rotation
			
			if(oldMove==0 && oldRotation==0)
			{
				
				ConnectionManager.Instance.GetExtensionManager.AvatarStartMoveStartRotation(move,rot);
				
				oldMove=move;
				oldRotation=rot;
			}
			else if(oldMove!=0 && oldRotation==0)
			{
				// Already moving and now turning too: the position anchors the message, and the
				// move code goes with it only if it changed. For example, old (1, 0) and new (1,
				// 1) sends the position and rot 1.
				if(move==oldMove)
				ConnectionManager.Instance.GetExtensionManager.AvatarStartMoveStartRotation(transform.position,rot);
				else
				{
					ConnectionManager.Instance.GetExtensionManager.AvatarStartMoveStartRotation(transform.position,move,rot);
					oldMove=move;
				}
				
				oldPosition=transform.position;
				oldRotation=rot;
			}
			else if(oldMove==0 && oldRotation!=0)
			{
				if(rot==oldRotation)
				ConnectionManager.Instance.GetExtensionManager.AvatarStartMoveStartRotation(transform.rotation,move);
				else
				{
					ConnectionManager.Instance.GetExtensionManager.AvatarStartMoveStartRotation(transform.rotation,move, rot);
					oldRotation=rot;
				}
				
				oldQuaternion=transform.rotation;
				oldMove=move;
			}
			else
			{
				// Both codes were non-zero before and the pair differs, so the full pose and both
				// codes are resent and the throttle timer restarts.
				if(move!=oldMove || rot!=oldRotation)
				{
					ConnectionManager.Instance.GetExtensionManager.AvatarStartMoveStartRotation(transform.position,transform.rotation,move,rot);
					oldPosition=transform.position;
					oldQuaternion=transform.rotation;
					oldMove=move;
					oldRotation=rot;
					passedTime=0;
				}
			}		
			
		}
		else if(move!=0.0f && rot==0.0f)
		{//start move only
			
			if(oldMove==0 && oldRotation==0)
			{
				ConnectionManager.Instance.GetExtensionManager.AvatarStartMove(move);
				
				oldMove=move;
			}
			else if(oldMove!=0 && oldRotation!=0)
			{
				// Turning stops while moving goes on: if the gait is the same, only the final
				// rotation is needed; otherwise the full pose and the new move code are sent.
				if(oldMove==move)
				{
					ConnectionManager.Instance.GetExtensionManager.AvatarStopRotationContinueMove(transform.rotation);
					oldRotation=0;
					oldQuaternion=transform.rotation;
				}
				else 
				{
				
				ConnectionManager.Instance.GetExtensionManager.AvatarStopRotationContinueMove(transform.position,transform.rotation,move);
					
				oldMove=move;
				oldRotation=0;
				oldPosition=transform.position;
				oldQuaternion=transform.rotation;
				passedTime=0;
				
				}
			}
			else if(oldMove!=0 && oldRotation==0)
			{
				if(move!=oldMove)
				{
					ConnectionManager.Instance.GetExtensionManager.AvatarStartMove(transform.position,move);
					oldMove=move;
					oldPosition=transform.position;
				}
			}
			else if(oldMove==0 && oldRotation!=0)
			{
				ConnectionManager.Instance.GetExtensionManager.AvatarStartMove(transform.rotation,move);
				oldMove=move;
				oldQuaternion=transform.rotation;
			}
		}
		else
		{//use to start rotation only 
			
			// Rot is always -1 or 1 here, the sign of the joystick turn factor.
			if(oldMove==0 && oldRotation==0)
			{
				ConnectionManager.Instance.GetExtensionManager.AvatarStartRotation(rot);
				oldRotation=rot;
			}
			else if(oldMove==0 && oldRotation!=0)
			{
				if(rot!=oldRotation)
				{
					ConnectionManager.Instance.GetExtensionManager.AvatarStartRotation(transform.rotation,rot);
					oldQuaternion=transform.rotation;
					oldRotation=rot;
				}					
			}
			else if(oldMove!=0 && oldRotation!=0)
			{
				if(oldRotation==rot)
				{
					ConnectionManager.Instance.GetExtensionManager.AvatarStopMoveContinueRotation(transform.position);
					oldMove=0;
					oldPosition=transform.position;
				}
				else
				{
					ConnectionManager.Instance.GetExtensionManager.AvatarStopMoveContinueRotation(transform.position,transform.rotation,rot);
					oldQuaternion=transform.rotation;
					oldMove=0;
					oldRotation=rot;
					oldPosition=transform.position;
					passedTime=0;
				}
				
			}
			else if(oldMove!=0 && oldRotation==0)
			{
				ConnectionManager.Instance.GetExtensionManager.AvatarStartRotation(transform.position,rot);
				oldRotation=rot;
				oldPosition=transform.position;
				
			}
			
		}
	
		
		
	}
	
	/// <summary>
	/// Sitting blocks manual control and turns off collision detection. Nothing is sent to the
	/// server here, and StandUp undoes the flags.
	/// </summary>
	public void SitDown(Vector3 sitPos, Quaternion sitRot)
	{
		canMove=false;
		if(navAgent.enabled)
		{
			navAgent.enabled=false;
		}
		
		controller.detectCollisions=false;
		currentAnimation="sit";		
		this.animation.CrossFade(currentAnimation);
		transform.rotation=sitRot;
		transform.position=sitPos;
	}
	
	public void StandUp(Vector3 standPos)
	{
		canMove=true;
		controller.detectCollisions=true;
		transform.position=standPos;
		this.animation.Stop();
		currentAnimation="idle";
		this.animation.Play(currentAnimation);
	}
	
	/// <summary>
	/// Applies a final rotation and drops back to idle; it does not touch the delta baseline.
	/// </summary>
	public void StopTurning(Quaternion rot)
	{
		if(currentAnimation!="idle")
		{
			this.animation.Stop();
			currentAnimation="idle";
			this.animation.Play(currentAnimation);
		}
		
		transform.rotation=rot;
		
	}

	/// <summary>
	/// Debug text with the last reported state and the real time since startup.
	/// </summary>
	public override string ToString ()
	{
		return "Position : "+oldPosition.ToString()+"  Rotation :  "+oldQuaternion.ToString()+"  Mouvement : "+oldMove +"  Orientation : "+oldRotation + "             " + (Time.realtimeSinceStartup);
	}
	
	/// <summary>
	/// Moves to point.
	/// </summary>
	/// <param name='point'>
	/// destination.
	/// </param>
	public void MoveToPoint(Vector3 point)
	{
		// Click-to-move is refused while flying and after a take-off until a landing on Ground has
		// set enablePath again.
		if(isFlying==false && enablePath)
		{
			if(navAgent.enabled==false)
			{
				navAgent.enabled=true;
			}
			navAgent.destination=point;
			
			ConnectionManager.Instance.GetExtensionManager.SendPathfindingInfo(this.transform.position,point);
			
			if(currentAnimation!="walk")
			{
				this.animation.Stop();
				currentAnimation="walk";
				this.animation.Play(currentAnimation);
			}
		}
		
		
	}
	/// <summary>
	/// Follow the specified theOneToFollow.
	/// </summary>
	/// <param name='theOneToFollow'>
	/// destination object reference.
	/// </param>
	public void Follow(Transform theOneToFollow)
	{
		// Unlike MoveToPoint, this does not check the flying or enablePath flags. Update keeps
		// moving the destination to the target each time the agent arrives.
		follow=theOneToFollow;
		
		Vector3 targetPos=follow.position;
		
		if(navAgent.enabled==false)
		{
			navAgent.enabled=true;
		}
		navAgent.destination=targetPos;
		
		ConnectionManager.Instance.GetExtensionManager.SendPathfindingInfo(this.transform.position,targetPos);
		
		if(currentAnimation!="walk")
		{
			this.animation.Stop();
			currentAnimation="walk";
			this.animation.Play(currentAnimation);
		}
	}
	
	void OnControllerColliderHit(ControllerColliderHit hit)
    {
		if(isFlying==false)
		{
			// After flight has ended, the first controller hit on a Ground-tagged object allows
			// click-to-move again.
			if(changedGround && !enablePath)
			{
				if(hit.gameObject.tag=="Ground")
				{
					changedGround=false;
					enablePath=true;
				}
			}
		}
    }
	
}

/// <summary>
/// Bundles a pose, the move and rot codes and a command string into one movement record.
/// </summary>
public class MovementOrder
{
	public float move;
	public float rot;
	public Vector3 position;
	public Quaternion rotation;
	
	public string cmd;
	
	public MovementOrder(Vector3 p, Quaternion q, float mm, float mr, string c)
	{
		position=p;
		rotation=q;
		move=mm;
		rot=mr;
		cmd=c;
	}
}
