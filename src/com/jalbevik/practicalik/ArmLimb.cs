/*
 * Drives a two-segment arm. Each physics step it cycles mood keyframes and interpolates toward
 * them, pulls the pose toward Target, and takes a ground-aware tip height from an ArmSpring. It
 * then lays the two node transforms end to end. Keys 1 to 3 switch mood at runtime.
 */
using UnityEngine;

namespace com.jalbevik.practicalik {
	public class ArmLimb : BaseLimb {

		public ArmSpring Spring;
		public float AnimationToTargetWeight = 1;


		/// <summary>
		/// Re-applying pos and rot after the base call discards the zAngle and yAngle twists the
		/// base applied, and parenting makes the arm move with parent.
		/// </summary>
		public override void Attach (GameObject parent, Vector3 pos, Quaternion rot, float zAngle = 0, float yAngle = 0) {
			base.Attach (parent, pos, rot, zAngle, yAngle);

			OrientationTransform = parent.transform;
			transform.position = pos;
			transform.rotation = rot;

			transform.parent = parent.transform;

		}


		protected override void Setup () {
			positions = new Vector3[2];
			newPositions = new Vector3[2];

			// Replaces the sequence, so arms know only normal, happy and run.
			sequence = new PositionSequence ();

			sequence.Add ("normal", new Vector3[]{ Vector3.forward * NodeLength, (Vector3.forward + Vector3.up).normalized * NodeLength * 2 }, 1f,0f);
			sequence.Add ("normal", new Vector3[]{ (Vector3.forward + Vector3.down).normalized * NodeLength, (Vector3.forward + Vector3.down).normalized * NodeLength * 2 }, 1f,0f);



			sequence.Add ("happy", new Vector3[]{ Vector3.forward * NodeLength, (Vector3.forward + Vector3.up).normalized * NodeLength * 2 }, 1f,0f);
			sequence.Add ("happy", new Vector3[]{ Vector3.forward * NodeLength, (Vector3.forward * 0f + Vector3.up).normalized * NodeLength * 2 }, 1f,0f);

			sequence.Add ("run", new Vector3[]{ (Vector3.forward + Vector3.left).normalized * NodeLength, (Vector3.forward + Vector3.right).normalized * NodeLength * 2 }, 1f,0f);
			sequence.Add ("run", new Vector3[]{ (Vector3.forward + Vector3.left).normalized * NodeLength, (Vector3.forward + Vector3.right).normalized * NodeLength * 2 }, 1f,0f);

		
		}


		/// <summary>
		/// Only happy keeps the current sequenceOffset; every other mood restarts from frame 0.
		/// </summary>
		public void SetEmotion(string name) {
			int offset = sequenceOffset;


			if(name == "happy") {
			} else {
				offset = 0;
			}
			sequence.RewindSequence (name, offset);
		}


		void Update() {


			if (Input.GetKeyDown (KeyCode.Alpha1)) {
				SetEmotion ("normal");
			}

			if (Input.GetKeyDown (KeyCode.Alpha2)) {
				SetEmotion ("happy");
			}

			if (Input.GetKeyDown (KeyCode.Alpha3)) {
				SetEmotion ("run");
			}
		}

		void FixedUpdate() {
			// Counts down 0.15 per step from 1, dropping below zero on the seventh step (1 - 7 ×
			// 0.15 = -0.05), so a new keyframe arrives every seven steps.
			sequenceTime -= 1 * 0.15f;;


			if(sequenceTime < 0) {
				sequenceTime = 1;

				for (int i = 0; i < newPositions.Length; i++) {
					positions [i] = newPositions[i];
				}


				newPositions = sequence.GetNextPoint ();
			}

			for (int i = 0; i < positions.Length; i++) {
				// Lerping positions in place makes the factor compound, so the joints nearly reach
				// the keyframe before the next swap.
				positions [i] = Vector3.Lerp(positions[i], newPositions[i], 1 - sequenceTime);
			}


			Vector3 pos = transform.TransformPoint (positions [1]);
			Vector3 toTarget = Target - pos;
			Vector3 middlePoint = transform.TransformPoint (positions [0]);
			Spring.Calculate (Target);

			// The middle joint moves halfway to the target's height and the tip halfway to the
			// spring's height.
			middlePoint.y = (middlePoint.y + Target.y) * 0.5f;
			pos.y = (Spring.transform.position.y + pos.y) * 0.5f;



			float halfLength = NodeLength * 0.5f;
			// Each node sits at its segment's centre: it is placed at the segment start, aimed,
			// then pushed half a NodeLength forward, and node 1 starts where node 0 ends.
			nodes [0].transform.position = transform.position;
			nodes [0].transform.LookAt (middlePoint + toTarget * AnimationToTargetWeight);
			nodes [0].transform.position += nodes[0].transform.forward * halfLength;

			nodes [1].transform.position = nodes [0].transform.position + nodes[0].transform.forward * halfLength;
			nodes [1].transform.LookAt (pos + toTarget * AnimationToTargetWeight);
			nodes [1].transform.position += nodes[1].transform.forward * halfLength;
		
		}


		
	}
}
