using UnityEngine;

namespace com.jalbevik.practicalik{
	public class Cam : MonoBehaviour {
		public GameObject target;
		// Use this for initialization
		void Start () {

		}
		
		void FixedUpdate () {
			// Follows the target 15 units back along world -z and 12 units up, pitched 30° down.
			transform.position = target.transform.position - Vector3.forward*15 + Vector3.up*12;
			transform.rotation = Quaternion.AngleAxis (30, Vector3.right);
		}
	}
}
