/*
 * Spring that skips raycasting: Calculate snaps the touch point, position and tilt offset directly
 * to the given world position.
 */
using UnityEngine;

namespace com.jalbevik.practicalik{
	public class DummySpring : LegSpring {
		protected override void Setup (){
		}
		public override void Calculate (Vector3 worldPosition = default(Vector3)){
			this.TouchPoint = worldPosition;
			this.transform.position = worldPosition;
			this.TiltOffset = worldPosition;
		}
	}
}
