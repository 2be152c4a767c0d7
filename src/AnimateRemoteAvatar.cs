/*
 * Plays back a remote avatar's motion from a queue of movement orders. Each public enqueue method
 * pushes one order tagged with a one-letter command. FixedUpdate takes at most one order per
 * physics step and applies its position, rotation and move and rotation codes. Between orders, the
 * last codes keep driving the CharacterController, so the avatar keeps walking, turning or flying
 * until a new order changes them. A "D" order hands control to the NavMeshAgent, and any later
 * order with another letter takes it back. Each step also turns the name tag and the microphone
 * icon toward the main camera.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[RequireComponent(typeof(NavMeshAgent))]
[RequireComponent(typeof(CharacterController))]
public class AnimateRemoteAvatar : MonoBehaviour {
	
	/// <summary>
	/// Base speed in units per second: walking uses it once, running doubles it and forward flight
	/// (code 4) multiplies it by four.
	/// </summary>
	public float speed = 3.0f;
	/// <summary>
	/// Degrees per second for each unit of rotation code, so a code of -1 turns at 60 degrees per
	/// second the other way.
	/// </summary>
	public float rotationSpeed = 60.0f;
	public float gravity = 20.0f;
	/// <summary>
	/// Vertical speed used by the climbing and descending flight codes.
	/// </summary>
	public float flyingSpeed = 3.0f;

	/// <summary>
	/// Set by the hover and climbing codes and cleared only when a descending code runs while the
	/// controller is grounded; while it is false, gravity pulls the avatar down.
	/// </summary>
	private bool isFlying = false;
	/// <summary>
	/// Shared between the enqueue methods and FixedUpdate, so every access to it takes a lock on
	/// it.
	/// </summary>
	private Queue<MovementOrder> movementOrders = new Queue<MovementOrder>();
	private GameObject nameObject;
	private string currentAnimation;
	private NavMeshAgent navAgent;
	private Vector3 moveDirection = Vector3.zero;
	/// <summary>
	/// Last movement code, kept between orders so the same motion repeats on every step that has no
	/// order.
	/// </summary>
	private float currentMove;
	private float currentRotation;
	private bool useMicro = false;
	private GameObject pictoMicro;
	private CharacterController controller;
	
	
	void Awake() {
		// The prefab must contain pCube1/AvatarName and pCube1/ControlVolume, otherwise FindChild
		// returns null and reading gameObject throws.
		nameObject = this.transform.FindChild("pCube1/AvatarName").gameObject;
		controller = GetComponent<CharacterController>();
		navAgent = GetComponent<NavMeshAgent>();
		// The agent stays off until a "D" order arrives, so that only the CharacterController
		// moves the avatar.
		navAgent.enabled = false;
		currentAnimation = "idle";
		this.animation.CrossFade(currentAnimation);
		foreach (AnimationState state in GetComponent<Animation>())
			state.layer = -1;
		
		pictoMicro = this.transform.FindChild("pCube1/ControlVolume").gameObject;
		// The microphone icon stays hidden until ShowMicroPicto(true) is called.
		pictoMicro.active = false;
	}
	
	/// <summary>
	/// Showing the icon always resets it to the muted texture, so a caller that wants an open
	/// microphone must call ToggleMicro afterwards.
	/// </summary>
	public void ShowMicroPicto(bool val) {
		useMicro = val;
		pictoMicro.active = val;
		
		if (val) {
			pictoMicro.renderer.material.mainTexture = BundleManager.Instance.muteMicro;
		}
	}
	
	public void ToggleMicro(bool val) {
		if (val) {
			pictoMicro.renderer.material.mainTexture = BundleManager.Instance.openedMicro;
		}
		else {
			pictoMicro.renderer.material.mainTexture = BundleManager.Instance.muteMicro;
		}
	}
	
	void FixedUpdate() {
		Camera mainCamera = Camera.main;
		if (mainCamera != null) {
			nameObject.transform.LookAt(mainCamera.transform);
			if (useMicro) {
				pictoMicro.transform.LookAt(mainCamera.transform);
			}
		}
		
		#region Retrieve current movement order
		
		// Only one order is consumed per step, so a backlog of orders is worked off at one per
		// FixedUpdate.
		MovementOrder order = null;
		bool noOrders;
		
		lock (movementOrders) {
			if (movementOrders.Count != 0) {
				order = movementOrders.Dequeue();				
				noOrders = false;
			}
			else {
				noOrders = true;
			}
		}
		
		#endregion
		
		
		string expectedAnimation = currentAnimation; //Default is no change
		if (noOrders) {
			// While the agent follows a path and no new order has arrived, the agent alone moves
			// the avatar; a seated avatar stays as it sat.
			if (navAgent.enabled || currentAnimation == "sit") {
				return;
			}
		
			float delta = Time.deltaTime;
		
			if (currentRotation != 0) {
				transform.Rotate(0, currentRotation * rotationSpeed * delta, 0);
			}
		
			if (currentMove == 2) { //Hover in place
				if (!isFlying) {
					isFlying = true;
				}
				expectedAnimation = "flyingIdle";
				moveDirection = new Vector3(0, 0, 0);
			}
			else if (currentMove == 0) { //Idle
				expectedAnimation = "idle";
				moveDirection = new Vector3(0, 0, 0);
			}
		
			// Codes -4 to -2, and any value that no branch matches, leave both expectedAnimation
			// and moveDirection as they were on the previous step.
			if (currentMove == -1) { //Walk backwards
				expectedAnimation = "walkB";
				moveDirection = transform.TransformDirection(new Vector3(0, 0, -1));
				moveDirection *= speed;
			}
			else if (currentMove == 3) { //Run
				expectedAnimation = "run";
				moveDirection = transform.TransformDirection(new Vector3(0, 0, 1));
				// With speed 3, running covers 6 units per second, walking 3 and forward flight
				// 12.
				moveDirection *= speed * 2;
			}
			else if (currentMove == 1) { //Walk forward
				expectedAnimation = "walk";
				moveDirection = transform.TransformDirection(new Vector3(0, 0, 1));
				moveDirection *= speed;
			}
			else if (currentMove == 4) { //Fly forward
				expectedAnimation = "flyingForward";
				moveDirection = transform.TransformDirection(new Vector3(0, 0, 1));
				moveDirection *= speed * 4;
			}
			else if (currentMove > 4) {
				if (currentMove == 5) { //Fly up straight
					expectedAnimation = "up";
				}
				else if (currentMove == 6) {
					expectedAnimation = "flyingBack";
					moveDirection = transform.TransformDirection(new Vector3(0, 0, -2));
					moveDirection *= speed;
				}
				else if (currentMove >= 7) {
					expectedAnimation = "flyingForward";
					if (currentMove >= 8) {
						moveDirection = transform.TransformDirection(new Vector3(0, 0, 2));
						moveDirection *= speed;
					}
					else {
						moveDirection = transform.TransformDirection(new Vector3(0, 0, 1));
						moveDirection *= speed * 4;
					}
				}
				if (currentMove < 9) {
					if (!isFlying) {
						isFlying = true;
					}
					moveDirection.y = flyingSpeed;
				}
			}
			else if (currentMove < -4) {
				if (currentMove == -5) { //Fly down
					expectedAnimation = "down";
				}
				else if (currentMove == -6 || currentMove == -9) {
					expectedAnimation = "flyingBack";
					moveDirection = transform.TransformDirection(new Vector3(0, 0, -2));
					moveDirection *= speed;
				}
				else if (currentMove <= -7 && currentMove > -9) {
					expectedAnimation = "flyingForward";
					if (currentMove <= -8) {
						moveDirection = transform.TransformDirection(new Vector3(0, 0, 2));
						moveDirection *= speed;
					}
					else {
						moveDirection = transform.TransformDirection(new Vector3(0, 0, 1));
						moveDirection *= speed * 4;
					}
				}
				if (currentMove > -9) {
					if (controller.isGrounded) {
						isFlying = false;
					}
					moveDirection.y = -flyingSpeed;
				}
			}
			
			// On foot, gravity keeps pulling y down so the controller holds the avatar against the
			// ground.
			if (!isFlying) {
				moveDirection.y -= gravity * delta;
			}
			
			controller.Move(moveDirection * delta);
			
			// CrossFade is called only when the wanted animation differs from the one already
			// playing.
			if (currentAnimation != expectedAnimation) {
				this.animation.CrossFade(expectedAnimation);
				currentAnimation = expectedAnimation;
			}
		}
		else {
			// StartPathfinding packs the destination into the rotation's x, y and z; the avatar is
			// snapped to the start point before the agent takes over.
			if (order.cmd == "D") { //Start pathfinding
				if (!navAgent.enabled) {
					navAgent.enabled = true;
				}
				transform.position = order.position;
				Quaternion data = order.rotation;
				navAgent.destination = new Vector3(data.x, data.y, data.z);
				currentAnimation = "walk";
				this.animation.CrossFade("walk");
				return;
			}
			else if (navAgent.enabled) {
				navAgent.enabled = false;
			}
			// Sitting and standing set both codes to zero, so the avatar stays in place on later
			// steps.
			if (order.cmd == "A") { //Sit down
				currentAnimation = "sit";
				this.animation.CrossFade("sit");
				transform.rotation = order.rotation;
				transform.position = order.position;
				currentMove = 0;
				currentRotation = 0;
			}
			else if (order.cmd == "B") { //Stand up
				currentAnimation = "idle";
				this.animation.CrossFade("idle");
				transform.position = order.position;
				currentMove = 0;
				currentRotation = 0;
			}
			else if (order.cmd == "S") {
				transform.rotation = order.rotation;
				transform.position = order.position;
				currentMove = 0;
				currentRotation = 0;
			}
			else {
				// A zero position or an identity rotation means the order carried none, so the
				// current value is kept; as a result, an order cannot place the avatar exactly at
				// the origin or exactly at the identity rotation.
				if (order.position != Vector3.zero) {
					transform.position = order.position;
				}
				if (order.rotation != Quaternion.identity) {
					transform.rotation = order.rotation;
				}
				// The order's codes replace the stored ones and keep acting on the following steps
				// that have no order.
				currentMove = order.move;
				currentRotation = order.rot;
				
				float delta = Time.deltaTime;
				
				if (currentRotation != 0) {
					transform.Rotate(0, currentRotation * rotationSpeed * delta, 0);
				}
				
				if (currentMove == 2) { //Hover in place
					if (!isFlying) {
						isFlying = true;
					}
					expectedAnimation = "flyingIdle";
					moveDirection = new Vector3(0, 0, 0);
				}
				else if (currentMove == 0) { //Idle
					expectedAnimation = "idle";
					moveDirection = new Vector3(0, 0, 0);
				}
				
				if (currentMove == -1) { //Walk backwards
					expectedAnimation = "walkB";
					moveDirection = transform.TransformDirection(new Vector3(0, 0, -1));
					moveDirection *= speed;
				}
				else if (currentMove == 3) { //Run
					expectedAnimation = "run";
					moveDirection = transform.TransformDirection(new Vector3(0, 0, 1));
					moveDirection *= speed * 2;
				}
				else if (currentMove == 1) { //Walk forward
					expectedAnimation = "walk";
					moveDirection = transform.TransformDirection(new Vector3(0, 0, 1));
					moveDirection *= speed;
				}
				else if (currentMove == 4) { //Fly forward
					expectedAnimation = "flyingForward";
					moveDirection = transform.TransformDirection(new Vector3(0, 0, 1));
					moveDirection *= speed * 4;
				}
				else if (currentMove > 4) {
					if (currentMove == 5) { //Fly up straight
						expectedAnimation = "up";
					}
					else if (currentMove == 6) {
						expectedAnimation = "flyingBack";
						moveDirection = transform.TransformDirection(new Vector3(0, 0, -2));
						moveDirection *= speed;
					}
					else if (currentMove >= 7) {
						expectedAnimation = "flyingForward";
						if (currentMove >= 8) {
							moveDirection = transform.TransformDirection(new Vector3(0, 0, 2));
							moveDirection *= speed;
						}
						else {
							moveDirection = transform.TransformDirection(new Vector3(0, 0, 1));
							moveDirection *= speed * 4;
						}
					}
					if (currentMove < 9) {
						if (!isFlying) {
							isFlying = true;
						}
						moveDirection.y = flyingSpeed;
					}
				}
				else if (currentMove < -4) {
					if (currentMove == -5) { //Fly down
						expectedAnimation = "down";
					}
					else if (currentMove == -6 || currentMove == -9) {
						expectedAnimation = "flyingBack";
						moveDirection = transform.TransformDirection(new Vector3(0, 0, -2));
						moveDirection *= speed;
					}
					else if (currentMove <= -7 && currentMove > -9) {
						expectedAnimation = "flyingForward";
						if (currentMove <= -8) {
							moveDirection = transform.TransformDirection(new Vector3(0, 0, 2));
							moveDirection *= speed;
						}
						else {
							moveDirection = transform.TransformDirection(new Vector3(0, 0, 1));
							moveDirection *= speed * 4;
						}
					}
					if (currentMove > -9) {
						if (controller.isGrounded) {
							isFlying = false;
						}
						moveDirection.y = -flyingSpeed;
					}
				}
				
				if (!isFlying) {
					moveDirection.y -= gravity * Time.deltaTime;
				}
				
				controller.Move(moveDirection * Time.deltaTime);
				
				if (currentAnimation != expectedAnimation) {
					this.animation.CrossFade(expectedAnimation);
					currentAnimation = expectedAnimation;
				}
			}
		}
	}
	
	
#region List queue functions
	
	/// <summary>
	/// Writes the codes directly instead of queuing them, so they act on the next step even when
	/// the queue is empty.
	/// </summary>
	public void SetMovementValues(float m, float r) {
		currentRotation = r;
		currentMove = m;
	}
	
	public void Idle(Vector3 pos, Quaternion rot) {
		lock (movementOrders) {
			// The letter matters only for "A", "B", "S" and "D"; every other letter, such as this
			// "O", is handled the same way by the final branch of FixedUpdate.
			movementOrders.Enqueue(new MovementOrder(pos, rot, 0, 0, "O"));
		}
	}

	/// <summary>
	/// Orders that change only one axis copy the other code from the current field when they are
	/// enqueued, not when FixedUpdate dequeues them.
	/// </summary>
	public void StopMoving(Vector3 pos) {
		lock (movementOrders) {
			movementOrders.Enqueue(new MovementOrder(pos, Quaternion.identity, 0, currentRotation, "N"));
		}
	}

	public void StopRotation(Quaternion rot) {
		lock (movementOrders) {
			movementOrders.Enqueue(new MovementOrder(Vector3.zero, rot, currentMove, 0, "L"));
		}
	}

	public void StartMoving(float move) {
		lock (movementOrders) {
			// Vector3.zero and Quaternion.identity mark the position and the rotation as absent.
			movementOrders.Enqueue(new MovementOrder(Vector3.zero, Quaternion.identity, move, currentRotation, "M"));
		}
	}

	public void StartMoving(Vector3 pos, float move) {
		lock (movementOrders) {
			movementOrders.Enqueue(new MovementOrder(pos, Quaternion.identity, move, currentRotation, "M"));
		}
	}

	public void StartMoving(Quaternion rot, float move) {
		lock(movementOrders) {
			movementOrders.Enqueue(new MovementOrder(Vector3.zero, rot, move, currentRotation, "M"));
		}
	}

	public void StartRotation(float rot) {
		lock (movementOrders) {
			movementOrders.Enqueue(new MovementOrder(Vector3.zero, Quaternion.identity, currentMove, rot, "K"));
		}
	}

	public void StartRotation(Vector3 pos, float rot) {
		lock (movementOrders) {
			movementOrders.Enqueue(new MovementOrder(pos, Quaternion.identity, currentMove, rot, "K"));
		}
	}

	public void StartRotation(Quaternion quat, float rot) {
		lock (movementOrders) {
			movementOrders.Enqueue(new MovementOrder(Vector3.zero, quat, currentMove, rot, "K"));
		}
	}

	public void StopMovingContinueRotation(Vector3 pos) {
		lock (movementOrders) {
			movementOrders.Enqueue(new MovementOrder(pos, Quaternion.identity, 0, currentRotation, "P"));
		}
	}

	public void StopMovingContinueRotation(Vector3 pos, Quaternion quat, float rot) {
		lock (movementOrders) {
			movementOrders.Enqueue(new MovementOrder(pos, quat, 0, rot, "P"));
		}
	}
	
	public void StopRotationContinueMove(Vector3 pos, Quaternion quat, float move) {
		lock (movementOrders) {
			movementOrders.Enqueue(new MovementOrder(pos, quat, move, 0, "Q"));
		}
	}
	
	public void StopRotationContinueMove(Quaternion quat) {
		lock (movementOrders) {
			movementOrders.Enqueue(new MovementOrder(Vector3.zero, quat, currentMove, 0, "Q"));
		}
	}
	
	public void Colliding(Vector3 pos, Quaternion quat) {
		lock (movementOrders) {
			movementOrders.Enqueue(new MovementOrder(pos, quat, currentMove, currentRotation, "S"));
		}
	}

	public void StartMovingStartRotation(Vector3 pos, Quaternion quat, float move, float rot) {
		lock (movementOrders) {
			movementOrders.Enqueue(new MovementOrder(pos, quat, move, rot, "R"));
		}
	}

	public void StartMovingStartRotation(Quaternion quat, float move, float rot) {
		lock (movementOrders) {
			movementOrders.Enqueue(new MovementOrder(Vector3.zero, quat, move, rot, "R"));
		}
	}

	public void StartMovingStartRotation(Quaternion quat, float move) {
		lock (movementOrders) {
			movementOrders.Enqueue(new MovementOrder(Vector3.zero, quat, move, currentRotation, "R"));
		}
	}

	public void StartMovingStartRotation(float move, float rot) {
		lock (movementOrders) {
			movementOrders.Enqueue(new MovementOrder(Vector3.zero, Quaternion.identity, move, rot, "R"));
		}
	}

	public void StartMovingStartRotation(Vector3 pos, float rot) {
		lock (movementOrders) {
			movementOrders.Enqueue(new MovementOrder(pos, Quaternion.identity, currentMove, rot, "R"));
		}
	}

	public void StartMovingStartRotation(Vector3 pos, float move, float rot) {
		lock (movementOrders) {
			movementOrders.Enqueue(new MovementOrder(pos, Quaternion.identity, move, rot, "R"));
		}
	}
	
	public void SitDown(Vector3 sitPos, Quaternion sitRot) {
		lock (movementOrders) {
			movementOrders.Enqueue(new MovementOrder(sitPos, sitRot, 0, 0, "A"));
		}
	}
	
	public void StandUp(Vector3 standPos) {
		lock (movementOrders) {
			movementOrders.Enqueue(new MovementOrder(standPos, Quaternion.identity, 0, 0, "B"));
		}
	}
	
	public void StartPathfinding(Vector3 start, Vector3 end) {
		lock (movementOrders) {
			// The end point travels in the quaternion's x, y and z with w set to 1, and
			// FixedUpdate reads it back as the NavMeshAgent destination.
			movementOrders.Enqueue(new MovementOrder(start, new Quaternion(end.x, end.y, end.z, 1), 0, 0, "D"));
		}
	}
	
	public void StopPathfinding(Vector3 position, Quaternion rotation) {
		lock (movementOrders) {
			movementOrders.Enqueue(new MovementOrder(position, rotation, 0, 0, "U"));
		}
	}
	
#endregion
	
}
