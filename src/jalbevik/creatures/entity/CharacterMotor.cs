/*
 * Moves a character's CharacterController on the owner's physics step. Ground speed follows
 * InputMoveVelocity directly and eases toward it in the air; gravity pulls, and jumping on the
 * ground reaches jumpHeight. In hover mode there is no gravity: jump rises, a downward input
 * velocity sinks, and speed is capped at maxHoverSpeed. Standing on a collider carries the
 * character along when that platform moves or turns. Leaving the ground raises OnAirbourne,
 * touching it raises OnLand with the vertical speed of the fall, and being pinched between floor
 * and ceiling raises OnCrushed.
 */
using System;
using UnityEngine;

namespace jalbevik.creatures.entity
{
	public class CharacterMotor : MonoBehaviour
	{
		const float Gravity = 20f;
		const float MaxFallSpeed = 50f;
		const float AirAcceleration = 10f;

		public bool MotorOn = true;
		public bool MoveOnPlatforms = true;
		public float jumpHeight = 2f;
		public float maxHoverSpeed = 10f;
		[NonSerialized]
		public bool hoverMode;
		[NonSerialized]
		public bool inputJump;
		[NonSerialized]
		public Vector3 InputMoveVelocity;

		public event Action OnAirbourne;
		public event Action<float> OnLand;
		public event Action OnCrushed;

		CharacterController characterController;
		Vector3 velocity;
		bool grounded = true;
		bool hoverWhenJump;
		Transform activePlatform;
		Transform hitPlatform;
		Vector3 platformLocalPoint;
		Vector3 platformGlobalPoint;
		Quaternion platformLocalRotation;
		Quaternion platformGlobalRotation;

		public Vector3 MovementVelocity { get { return velocity; } }
		public bool Grounded { get { return grounded; } }
		/// <summary>
		/// The collider's transform under the character's feet, null while airborne.
		/// </summary>
		public Transform ActivePlatform { get { return activePlatform; } }

		void Awake()
		{
			characterController = GetComponent<CharacterController>();
		}

		public void MotorUpdate()
		{
			if (!MotorOn)
			{
				return;
			}
			float dt = Time.deltaTime;
			CollisionFlags flags = CollisionFlags.None;

			if (MoveOnPlatforms && activePlatform != null)
			{
				Vector3 carry = activePlatform.TransformPoint(platformLocalPoint) - platformGlobalPoint;
				if (carry != Vector3.zero)
				{
					flags = characterController.Move(carry);
				}
				Quaternion turn = activePlatform.rotation * platformLocalRotation * Quaternion.Inverse(platformGlobalRotation);
				transform.rotation = Quaternion.Euler(0, turn.eulerAngles.y, 0) * transform.rotation;
			}

			Vector3 input = InputMoveVelocity;
			if (grounded || hoverMode)
			{
				velocity.x = input.x;
				velocity.z = input.z;
			}
			else
			{
				Vector3 horizontal = Vector3.MoveTowards(new Vector3(velocity.x, 0, velocity.z), new Vector3(input.x, 0, input.z), AirAcceleration * dt);
				velocity.x = horizontal.x;
				velocity.z = horizontal.z;
			}

			if (hoverMode)
			{
				float target = inputJump ? maxHoverSpeed : Mathf.Clamp(input.y, -maxHoverSpeed, 0f);
				velocity.y = Mathf.MoveTowards(velocity.y, target, maxHoverSpeed * 2f * dt);
				velocity = Vector3.ClampMagnitude(velocity, maxHoverSpeed);
			}
			else if (grounded)
			{
				velocity.y = inputJump ? Mathf.Sqrt(2f * Gravity * jumpHeight) : 0f;
			}
			else
			{
				velocity.y = Mathf.Max(velocity.y - Gravity * dt, -MaxFallSpeed);
				// Past the top of a jump, holding jump starts hovering when that is allowed.
				if (hoverWhenJump && inputJump && velocity.y <= 0f)
				{
					hoverMode = true;
				}
			}

			// On the ground the move reaches down by the step height, so walking down a slope keeps
			// contact.
			Vector3 move = velocity * dt;
			if (grounded && !hoverMode && velocity.y <= 0f)
			{
				move.y = -characterController.stepOffset;
			}
			Vector3 lastPosition = transform.position;
			hitPlatform = null;
			flags |= characterController.Move(move);

			Vector3 moved = (transform.position - lastPosition) / dt;
			velocity.x = moved.x;
			velocity.z = moved.z;

			bool wasGrounded = grounded;
			grounded = (flags & CollisionFlags.Below) != 0;
			if ((flags & CollisionFlags.Above) != 0)
			{
				if (grounded && OnCrushed != null)
				{
					OnCrushed();
				}
				velocity.y = Mathf.Min(velocity.y, 0f);
			}

			activePlatform = grounded ? hitPlatform : null;
			if (activePlatform != null)
			{
				platformGlobalPoint = transform.position;
				platformLocalPoint = activePlatform.InverseTransformPoint(transform.position);
				platformGlobalRotation = transform.rotation;
				platformLocalRotation = Quaternion.Inverse(activePlatform.rotation) * transform.rotation;
			}

			if (grounded)
			{
				float fallSpeed = velocity.y;
				velocity.y = 0f;
				if (!inputJump)
				{
					hoverMode = false;
				}
				if (!wasGrounded && OnLand != null)
				{
					OnLand(fallSpeed);
				}
			}
			else if (wasGrounded && OnAirbourne != null)
			{
				OnAirbourne();
			}
		}

		void OnControllerColliderHit(ControllerColliderHit hit)
		{
			// Only a surface facing mostly upward counts as something to stand on.
			if (hit.normal.y > 0.5f)
			{
				hitPlatform = hit.collider.transform;
			}
		}

		public void Reset(Vector3 newVelocity)
		{
			velocity = newVelocity;
		}

		public void ResetPlatform()
		{
			activePlatform = null;
		}

		// Turning it off also ends a hover, so a character let go from hovering falls.
		public void SetHoverWhenJump(bool hoverWhenJump)
		{
			this.hoverWhenJump = hoverWhenJump;
			if (!hoverWhenJump)
			{
				hoverMode = false;
			}
		}
	}
}
