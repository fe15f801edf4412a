/*
 * Builds mood keyframes for a two-joint leg whose offsets mostly lie on the x axis, with one
 * offset per joint and behaviour beyond setup coming from LegLimb.
 */
using UnityEngine;

namespace com.jalbevik.practicalik {
	public class BackwardLegLimb : LegLimb {


		protected override void Setup() {
			MaxSpringDistanceAddition = 1f;
			
			positions = new Vector3[2];
			newPositions = new Vector3[2];
			
			// Normal is a three-frame cycle that swings the tip from x 0 through x -1 to x 1 times
			// NodeLength.
			sequence.Add ("normal", new Vector3[]{new Vector3 (-1, -1, 0) * NodeLength, new Vector3 (0,-1,0) * NodeLength}, 0.5f);
			sequence.Add ("normal", new Vector3[]{new Vector3 (-1, -0.5f, 0) * NodeLength, new Vector3 (-1,-2,0) * NodeLength}, 0.5f);
			sequence.Add ("normal", new Vector3[]{new Vector3 (0.5f, -1, 0) * NodeLength, new Vector3 (1,-2,0) * NodeLength}, 0.5f);

			
			// Happy is a three-frame cycle that lifts the tip from pointing below forward to
			// pointing above it.
			sequence.Add ("happy", new Vector3[]{Vector3.forward * 0.5f * NodeLength, (Vector3.down + Vector3.forward * 0.5f).normalized * NodeLength * 2}, 1f);
			sequence.Add ("happy", new Vector3[]{(Vector3.forward - Vector3.up).normalized * NodeLength, (Vector3.forward*0.5f).normalized * NodeLength * 2}, 1f);
			sequence.Add ("happy", new Vector3[]{ (Vector3.forward).normalized * NodeLength, (Vector3.forward + Vector3.up).normalized * NodeLength * 2}, 1f);
			
			
			// Two identical angry frames hold one pose.
			sequence.Add ("angry", new Vector3[]{(Vector3.forward + Vector3.left).normalized * NodeLength, (Vector3.forward + Vector3.right).normalized * NodeLength * 2}, 1f);
			sequence.Add ("angry", new Vector3[]{(Vector3.forward + Vector3.left).normalized * NodeLength, (Vector3.forward + Vector3.right).normalized * NodeLength * 2}, 1f);
	
			
			// Kneel has a single frame, so that pose stays fixed.
			sequence.Add ("kneel", new Vector3[]{(Vector3.forward).normalized * NodeLength, (-Vector3.forward).normalized * NodeLength * 2}, 1, -3);

		}

	}
}
