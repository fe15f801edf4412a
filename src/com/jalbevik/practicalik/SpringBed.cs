/*
 * Keeps a creature's centron object hovering over this transform. Each FixedUpdateExternal call
 * runs CalculateSprings, but only when a centron is set and Paused is false. CalculateSprings
 * builds a damped floating support from the height error, then moves and tilts the centron. Leg
 * springs are kept in two lists, and DummySpring instances are left out of the centron list.
 * SetCentron moves the Draggable pause from the old centron to the new one. ApplyBlockForce turns
 * the centron away from a LifeBlock in small capped steps.
 */
using UnityEngine;
using System.Collections.Generic;


namespace com.jalbevik.practicalik {
	public class SpringBed : MonoBehaviour {

		public bool IgnoreSmoothing= false;
		float ConstraintHeight= 1f;

		bool restrict= false;
		public float ConstraintYPosition;

		public Vector3 ConstraintPosition;


		public bool Freeze;
		public GameObject GhostBone;

		public bool Paused= false;
		public float LimbAnimationSpeed= 1;

		public float PhaseSpeed= 1;
		public SingleLegSpringDriver[] SpringBedSprings;

		public Vector3 JumpVector;
		public GameObject SpringCentronObject;
		public LayerMask Mask;

		public float SelfSpringDistance= 1f;
		float SelfSpringHeight= 2f;

		public Vector3 ConnectionOffset;

		bool airborne= false;
		Vector3 airbornePosition;

		int legSpringCount;
		List<LegSpring> springs;
		List<LegSpring> centronPositionSprings;

		Vector3 tiltUpVector;

		Vector3 springCentron;


		public bool IsStructure= false;

		public float floatingSupport= 0;


		void Awake() {
			centronPositionSprings= new List<LegSpring>();
			springs= new List<LegSpring>();

			// Runs after the lists exist, so a centron assigned in the inspector gets its
			// Draggable paused at startup.
			SetCentron(SpringCentronObject);
		}

		void Start() {
		}

		void OnDestroy() {
			for(int i= 0; i < SpringBedSprings.Length; i++) {
				if (SpringBedSprings[i]) Destroy(SpringBedSprings[i].gameObject);
			}
		}

		public void SetCentron(GameObject centronGameObject) {

			// Re-enables Draggable updates on the previous centron, so only the current centron
			// stays paused.
			if (SpringCentronObject!= null && SpringCentronObject.GetComponent<Draggable>()!= null) {

				SpringCentronObject.GetComponent<Draggable>().PauseUpdate(false);
			}

			SpringCentronObject= centronGameObject;

			if (SpringCentronObject!= null && SpringCentronObject.GetComponent<Draggable>()!= null) {

				SpringCentronObject.GetComponent<Draggable>().PauseUpdate(true);
			}
		}



		public void AddSpring(LegSpring spring) {
			springs.Add(spring);
			// A DummySpring stays in springs but is not added to centronPositionSprings.
			if (!(spring is DummySpring)) centronPositionSprings.Add(spring);
		}

		public void RemoveSpring(LegSpring spring) {
			springs.Remove(spring);
			centronPositionSprings.Remove(spring);
		}

		/// <summary>
		/// The y argument is not used: the first call adds a fixed 2 units of upward jump, and
		/// later calls do nothing while airborne is true.
		/// </summary>
		public void AddAirborneVelocity(float y) {
			if (!airborne)
			{
				JumpVector+= Vector3.up * 2f;
				airborne= true;
			}
		}

		public void FixedUpdateExternal(int LOD= 0) {

			if (SpringCentronObject== null) {
				return;
			}

			if (Paused) return;

			CalculateSprings(LOD);

		}



		public void ApplyBlockForce(global::jalbevik.creatures.lifeblock.LifeBlock lb) {

			Vector3 bl= transform.position - lb.transform.position;
			// Turning the offset 180° about this object's up axis makes it point roughly from this
			// object toward the block.
			bl= Quaternion.AngleAxis(180, transform.up) * bl;

			bl.y= 0;
			// The flattened vector points away from the block and is used below as the up hint, so
			// the centron leans away from the block.
			Vector3 ble= -bl;


			Quaternion matFrom = Quaternion.LookRotation(transform.forward, ble);
			Quaternion to = Quaternion.RotateTowards(SpringCentronObject.transform.rotation,matFrom , 5);


			// The target is already capped at 5°, and each call moves at most 2.5° of it with a
			// 0.2 slerp, roughly 0.5° per call.
			SpringCentronObject.transform.rotation= Quaternion.Slerp(SpringCentronObject.transform.rotation,Quaternion.RotateTowards(SpringCentronObject.transform.rotation,to, 2.5f), 0.2f);

		}

		public void CalculateSprings(int LOD= 0) {

			springCentron= Vector3.zero;

			springCentron.y= transform.position.y;
			springCentron.x= transform.position.x;
			springCentron.z= transform.position.z;
			float dh, dh2;
			Vector3 down;

			// Height error against a target 0.7 above this transform plus ConstraintYPosition.
			// Example: this y 0, ConstraintYPosition 0 and centron y 0.2 give dh = 0.5.
			dh= (transform.position.y + ConstraintYPosition +0.7f - SpringCentronObject.transform.position.y );

			// This is a leaky integrator. With dh 0.5 the first tick gives (0 + 0.225) × 0.9 ≈
			// 0.2. Under a constant dh it settles at 4.05 × dh.
			floatingSupport+= dh * 0.45f;
			floatingSupport*= 0.9f;

			dh2= Mathf.Abs(dh);

			springCentron.y+= floatingSupport;


			// Structures snap straight to 0.5 above the target with their local rotation reset,
			// with no smoothing.
			if (IsStructure) {
				
				springCentron+= Vector3.up * 0.5f;
				SpringCentronObject.transform.position= springCentron;
				SpringCentronObject.transform.localRotation = Quaternion.identity;
			}
			else {
				// The lerp factor grows with the error: dh 0.5 gives 0.0225 per tick. Vector3.Lerp
				// clamps t, so the centron snaps once |dh| reaches about 22.2.
				SpringCentronObject.transform.position= Vector3.Lerp(SpringCentronObject.transform.position, springCentron, 0.045f * dh2);
				// Removes roll and pitch while keeping the forward direction, closing 10% of the
				// gap each tick.
				SpringCentronObject.transform.rotation= Quaternion.Lerp(SpringCentronObject.transform.rotation, Quaternion.LookRotation(SpringCentronObject.transform.forward, Vector3.up), 0.1f);
			
				// Needs a Creature on the same object. When it is Frozen, the nose pitches down by
				// aiming at forward with y set to -0.15.
				if (GetComponent<global::jalbevik.creatures.lifeblock.Creature>().Frozen) {
					down= SpringCentronObject.transform.forward;
					down.y= -0.15f;

					SpringCentronObject.transform.rotation= Quaternion.Lerp(SpringCentronObject.transform.rotation, Quaternion.LookRotation(down, Vector3.up), 0.2f);
				}


			}

		}
	}
}
