/*
 * Test driver that raises or lowers a step value with keys 9 and 0 and logs it each physics tick
 * together with cos(π·cos(step)).
 */
using UnityEngine;

public class RadialTest : MonoBehaviour {

	public GameObject spinner1;
	public GameObject spinner2;

	public float phase;
	public float phase2;

	public float phaseMult;

	// Use this for initialization
	void Start () {

	}

		float step= 1;

		private void Update() {

			if (Input.GetKeyDown(KeyCode.Alpha9))step= step + 0.1f;
			if (Input.GetKeyDown(KeyCode.Alpha0))step= step - 0.1f;
		}

		private void FixedUpdate() {

			float y= Mathf.Cos(step);
			// Example: step 1 gives cos(1) ≈ 0.540, then cos(0.540π) ≈ -0.126.
			float y2 = Mathf.Cos( y * Mathf.PI);

			Debug.Log(step + " " + y2);


		}
}
