/*
 * Pins this object to a point fixed in the centron's local space. Each physics tick it passes that
 * point's current world position to the LegSpring's Calculate. Nothing is driven until
 * ResetCentron has set a centron.
 */
using UnityEngine;

namespace com.jalbevik.practicalik {

	public class SingleLegSpringDriver : MonoBehaviour {


		public GameObject CentronObject;

		Vector3 LocalPositionInCentron;
		public LegSpring Spring;

		public void ResetCentron(GameObject centron) {
			CentronObject= centron;

			// Stored in the centron's local space, so the point follows the centron's movement and
			// rotation.
			LocalPositionInCentron= CentronObject.transform.InverseTransformPoint(transform.position);
			Spring.ResetCentron();
		}

		// Use this for initialization
		void Awake () {

		}
		
		void FixedUpdate () {
			  if (CentronObject!=null) Spring.Calculate(CentronObject.transform.TransformPoint(LocalPositionInCentron));
		}
	}

}
