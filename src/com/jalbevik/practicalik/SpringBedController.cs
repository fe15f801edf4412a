/*
 * Keyboard test driver. Holding W moves forward at 15 units per second with limb speed 2;
 * otherwise limb speed is 0.9. A and D yaw by 5° each physics tick around world up.
 */
using UnityEngine;

namespace com.jalbevik.practicalik {
	public class SpringBedController : MonoBehaviour {

		public LimbManager limbManager;


		// Use this for initialization
		void Start () {

		}
		
		void FixedUpdate () {

			if (Input.GetKey(KeyCode.W)) {
				limbManager.SetLimbSpeed(2f);

				// Inside FixedUpdate, Unity's Time.deltaTime returns the fixed timestep.
				transform.position= transform.position + transform.forward * Time.deltaTime* 15f;
			}
			else {
				limbManager.SetLimbSpeed(0.9f);
			}

			if (Input.GetKey(KeyCode.A)) {
				transform.RotateAround(transform.position, Vector3.up, -5);
			}

			if (Input.GetKey(KeyCode.D)) {
				transform.RotateAround(transform.position, Vector3.up, 5);
			}
		}
	}
}
