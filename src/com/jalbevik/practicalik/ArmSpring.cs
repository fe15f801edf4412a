/*
 * Slides the arm's spring under a world target, keeping its height, then casts down to push it
 * with a damped force and set TouchPoint.
 */
using UnityEngine;

namespace com.jalbevik.practicalik {
	public class ArmSpring : BaseSpring {
		
		protected override void Setup () {
			CastCompensation = Vector3.up * 4;
			MaxSpringDistance = 0;
		}

		public override void Calculate (Vector3 worldPosition = new Vector3()) {
			Vector3 target = worldPosition;

			Vector3 legPos = transform.position;
			float oldHeight = legPos.y;
			legPos = target;
			legPos.y = oldHeight;

			transform.position = legPos;



			RaycastHit hit = new RaycastHit ();


			if (Physics.Raycast (transform.position + CastCompensation, Vector3.down, out hit, 100, Mask)) {

				if (hit.point.y < transform.position.y) {
					TouchPoint = hit.point;
					

					// The height term adds the spring's offset from the target's height.
					SpringCompressionForce += (SpringDistance - (transform.position.y + (legPos.y - worldPosition.y) * 1 - hit.point.y)) * SpringCompressionAcceleration;

				
					SpringCompressionForce *= SpringDamping;

					transform.position += Vector3.up * SpringCompressionForce;


					Vector3 stretchPos = transform.position;

					// With MaxSpringDistance 0, TouchPoint rises to the spring's height, e.g. 1.5
					// above the hit gives hit + 1.5 up.
					if ((stretchPos.y - hit.point.y) > MaxSpringDistance) {
						TouchPoint = TouchPoint + Vector3.up * ((transform.position.y - hit.point.y) - MaxSpringDistance);
					}

				
				}  else {
					// Ground at or above the spring snaps it one unit over the hit.
					transform.position = hit.point + Vector3.up * 1;
					TouchPoint = hit.point + Vector3.up * 0.01f;
				}
			


			}
			
			
		}



	}
}
