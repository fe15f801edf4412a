/*
 * Eye part that follows its parent like a Draggable but without sag, inertia or ground contact,
 * and rotates an eyeball toward LookTarget. With IsKinematic set, it uses the plain Draggable
 * behaviour instead.
 */
using UnityEngine;

namespace com.jalbevik.practicalik{
	public class DraggableEye : Draggable {
		public bool IsKinematic;
		public Vector3 LookTarget;
		private Vector3 fallDiff = Vector3.zero;
		private Vector3 lastPosition;
		private Quaternion lastRotation;
		public Transform EyeballTransform;
		public Transform EyeForward;
		private void Awake(){
			if (EyeballTransform == null) {
				EyeballTransform = transform;
			}
			if (EyeForward == null) {
				EyeForward = transform;
			}
		}
		public override void UpdateSelf(int skipFrameFactor){
			if (this.IsKinematic) {
				base.UpdateSelf (skipFrameFactor);
				return;
			}
			if (IsPartOfLimb || Parent == null) {
				return;
			}
			if (AttachManager.mode == AttachableManager.AttachableMode.TPOSE) {
				return;
			}
			fallDiff.y = 0;
			Vector3 parentDesiredPosition = Parent.transform.position + Parent.transform.TransformVector (this.LocalOffsetFromParent)
				- Parent.transform.TransformDirection (LocalForwardFromParent);
			Vector3 dir = (parentDesiredPosition) - (this.transform.position - fallDiff);
			// At a Rigidity sum of 0 the eye sits AttachNormalMultiplier units from the aim point
			// toward its current position. At 1 it sits on the attach point.
			transform.position = Vector3.Lerp (parentDesiredPosition - dir.normalized * this.AttachNormalMultiplier*1, Parent.transform.position + Parent.transform.TransformVector (this.LocalOffsetFromParent),
				Rigidity+RigidityModifyer);
			// Awake points an unassigned EyeballTransform at this transform, so this branch runs only
			// when EyeballTransform is a different transform.
			if (EyeballTransform != transform) {
				Quaternion targetRotation = Quaternion.LookRotation (-dir, Vector3.up);
				Quaternion jointRotation = Quaternion.Lerp (targetRotation, 
					Quaternion.LookRotation (Parent.transform.TransformDirection (LocalForwardFromParent), Parent.transform.TransformDirection (LocalUpFromParent)),
					Rigidity + RigidityModifyer * 1.25f);
				Quaternion rotating = Quaternion.RotateTowards (transform.rotation, jointRotation, 10);
				transform.rotation = Quaternion.Lerp (transform.rotation, rotating, 0.5f);

				Vector3 eyeballForward = LookTarget - EyeballTransform.position;
				EyeballTransform.localRotation = Quaternion.identity;
				float angOld = Vector3.Angle (EyeForward.forward, eyeballForward);
				// The eyeball turns at most 25° from EyeForward toward the target. A target 40°
				// off therefore gets a 25° turn.
				if (angOld > 25) {
					angOld = 25;
				}
				// Converts degrees to radians, because Vector3.RotateTowards takes radians.
				angOld = Mathf.Deg2Rad * angOld;
				eyeballForward = Vector3.RotateTowards (EyeForward.forward, eyeballForward, angOld, 0.0f);
				EyeballTransform.rotation = Quaternion.LookRotation (eyeballForward);
			}
		}
		void OnDrawGizmos(){
			Gizmos.color = Color.blue;
			Gizmos.DrawSphere (LookTarget, 0.5f);
		}
	}
}
