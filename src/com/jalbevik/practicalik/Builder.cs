/*
 * Test builder that raycasts from the mouse to place a cursor on hit surfaces and spawns the
 * selected prefab on click. Number keys 1–7 choose the prefab, F and G pause and resume the
 * creature's spring controller, and C makes the part under the cursor the centroid. The cursor's
 * rotation comes from the surface normal and the hit object's up axis, with a fallback when those
 * two are parallel.
 */
using UnityEngine;

namespace com.jalbevik.practicalik{
	public class Builder : MonoBehaviour {
		public GameObject Mass;
		public SpringBed SpringBed;
		public GameObject prefab1;
		public GameObject prefab2;
		public GameObject prefab3;
		public GameObject prefab4;
		public GameObject prefab5;
		public GameObject prefab6;
		public GameObject prefab7;
		public GameObject currentPrefab;
		public GameObject cursor;
		public LayerMask mask;

		// Use this for initialization
		void Start () {
			// Spawns the first prefab at once with its Draggable Mass set to 0. prefab1 must carry
			// both Attachable and Draggable components.
			currentPrefab = prefab1;

			GameObject obj = Instantiate (currentPrefab);

			Attachable a = obj.GetComponent<Attachable> ();
			Draggable d = a.GetComponent<Draggable> ();
			d.Mass = 0;
			return;
		}

		/// <summary>
		/// Averages every Attachable position in the spring centron object's local space, giving
		/// each one a weight of 1/n (0.25 for four parts). It also tracks the lowest Attachable
		/// that is not a BaseLimb.
		/// </summary>
		private void FindAndRecalculateCentroid (){
			Attachable[] limbs = FindObjectsOfType<Attachable> ();

			Vector3 massCenter = Vector3.zero;
			Attachable closest = null;
			float dist = 9999;
			foreach (Attachable limb in limbs) {
				Vector3 relative = this.SpringBed.SpringCentronObject.transform.InverseTransformPoint(limb.transform.position);
				if (relative.y < dist) {
					if (limb.GetComponent<BaseLimb>() == null) {
						closest = limb;
						Vector3 localRelative = this.SpringBed.SpringCentronObject.transform.InverseTransformPoint(limb.transform.position);
						dist = localRelative.y;
						Debug.Log ("ATTACH Y " + limb.transform.position.y + " " + limb.transform.gameObject.name);
					}
				}
				massCenter += this.SpringBed.SpringCentronObject.transform.InverseTransformPoint(limb.transform.position);
			}
			{
				float weight = 1 / (float)(limbs.Length);
				massCenter *= weight;
			}
		}
		void Unpause () {
			Attachable[] limbs = FindObjectsOfType<Attachable> ();
			// Expects at least one Attachable in the scene. It re-enables the spring controller on
			// that part's manager and then restarts it with Run.
			limbs [0].AttachManager.GetComponent<SpringBedController> ().enabled = true;
			limbs [0].AttachManager.Run ();
		}
		void Pause () {
			Attachable[] limbs = FindObjectsOfType<Attachable> ();
			// Turning off the SpringBedController freezes the spring update until Unpause turns it
			// back on.
			limbs [0].AttachManager.gameObject.GetComponent<SpringBedController> ().enabled = false;
		}
		void SelectionToCentron (Attachable limb) {
			limb.BecomeCentroid ();
		}

		// Update is called once per frame
		void Update () {
			this.UpdateControls ();
			Vector3 mPos = Input.mousePosition;
			Ray r = Camera.main.ScreenPointToRay (mPos);
			RaycastHit hit;
			// Only colliders in mask within 100 units are hit.
			if (Physics.Raycast (r.origin, r.direction, out hit, 100, mask)) {
				cursor.transform.position = hit.point;
				Attachable limb = hit.collider.gameObject.GetComponent<Attachable>();

				// Angle between the hit object's up axis and the surface normal, used below to
				// detect when the two are parallel.
				float angle = Vector3.Angle(hit.collider.gameObject.transform.up, hit.normal);
				cursor.transform.rotation = Quaternion.LookRotation(hit.normal, hit.collider.gameObject.transform.up);

				if (Input.GetMouseButtonDown(0)) {
					GameObject obj = Instantiate (currentPrefab);
					Attachable a = obj.GetComponent<Attachable> ();
					if (a.ForceLookRotationWorldUp) {
						Debug.Log ("FUG");
						cursor.transform.rotation = Quaternion.LookRotation(hit.normal, Vector3.up);
					} else {
						cursor.transform.rotation = Quaternion.LookRotation(hit.normal, hit.collider.gameObject.transform.up);
						// When the normal is parallel to the object's up axis, LookRotation has no
						// usable up direction. The normal rotated 90° about the object's right
						// axis is used as up instead.
						if (angle == 0 || angle == 180) {
							cursor.transform.rotation = Quaternion.LookRotation (hit.normal, Quaternion.AngleAxis (90, hit.collider.gameObject.transform.right) * hit.normal);
						}
					}
					FindAndRecalculateCentroid ();
				}
				if (Input.GetKeyDown(KeyCode.C)) {
					this.SelectionToCentron (hit.collider.gameObject.GetComponent<Attachable> ());
				}
			}
		}
		private void UpdateControls(){
			if (Input.GetKeyDown(KeyCode.Alpha1)) {
				currentPrefab = prefab1;
			}
			if (Input.GetKeyDown(KeyCode.Alpha2)) {
				currentPrefab = prefab2;
			}
			if (Input.GetKeyDown(KeyCode.Alpha3)) {
				currentPrefab = prefab3;
			}
			if (Input.GetKeyDown(KeyCode.Alpha4)) {
				currentPrefab = prefab4;
			}
			if (Input.GetKeyDown(KeyCode.Alpha5)) {
				currentPrefab = prefab5;
			}
			if (Input.GetKeyDown(KeyCode.Alpha6)) {
				currentPrefab = prefab6;
			}
			if (Input.GetKeyDown(KeyCode.Alpha7)) {
				currentPrefab = prefab7;
			}
			if (Input.GetKeyDown(KeyCode.F)) {
				Pause ();
			}
			if (Input.GetKeyDown(KeyCode.G)) {
				Unpause ();
			}
		}
	}
}
