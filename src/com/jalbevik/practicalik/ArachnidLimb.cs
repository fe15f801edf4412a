/*
 * Builds the mood keyframes for a two-joint leg, each offset scaled by NodeLength so poses grow
 * with segment size, while walking behaviour comes from LegLimb.
 */
using UnityEngine;

namespace com.jalbevik.practicalik {
	public class ArachnidLimb : LegLimb {
		
		protected override void Setup () {

			MaxSpringDistanceAddition = 1f;

			// One entry per joint, matching the two vectors in each keyframe below.
			positions = new Vector3[2];
			newPositions = new Vector3[2];
			
			// Idle and angry each add the same frame twice, so cycling through them holds a still
			// pose.
			sequence.Add ("idle", new Vector3[]{new Vector3 (0, -0.2f, 1) * NodeLength, new Vector3 (0, -1, 1) * NodeLength}, 0.5f, 2f);
			sequence.Add ("idle", new Vector3[]{new Vector3 (0, -0.2f, 1) * NodeLength, new Vector3 (0, -1, 1) * NodeLength}, 0.5f, 2f);

			// Normal alternates between two frames: in the second the middle joint rises and the
			// tip drops, e.g. with NodeLength 1 the tip goes from y -1 to y -2.
			sequence.Add ("normal", new Vector3[]{new Vector3 (0, -0.2f, 0.5f) * NodeLength, new Vector3 (0, -1, 0.5f) * NodeLength}, 0.5f, 3f);
			sequence.Add ("normal", new Vector3[]{new Vector3 (0, 0.5f, 0.5f) * NodeLength, new Vector3 (0, -2, 0.5f) * NodeLength}, 0.5f, 4f);

			sequence.Add ("happy", new Vector3[]{new Vector3 (0, -0.2f, 0.5f) * NodeLength, new Vector3 (0, -1, 1) * NodeLength}, 0.5f, 3f);
			sequence.Add ("happy", new Vector3[]{new Vector3 (0, -1, 0.5f) * NodeLength, new Vector3 (0, -3, 1) * NodeLength}, 0.5f, 4f);

			sequence.Add ("angry", new Vector3[]{(Vector3.forward + Vector3.left).normalized * NodeLength, (Vector3.forward + Vector3.right).normalized * NodeLength * 2}, 1f,0);
			sequence.Add ("angry", new Vector3[]{(Vector3.forward + Vector3.left).normalized * NodeLength, (Vector3.forward + Vector3.right).normalized * NodeLength * 2}, 1f,0);

			// Kneel frames use the three-argument form of Add.
			sequence.Add ("kneel", new Vector3[]{new Vector3 (0, 0.2f, 1) * NodeLength, new Vector3 (0, -0.2f, 0) * NodeLength}, 0.5f);
			sequence.Add ("kneel", new Vector3[]{new Vector3 (0, 0.2f, 1) * NodeLength, new Vector3 (0, -0.2f, 0) * NodeLength}, 0.5f);


		}
	}
}
