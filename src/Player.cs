/*
 * Drives the player from touch input through a four-state machine (Idle, TouchStart, Moving,
 * Rolling), steering a RigidbodyController by setting its target and mode every frame. Update
 * claims new unclaimed touches, and handleIdleTouch raycasts each one to fire at an enemy, use an
 * item, or enter TouchStart. TouchStart becomes a tap action if the touch ends within the shoot
 * threshold, or Moving if it is held longer. A short, fast swipe measured by tryRoll switches to
 * Rolling, and changeState turns the melee damager on for that state. setLead keeps the lead
 * vector that orients the sprite, picks the footstep clip and is read by PlayerCamera.
 */
using UnityEngine;
using System.Collections;
using System.Linq;

public class Player : MonoBehaviour
{
	public enum State
	{
		Idle,
		TouchStart,
		Moving,
		Rolling,
	}
	
	const float normalSpeed = 20f;
	const float rollSpeed = 40f;
	/// <summary>
	/// Applied to the controller once in Start, while the speed cap is swapped between the two
	/// speeds at the end of every Update.
	/// </summary>
	const float maxAcceleration = 10f;
	
	/// <summary>
	/// Layer masks for physics raycasts: the first is used for steering while Moving, the second
	/// when a touch may pick an enemy, item or obstacle.
	/// </summary>
	const int raycastMask = ~0x1b704;
	const int raycastMaskWithEnemiesAndObstacles = ~0x1a604;
	/// <summary>
	/// A touch counts as a roll swipe only if it ends within 0.3 s of the state change and its drag
	/// on the player-height plane is longer than 7 units.
	/// </summary>
	const float swipeTimerThreshold = 0.3f;
	const float swipeMagnitudeThreshold = 7f;
	const float shootTimerThreshold = 0.15f;
	const float rollTime = 0.5f;
	/// <summary>
	/// Cosine threshold: an enemy found near a tap is used only if its direction from the player is
	/// within about 78 degrees of the tap direction.
	/// </summary>
	const float minAutoAimDot = 0.2f;
	const float itemEnemyQueryRadius = 8f;
	
	[HideInInspector]
	public RigidbodyController
		controller;
	public Transform
		weaponAttachPoint,
		batteryAttachPoint,
		waist;
	public GameObject
		landingParticles;
	
	int _dosh;
	public int dosh
	{
		get { return _dosh; }
		// Only increases are added to the stored "dosh" total and reported, so spending lowers the
		// local value alone. Example: going from 50 to 80 adds 30 to storage; a missing stored
		// value counts as 0.
		set
		{
			if (value > _dosh) {
				int d = (int) (Quests.StorageGet("dosh") ?? 0);
				d += value - _dosh;
				Quests.StorageSet("dosh", d);
				Quests.Set("dosh", d);
			}
			_dosh = value;
		}
	}
	
	public PlayerMeleeDamager
		playerMeleeDamager;
	public Animation
		animation;
	/// <summary>
	/// Horizontal facing direction, kept at unit length once it is set and zero before that.
	/// </summary>
	[HideInInspector]
	public Vector3
		lead;
	State
		state;
		
	public State currentState
	{
		get { return state; }
	}
	
	[HideInInspector]
	public bool
		fireMode;
	/// <summary>
	/// Seconds since the last state change; changeState resets it.
	/// </summary>
	float
		stateTimer;
	/// <summary>
	/// Holds the camera-relative touch-start point until a roll begins, then holds the roll
	/// displacement.
	/// </summary>
	Vector3
		rollOffset;
	/// <summary>
	/// False only after a roll hands over to Moving, so releasing that same touch cannot chain a
	/// second roll.
	/// </summary>
	bool
		allowRollFromMove;

	[HideInInspector]
	public Weapon
		weapon;
	[HideInInspector]
	public Battery
		battery;

	public GameObject
		trailPrefab;
	GameObject
		trailRenderer;
		
	public Transform
		leftHand;
	public GameObject
		sprite;
		
	public GameObject
		targetPrefab;
	GameObject
		target;

	public GameObject
		compass;

	InputProxy input = new InputProxy();
	
	/// <summary>
	/// Once set, steering stops turning lead, so the player keeps facing the shot for the rest of
	/// the state.
	/// </summary>
	bool
		firedInCurrentState;
	InputProxy.Location
		movementTouch;
	
	/// <summary>
	/// Puts the clip on the given layer and limits it to the waist bone and its children, so weapon
	/// clips blend over the lower-layer movement clips.
	/// </summary>
	void upperBodyAnimation(AnimationState state, int layer)
	{
		state.layer = layer;
		state.AddMixingTransform(waist);
	}
	
	public void StartReload()
	{
		// The clip name is the weapon type plus "Reload", so it must match one of the names set up
		// in Start.
		animation.Play(weapon.type + "Reload");
	}
	
	public void StopReload()
	{
		animation.Stop(weapon.type + "Reload");
	}
	
	void Start()
	{
		// Idle and run poses go on layer 1 and fire and reload on layer 2, so a shot or reload
		// overrides the held pose.
		upperBodyAnimation(animation["PistolIdle"], 1);
		upperBodyAnimation(animation["PistolRun"], 1);
		upperBodyAnimation(animation["PistolFire"], 2);
		upperBodyAnimation(animation["PistolReload"], 2);

		upperBodyAnimation(animation["ShotgunIdle"], 1);
		upperBodyAnimation(animation["ShotgunRun"], 1);
		upperBodyAnimation(animation["ShotgunFire"], 2);
		upperBodyAnimation(animation["ShotgunReload"], 2);

		upperBodyAnimation(animation["SniperIdle"], 1);
		upperBodyAnimation(animation["SniperRun"], 1);
		upperBodyAnimation(animation["SniperFire"], 2);
		upperBodyAnimation(animation["SniperReload"], 2);

		upperBodyAnimation(animation["SMGIdle"], 1);
		upperBodyAnimation(animation["SMGRun"], 1);
		upperBodyAnimation(animation["SMGFire"], 2);
		upperBodyAnimation(animation["SMGReload"], 2);

		animation["Roll"].layer = 2;
		animation["Die"].layer = 2;
		animation["Land"].layer = 2;

		controller = GetComponent<RigidbodyController>();
		controller.maxAcceleration = maxAcceleration;
		
		// The marker stays hidden until Update decides to show it.
		target = (GameObject) Instantiate(targetPrefab, Vector3.zero, Quaternion.identity);
		target.GetComponent<Renderer>().enabled = false;
		
		trailRenderer = Instantiate(trailPrefab) as GameObject;
		
		animation.Play("Land");
		StartCoroutine(spawnLandingParticles());
	}
	
	IEnumerator spawnLandingParticles()
	{
		// The dust appears after the same 0.15 s delay, 3 units below the player's origin.
		yield return new WaitForSeconds(shootTimerThreshold);
		Instantiate(landingParticles, transform.position + new Vector3(0, -3, 0), Quaternion.identity);
	}
	
	public void Die()
	{
		// Turns off every behaviour on this object, Player included, so no more input is handled
		// after death.
		foreach (MonoBehaviour i in GetComponents<MonoBehaviour>()) {
			i.enabled = false;
		}
		
		GetComponent<Rigidbody>().isKinematic = true;
		
		animation.Stop();
		animation.Play("Die");
		
		target.GetComponent<Renderer>().enabled = false;
		foreach (MeshRenderer i in compass.GetComponentsInChildren<MeshRenderer>()) {
			i.enabled = false;
		}
	}
	
	void OnDestroy()
	{
		Destroy(target);
		Destroy(trailRenderer);
	}
	
	bool tryRoll(Ray ray)
	{
		// Both this point and rollOffset are measured from the camera, so pull is the drag on the
		// player-height plane. Example: a 10-unit drag within 0.3 s is above 7, so rollOffset
		// becomes 1000 units along the drag and Rolling starts.
		Vector3 vector2 = rayIntersect(ray) - Camera.main.transform.position;
		Vector3 pull = vector2 - rollOffset;
		if (stateTimer < swipeTimerThreshold && pull.magnitude > swipeMagnitudeThreshold) {
			rollOffset = pull * 100f;
			changeState(State.Rolling);
			return true;
		}
		return false;
	}
	
	Vector3 rayIntersect(Ray ray)
	{
		// The plane is horizontal at the player's height, so touches map to that level and not to
		// the terrain.
		float hitDist;
		(new Plane(Vector3.up, -transform.position.y)).Raycast(ray, out hitDist);
		return ray.GetPoint(hitDist);
	}
	
	void fire(Vector3 hit, EnemyHealth enemy, bool critical)
	{
		if (weapon == null) {
			return;
		}
		// Set even when Fire refuses the shot; only a successful Fire plays the clip, but the
		// player turns toward the hit either way.
		firedInCurrentState = true;
		
		if (weapon.Fire(hit, enemy, critical, fireMode)) {
			animation.Play(weapon.type + "Fire");
		}
		
 		setLead(hit);
	}
	
	void Update()
	{
		// Skips the frame while time is paused.
		if (Time.deltaTime == 0f) {
			return;
		}
		
		Vector3 pos = transform.position + new Vector3(0, -3, 0);
		// The marker and compass show only while steering to a target more than 4 units from the
		// feet and not rolling.
		bool enabled = controller.mode == RigidbodyController.Mode.Target &&
			state != State.Rolling &&
			(controller.target - pos).magnitude > 4f;
		target.GetComponent<Renderer>().enabled = enabled;
		foreach (MeshRenderer i in compass.GetComponentsInChildren<MeshRenderer>()) {
			i.enabled = enabled;
		}
		target.transform.position = controller.target;
		if (enabled) {
			compass.transform.rotation =
				Quaternion.LookRotation(new Vector3(controller.target.x - transform.position.x, 0,
				controller.target.z - transform.position.z));
		}
		
		stateTimer += Time.deltaTime;

		if (state == State.Rolling) {
			// After 0.5 s the roll ends in Moving if this proxy still holds an active touch, or
			// Idle if not, and the controller stops where the player is.
			if (stateTimer > rollTime) {
				changeState(input.ClaimedActive.Count() > 0 ? State.Moving : State.Idle);
				controller.target = transform.position;
				controller.mode = RigidbodyController.Mode.Stop;
			} else {
				trailRenderer.transform.position = leftHand.position;
				// The target is recomputed every frame from the current position, so the roll
				// keeps pushing along the same offset until the timer runs out.
				controller.target = transform.position + rollOffset;
				controller.mode = RigidbodyController.Mode.Target;
				setLead(controller.target);
			}
		} else if (state == State.Moving) {
			// A second new touch while moving is handled with movement off, so it fires or uses an
			// item at once without changing state.
			var newTouch = GlobalInputProxy.UnclaimedNew.FirstOrDefault();
			if (newTouch != null) {
				input.Claim(newTouch);
				handleIdleTouch(newTouch, false);
			}
			
			Ray ray = Camera.main.ScreenPointToRay(movementTouch.position);
			if (movementTouch.phase == TouchPhase.Ended || movementTouch.phase == TouchPhase.Canceled) {
				// Leaving Moving does not stop the controller, so the player keeps heading to the
				// last target.
				if (!allowRollFromMove || !tryRoll(ray)) {
					changeState(State.Idle);
				}
			} else {
				RaycastHit hit;
				// Steering follows the point under the finger; lead follows it only until a shot
				// is fired in this state.
				if (Physics.Raycast(ray, out hit, float.MaxValue, raycastMask)) {
					controller.target = hit.point;
					controller.mode = RigidbodyController.Mode.Target;
					if (!firedInCurrentState) {
						setLead(hit.point);
					}
				}
			}
		} else if (state == State.TouchStart) {
			// Holding past 0.15 s turns the touch into movement, and an earlier release is a tap.
			// If the tap's raycast misses, the state waits for the timer.
			if (stateTimer > shootTimerThreshold) {
				changeState(State.Moving);
			} else if (movementTouch.phase == TouchPhase.Ended) {
				Ray ray = Camera.main.ScreenPointToRay(movementTouch.position);
				RaycastHit hit;
				if (Physics.Raycast(ray, out hit, float.MaxValue, raycastMaskWithEnemiesAndObstacles) &&
					!tryRoll(ray)) {
					InteractiveItem item = hit.collider.GetComponent<InteractiveItem>();
					if (item != null && item.tappable && item.enabled) {
						item.Interact();
						changeState(State.Idle);
					} else {
						// A dry fire leaves miss true, so an empty gun falls through to a nearby
						// item and back to Idle.
						bool miss = true;
						if (weapon != null) {
							EnemyHealth enemy = hit.collider.GetComponent<EnemyHealth>();
							if (enemy != null) {
								if (weapon.ammo > 0) {
									miss = false;
									fire(hit.point, enemy, true);
									changeState(State.Idle);
								} else {
									Wwise.Event(AK.EVENTS.PLAY_WEAPON_DRYFIRE, gameObject);
								}
							} else {
								// With no enemy under the tap, EnemyHealth.Query looks within 8
								// units of the hit point, and the dot check rejects enemies too
								// far off the tap direction.
								enemy = EnemyHealth.Query(hit.point, itemEnemyQueryRadius, -1f);
								if (enemy != null &&
									Vector3.Dot((enemy.transform.position - transform.position).normalized,
										(hit.point - transform.position).normalized) > minAutoAimDot) {
									if (weapon.ammo > 0) {
										miss = false;
										fire(hit.point, enemy, false);
										changeState(State.Idle);
									} else {
										Wwise.Event(AK.EVENTS.PLAY_WEAPON_DRYFIRE, gameObject);
									}
								}
							}
						}
						if (miss) {
							item = InteractiveItem.Query(hit.point, itemEnemyQueryRadius);
							if (item != null) {
								item.Interact();
							}
							changeState(State.Idle);
						}
					}
				}
			}
		} else {
			// In Idle, the first new unclaimed touch becomes the movement touch.
			movementTouch = GlobalInputProxy.UnclaimedNew.FirstOrDefault();
			if (movementTouch != null) {
				input.Claim(movementTouch);
				handleIdleTouch(movementTouch, true);
			}
		}
		
		if (state == State.Idle || state == State.Moving)
		{
			if (!animation.IsPlaying("Roll")) {
				string movementState = controller.mode == RigidbodyController.Mode.Target ? "Run" : "Idle";
				
				if (movementState == "Run") {
					// diff is the signed angle from the lead to the movement direction. Under 45
					// degrees gives forward steps, 45 to 135 gives side steps (negative is right),
					// and beyond that gives backward steps.
					float leadAngle = Mathf.Atan2(lead.z, lead.x);
					Vector3 vector2 = controller.target - transform.position;
					float diff = AngleTools.ClosestAngle(Mathf.Atan2(vector2.z, vector2.x), leadAngle) - leadAngle;
					float abs = Mathf.Abs(diff);
					string footsteps;
					if (abs < Mathf.PI / 4f) {
						footsteps = "RunFootsteps";
					} else if (abs < Mathf.PI * 3f / 4f) {
						if (diff < 0f) {
							footsteps = "RunRightFootsteps";
						} else {
							footsteps = "RunLeftFootsteps";
						}
					} else {
						footsteps = "RunBackwardFootsteps";
					}
					if (!animation.IsPlaying(footsteps)) {
						animation.CrossFade(footsteps);
					}
				} else if (!animation.IsPlaying(movementState)) {
					animation.CrossFade(movementState);
				}
				
				string weaponState = null;
				if (weapon != null) {
					weaponState = weapon.type + movementState;
				}
				// With no weapon, any enabled layer-1 clip is stopped, so the upper body falls
				// back to the movement clip.
				if (weaponState == null) {
					foreach (AnimationState i in animation) {
						if (i.enabled && i.layer == 1) {
							animation.Stop(i.name);
						}
					}
				} else if(!animation.IsPlaying(weaponState)) {
					animation.CrossFade(weaponState);
				}
			}
		}

		controller.maxSpeed = state == State.Rolling ? rollSpeed : normalSpeed;
	}
	
	/// <summary>
	/// With allowMovement (from Idle) it records the swipe start and defers taps on items or
	/// enemies to TouchStart. Without it (from Moving) it acts at once. In fire mode every hit
	/// fires at once: critical on a direct enemy, non-critical on an auto-aimed one, or at the
	/// point with no enemy.
	/// </summary>
	void handleIdleTouch(InputProxy.Location touch, bool allowMovement)
	{
		Ray ray = Camera.main.ScreenPointToRay(touch.position);
		
		if (allowMovement) {
			rollOffset = rayIntersect(ray) - Camera.main.transform.position;
		}
		
		RaycastHit hit;
		if (Physics.Raycast(ray, out hit, float.MaxValue, raycastMaskWithEnemiesAndObstacles)) {
			if (fireMode) {
				EnemyHealth enemy = hit.collider.GetComponent<EnemyHealth>();
				if (enemy != null) {
					fire(hit.point, enemy, true);
				} else {
					enemy = EnemyHealth.Query(hit.point, itemEnemyQueryRadius, -1f);
					if (enemy != null &&
						Vector3.Dot((enemy.transform.position - transform.position).normalized,
							(hit.point - transform.position).normalized) > minAutoAimDot) {
						fire(hit.point, enemy, false);
					} else {
						fire(hit.point, null, false);
					}
				}
				if (allowMovement) {
					changeState(State.Idle);
				}
			} else {
				InteractiveItem item = hit.collider.GetComponent<InteractiveItem>();
				if (item != null && item.tappable && item.enabled) {
					if (allowMovement) {
						changeState(State.TouchStart);
					} else {
						item.Interact();
					}
				} else {
					EnemyHealth enemy = hit.collider.GetComponent<EnemyHealth>();
					if (enemy != null) {
						if (allowMovement) {
							changeState(State.TouchStart);
						} else {
							fire(hit.point, enemy, true);
						}
					} else {
						enemy = EnemyHealth.Query(hit.point, itemEnemyQueryRadius, -1f);
						if (enemy != null &&
							Vector3.Dot((enemy.transform.position - transform.position).normalized,
								(hit.point - transform.position).normalized) > minAutoAimDot) {
							if (allowMovement) {
								changeState(State.TouchStart);
							} else {
								fire(hit.point, enemy, false);
							}
						} else {
							item = InteractiveItem.Query(hit.point, itemEnemyQueryRadius);
							if (item != null) {
								if (allowMovement) {
									changeState(State.TouchStart);
								} else {
									item.Interact();
								}
							} else if (allowMovement) {
								// Plain ground goes straight to Moving, with no tap delay.
								changeState(State.Moving);
							}
						}
					}
				}
			}
		} else if (allowMovement) {
			// A touch whose ray hits nothing still starts TouchStart, so it can become movement or
			// a roll.
			movementTouch = touch;
			changeState(State.TouchStart);
		}
	}
	
	void changeState(State s)
	{
		// Asking for the current state does nothing, so the timer and flags keep their values.
		if (s != state) {
			firedInCurrentState = false;
			
			gameObject.layer = s == State.Rolling ? 13 : 10;
			
			// The damager is enabled only while rolling. battery.OnRoll gets the rollOffset that
			// tryRoll set just before this call.
			playerMeleeDamager.Enable(s == State.Rolling);
			if (s == State.Rolling) {
				Wwise.Event(AK.EVENTS.PLAY_PLAYER_ROLL, gameObject);
				Quests.Add("roll");
				animation.Stop();
				animation.Play("Roll");
				if (battery != null) {
					battery.OnRoll(rollOffset);
				}
			}
			
			// This is worked out from the old state before state is overwritten.
			if (state == State.Rolling && s == State.Moving) {
				allowRollFromMove = false;
			} else {
				allowRollFromMove = true;
			}
			
			state = s;
			stateTimer = 0;
		}
	}
	
	void setLead(Vector3 target)
	{
		lead = target - transform.position;
		lead.y = 0;
		sprite.transform.rotation = Quaternion.LookRotation(lead);
		// The sprite turns with the raw vector. Normalising only when it is non-zero keeps a zero
		// lead at zero instead of dividing by zero.
		if (lead.sqrMagnitude > 0) {
			lead.Normalize();
		}
	}
}
