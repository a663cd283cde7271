/*
 * Animates a level object's transform in FixedUpdate by spinning it on its own pivot, orbiting it
 * around a marker point, and moving it back and forth between start and end markers, in any mix
 * the inspector flags choose. Lifecycle events gate all of this through isInitalized: level start
 * and replay start set it, except for trigger-driven objects, while round finish and replay finish
 * or skip clear it. Trigger-driven objects start with StartAnimation, and RevertAnimation sends
 * them back toward the spawn pose. Awake records that spawn pose for Reset, flattens the markers
 * and the collider object to z = 0, and hides the markers' renderers and colliders.
 */
using UnityEngine;

public class LevelObject : MonoBehaviour
{
	public enum MoveDirection
	{
		ToStartPoint = 0,
		ToEndPoint = 1,
		ToSpawnPoint = 2
	}
	
	public enum RotationDirection
	{
		Left = -1,
		Right = 1
	}
	
	public enum TriggerAnimation
	{
		ToTargetPoint = 0,
		Endless = 1
	}
	
	[SerializeField]
	private Transform levelObject;

	[Header("Trigger Animation")]
	[SerializeField]
	private bool animateByTrigger;
	
	[Header("Rotation")]
	[SerializeField]
	private bool rotateAroundPivot;
	[SerializeField]
	private bool rotateAroundPoint;
	[SerializeField]
	private Transform rotationPoint;
	[SerializeField]
	private float rotationSpeed;
	[SerializeField]
	private float triggerRotationToAngle;
	[SerializeField]
	private RotationDirection rotationDirection = RotationDirection.Left;
	[SerializeField]
	private TriggerAnimation triggerRotationAnimation;

	[Header("Movement")]
	[SerializeField]
	private bool move;
	[SerializeField]
	private Transform movingStartPoint;
	[SerializeField]
	private Transform movingEndPoint;
	[SerializeField]
	private MoveDirection movementDirection;
	[SerializeField]
	private float movingSpeed;
	[SerializeField]
	private TriggerAnimation triggerMoveAnimation;
	
	private Vector3 spawnPosition;
	private Vector3 spawnRotation;
	/// <summary>
	/// The leg being travelled and its target point; the pair flips each time the object comes
	/// within 0.01 units of the target.
	/// </summary>
	private MoveDirection currentMoveDirection;
	private Vector3 currentMoveTarget;
	/// <summary>
	/// Gates every FixedUpdate step; while false the object stays where it is.
	/// </summary>
	private bool isInitalized;
	/// <summary>
	/// True after StartAnimation; when false, trigger-driven objects rotate and move back toward
	/// their spawn pose.
	/// </summary>
	private bool animateToTriggerEndPoint;

	/// <summary>
	/// Also sets isInitalized, because HandleStartLevel skips trigger-driven objects and this call
	/// is what starts them.
	/// </summary>
	public void StartAnimation()
	{
		this.animateToTriggerEndPoint = true;
		this.isInitalized = true;
	}
	
	public void RevertAnimation()
	{
		this.animateToTriggerEndPoint = false;
	}

	/// <summary>
	/// Stops animation and snaps to the pose captured in Awake; the current move leg is kept, so
	/// ping-pong resumes on that leg.
	/// </summary>
	public void Reset()
	{
		isInitalized = false;
		this.levelObject.position = this.spawnPosition;
		this.levelObject.localEulerAngles = spawnRotation;
	}

	void Awake()
	{
		LevelController.OnStartLevel += HandleStartLevel;
		ReplayController.OnReplayStarted += HandleStartLevel;
		ReplayController.OnReplayFinished += HandleOnReplayFinished;
		ReplayController.OnReplaySkipped += HandleOnReplayFinished;
		GameController.OnRoundFinished += HandleOnRoundFinished;

		var colliderComponent = this.levelObject.GetComponentInChildren<Collider>();
		// With no collider under the object, Awake returns early and skips the spawn capture and
		// marker setup, leaving spawnPosition and spawnRotation at zero.
		if(colliderComponent == null)
		{
			return;
		}
		var colliderObject = colliderComponent.gameObject;

		var position = colliderObject.transform.position;
		position.z = 0.0f;
		colliderObject.transform.position = position;

		// Captured after the collider flattening, so a later Reset restores this pose.
		this.spawnRotation = this.levelObject.localEulerAngles;
		this.spawnPosition = this.levelObject.position;
		
		// Each of the three markers needs a Renderer and the named collider type, because the
		// results are used without null checks.
		this.rotationPoint.GetComponent<Renderer>().enabled = false;
		this.movingStartPoint.GetComponent<Renderer>().enabled = false;
		this.movingEndPoint.GetComponent<Renderer>().enabled = false;
		
		this.rotationPoint.GetComponent<SphereCollider>().enabled = false;
		this.movingStartPoint.GetComponent<BoxCollider>().enabled = false;
		this.movingEndPoint.GetComponent<BoxCollider>().enabled = false;
		
		// The markers are flattened to z = 0 so movement targets and the orbit centre lie in the
		// same plane as the collider.
		position = this.movingStartPoint.transform.position;
		position.z = 0.0f;
		this.movingStartPoint.transform.position = position;
		
		position = this.movingEndPoint.transform.position;
		position.z = 0.0f;
		this.movingEndPoint.transform.position = position;

		position = this.rotationPoint.transform.position;
		position.z = 0.0f;
		this.rotationPoint.transform.position = position;
		
		this.currentMoveDirection = this.movementDirection;
		// Picks the first leg; ToEndPoint and ToSpawnPoint both start toward the end marker.
		this.currentMoveTarget = this.currentMoveDirection == MoveDirection.ToStartPoint ? this.movingStartPoint.position : this.movingEndPoint.position;
	}
	
	void OnDestroy()
	{
		LevelController.OnStartLevel -= HandleStartLevel;
		GameController.OnRoundFinished -= HandleOnRoundFinished;
		ReplayController.OnReplayStarted -= HandleStartLevel;
		ReplayController.OnReplayFinished -= HandleOnReplayFinished;
		ReplayController.OnReplaySkipped -= HandleOnReplayFinished;
	}

	void HandleOnReplayFinished ()
	{
		this.isInitalized = false;
	}

	/// <summary>
	/// Also runs on replay start, so non-trigger objects animate during replays too.
	/// </summary>
	void HandleStartLevel ()
	{
		if (!this.animateByTrigger)
		{
			this.isInitalized = true;
		}
	}
	
	void HandleOnRoundFinished (MultiplayerMatch match, bool perfect)
	{
		this.isInitalized = false;
	}
	
	void FixedUpdate ()
	{
		if(!this.isInitalized)
		{
			return;
		}

		// This branch replaces only the rotation; the movement block below still runs and returns
		// the object to spawnPosition.
		if (this.animateByTrigger && animateToTriggerEndPoint == false)
		{
			// Reverting turns back toward the spawn rotation by the rotation speed in degrees per
			// second, whichever direction it turned in.
			this.levelObject.localRotation = Quaternion.RotateTowards(this.levelObject.localRotation, Quaternion.Euler(this.spawnRotation), Time.fixedDeltaTime * Mathf.Abs(this.rotationSpeed));
		}
		else
		{
			if(this.rotateAroundPoint)
			{
				// rotationDirection is not applied when orbiting, so only the sign of
				// rotationSpeed sets the orbit direction.
				this.levelObject.RotateAround(this.rotationPoint.position, Vector3.back, Time.fixedDeltaTime*this.rotationSpeed);
			}
			
			// Pivot rotation needs a positive speed; its direction comes from rotationDirection,
			// which is -1 or 1.
			if (this.rotateAroundPivot && this.rotationSpeed > 0.0f)
			{
				if (!this.rotateAroundPoint)
				{
					if (this.animateByTrigger && this.triggerRotationAnimation == TriggerAnimation.ToTargetPoint)
					{
						// localEulerAngles.z reads back in the 0 to 360 range and the difference
						// is not wrapped. Example: target 90 and current 89.5 give a gap of 0.5,
						// below 1, so z snaps to 90.
						if (Mathf.Abs(this.triggerRotationToAngle - this.levelObject.localEulerAngles.z) > 1)
						{
							this.levelObject.Rotate (Vector3.back, Time.fixedDeltaTime * this.rotationSpeed * (int)rotationDirection);
						}
						else
						{
							var angles = this.levelObject.localEulerAngles;
							angles.z = this.triggerRotationToAngle;
							this.levelObject.localEulerAngles = angles;
						}
					}
					else
					{
						this.levelObject.Rotate (Vector3.back, Time.fixedDeltaTime * this.rotationSpeed * (int)rotationDirection);
					}
				}
				else
				{
					// When the object also orbits a point, the spin is added to the Euler z
					// instead of going through Rotate.
					this.levelObject.localEulerAngles += new Vector3(0.0f, 0.0f, Time.fixedDeltaTime * this.rotationSpeed * (int)rotationDirection);
				}
			}
		}
		
		if (this.move)
		{
			// The object moves along the legs when it is not trigger-driven, or after
			// StartAnimation.
			if (!this.animateByTrigger || animateToTriggerEndPoint)
			{
				// Example: a movingSpeed of 2 with a fixedDeltaTime of 0.02 advances the object
				// 0.04 units per step.
				this.levelObject.position = Vector3.MoveTowards (this.levelObject.position, this.currentMoveTarget, Time.fixedDeltaTime * this.movingSpeed);
				
				// With ToTargetPoint the object stops at the target and the leg never flips;
				// Endless falls through and ping-pongs.
				if (this.animateByTrigger && this.triggerMoveAnimation == TriggerAnimation.ToTargetPoint && Vector3.Distance(this.levelObject.position, this.currentMoveTarget) < 0.01f)
				{
					return;
				}

				if (Vector3.Distance(this.levelObject.position, this.currentMoveTarget) < 0.01f)
				{
					if (this.currentMoveDirection == MoveDirection.ToStartPoint)
					{
						this.currentMoveDirection = MoveDirection.ToEndPoint;
						this.currentMoveTarget = this.movingEndPoint.position;
					}
					else
					{
						this.currentMoveDirection = MoveDirection.ToStartPoint;
						this.currentMoveTarget = this.movingStartPoint.position;
					}
				}
			}
			else
			{
				// When reverted, the object moves back to its spawn position at the same speed.
				this.levelObject.position = Vector3.MoveTowards (this.levelObject.position, this.spawnPosition, Time.fixedDeltaTime * this.movingSpeed);
			}
		}
	}
}
