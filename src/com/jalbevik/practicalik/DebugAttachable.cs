/*
 * On Start, attaches itself to its scene parent at its current world pose, so a part placed under
 * a parent in the editor joins the attachment chain.
 */
using UnityEngine;

namespace com.jalbevik.practicalik{
	public class DebugAttachable : Attachable {
		// Use this for initialization
		void Start () {
			if (transform.parent != null) {
				Attach (transform.parent.gameObject, transform.position, transform.rotation, 0, 0);
			}
		}
		
		// Update is called once per frame
		void Update () {
		}
	}
}
