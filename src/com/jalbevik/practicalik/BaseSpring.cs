/*
 * Base for ground springs. It holds contact state, the touch point and the tuning values, and
 * Start calls the overridable Setup hook. Calculate does nothing here, so subclasses supply the
 * actual spring behaviour.
 */
using UnityEngine;

namespace com.jalbevik.practicalik{
	public class BaseSpring : MonoBehaviour {
		public bool IsDefault;
		public bool InContact;
		public Vector3 CastCompensation;
		public LayerMask Mask;
		public Vector3 TouchPoint;
		public Vector3 TiltOffset;
		public float MaxSpringDistance = 3.3f;
		public float SpringCompressionForce = 0;
		public float SpringDistance = 3;
		public float SpringCompressionForceSmooth = 0;
		public float SpringDamping = 0.8f;
		protected float SpringCompressionAcceleration = 0.10f;


		// Use this for initialization
		void Start () {
			Setup ();
		}
		
		protected virtual void Setup(){
		}
		public virtual void Calculate (Vector3 worldPosition = default(Vector3)){
		}
	}
}
