/*
 * Makes an attached body part trail its parent with lag, sag, ground contact and inertia, and lets
 * it turn toward the camera for a while. Attach unparents the transform so the part moves freely,
 * and builds a TPoseHelper object that mirrors the rest pose from the parent's helper. Parents
 * must therefore be attached before their children. UpdateSelf does the per-step motion: a terrain
 * raycast plus mass and any pending impulse set a vertical sag. The position is blended between a
 * swinging pivot and the rigid attach point by Rigidity. The rotation is blended toward the rest
 * orientation and limited to 10° per step.
 */
using UnityEngine;
using jalbevik.creatures;

namespace com.jalbevik.practicalik{
	public class Draggable : Attachable {
		public static Draggable GeneBeamNeckPreview = null;
		private float followCamTimer = 0;
		private float followCamTimerStart = 0;
		private bool faceCamera;
		public Vector3 oldPosition;
		public LayerMask Mask;
		private Vector3 fallDiff = Vector3.zero;
		private Vector3 lastPosition;
		private Quaternion lastRotation;
		public Vector3 TPosePosition;
		public Quaternion TPoseRotation;
		public GameObject TPoseHelper;
		public bool skipTPose = false;
		private Vector3 pivot;

		public override void Attach(GameObject parent, Vector3 pos, Quaternion rot, float zAngle=0, float yAngle=0){
			base.Attach (parent, pos, rot, zAngle, yAngle);
			transform.parent = null;
			if (!skipTPose) {
				if (TPoseHelper == null) {
					TPoseHelper = new GameObject ("TPoseHelper");
					TPoseHelper.transform.parent = App.CreatureIKObjects;
				}
				// Seeds oldPosition one unit behind the part, so the first inertia is the forward
				// vector with y removed, scaled by 5.5.
				oldPosition = transform.position - transform.forward;
				if (Parent != null) {
					if (Parent.GetComponent<Draggable> () != null) {
						GameObject parentHelper = Parent.GetComponent<Draggable> ().TPoseHelper;
						if (parentHelper != null) {
							Vector3 tPoseWorldPos = parentHelper.transform.position + parentHelper.transform.TransformVector (this.LocalOffsetFromParent);
							TPoseHelper.transform.position = tPoseWorldPos;
							TPoseHelper.transform.rotation = Quaternion.LookRotation (
								parentHelper.transform.TransformDirection (LocalForwardFromParent),
								parentHelper.transform.TransformDirection (LocalUpFromParent)
							);
						}
					}
				} else {
					// A root part's rest pose sits at the world origin with no rotation.
					TPoseHelper.transform.position = Vector3.zero;
					TPoseHelper.transform.rotation = Quaternion.identity;
				}
			}
			Mask = LayerMaskExtensions.Create (App.Layers.Terrain);
		}
		public override void UpdateSelf(int skipFrameFactor){
			if (IsPartOfLimb || Parent == null) {
				return;
			}
			if (AttachManager.mode == AttachableManager.AttachableMode.TPOSE) {
				return;
			}
			// fallDiff is rebuilt each step. Its y value is later subtracted from the aim point,
			// so a positive value makes the part droop.
			fallDiff.y = 0;
			RaycastHit hit = new RaycastHit ();
			if (Physics.Raycast (transform.position + Vector3.up*4, Vector3.down, out hit, 100, Mask)) {
				Vector3 newPos = hit.point;
				float anchorFall = 1.3f;
				if (!AttachManager.GetComponent<global::jalbevik.creatures.lifeblock.Creature>().Frozen) {
					anchorFall = 1;
				}
				// Height above the ground is scaled by 1.3 while the creature is Frozen.
				float diff = (this.transform.position.y - newPos.y) * this.AttachNormalMultiplier * anchorFall;
				if (diff > 0) {
					// Above ground the sag is a constant 4 × (Mass − MassModifyer), for example 4
					// when Mass is 1 and the modifier is 0. Below ground the negative height lifts
					// the aim point instead.
					fallDiff.y += 4*(Mass - this.MassModifyer);
				} else {
					fallDiff.y += diff;
				}
				this.LastRaycastPoint = this.transform.position - hit.point;
			}
			// The impulse is applied once and then cleared. A magnitude of 0.1 with an effective
			// mass of 1 lowers fallDiff.y by 1, which raises the aim point by one unit.
			fallDiff.y -= ImpulsePropagationMagnitude * (Mass - this.MassModifyer) * 10;
			ImpulsePropagationMagnitude = 0;
			Vector3 pPos = Parent.transform.position + Parent.transform.TransformVector (this.LocalOffsetFromParent);
			// The pivot sits AttachNormalMultiplier units back from the attach point along the
			// parent's rest forward.
			pivot = pPos - Parent.transform.TransformDirection(LocalForwardFromParent) * this.AttachNormalMultiplier;
			float toOffsetDistance = Parent.transform.TransformVector (this.LocalOffsetFromParent).magnitude;
			Vector3 dir = (pivot) - (this.transform.position + Target - fallDiff);
			Vector3 inertia = Vector3.zero;
			if (!AttachManager.GetComponent<global::jalbevik.creatures.lifeblock.Creature>().Frozen) {
				inertia = this.transform.position - oldPosition;
				inertia.y = 0;
				inertia *= 5.5f;
			}
			// At a Rigidity sum of 0 the part hangs AttachNormalMultiplier units from the pivot
			// along its own forward, swinging freely. At 1 it snaps onto the attach point.
			transform.position = Vector3.Lerp (pivot + this.transform.forward* this.AttachNormalMultiplier,
				pPos, Rigidity + this.RigidityModifyer);
			Quaternion targetRotation;

			if (this.IsPartOfNeck) {
				Vector3 neckForward = -dir;
				Vector3 neckUp = Vector3.up;
				// Lerp with t = 1 returns neckUp, so neck parts always use world up.
				targetRotation = Quaternion.LookRotation (neckForward, Vector3.Lerp (Parent.transform.TransformDirection(LocalUpFromParent), neckUp, 1f));
			} else {
				// Subtracting the horizontal inertia makes the facing lag behind movement.
				targetRotation = Quaternion.LookRotation (-dir - inertia, Parent.transform.TransformDirection(LocalUpFromParent));
			}
			Quaternion jointRotation = Quaternion.Lerp (targetRotation, 
				Quaternion.LookRotation (Parent.transform.TransformDirection(LocalForwardFromParent), Parent.transform.TransformDirection(LocalUpFromParent)),
				Rigidity + RigidityModifyer);
			// Turns at most 10° per step, then moves only halfway there, which smooths out sudden
			// changes.
			Quaternion rotating = Quaternion.RotateTowards (transform.rotation, jointRotation , 10);
			this.oldPosition = transform.position;
			transform.rotation = Quaternion.Lerp (transform.rotation, rotating, 0.5f);
			if (faceCamera || followCamTimer > 0) {
				// The camera blend weight ramps by 0.1 per step, reaching full in about ten steps.
				// The hold timer decays by 0.02, lasting about 50 steps, while GeneBeamNeckPreview
				// is null.
				if (followCamTimerStart < 1) {
					followCamTimerStart += 0.1f;
				}
				if (followCamTimer > 0 && GeneBeamNeckPreview == null)  {
					followCamTimer -= 0.02f;
				}
				Quaternion lw = Quaternion.LookRotation (Camera.main.transform.position - transform.position, Vector3.up);
				transform.rotation = Quaternion.Lerp (transform.rotation, lw, followCamTimerStart);
			}
		}
		public void SetFaceCamera (bool faceCamera) {
			if (!this.faceCamera) {
				if (faceCamera == true) {
					// The ramp restarts only when facing is switched on from off after the hold
					// timer has run out. Timer is always reset to 1, so switching off still keeps
					// facing the camera until the timer runs out.
					if (followCamTimer <= 0) {
						followCamTimerStart = 0;
					}
				}
			}
			this.faceCamera = faceCamera;
			this.followCamTimer = 1;
		}
		private Quaternion ClampRotationAroundXAxis(Quaternion q, float MinimumX, float MaximumX)
		{

			
			q.x /= q.w;
			q.y /= q.w;
			q.z /= q.w;
			q.w = 1.0f;
			
			float angleX = 2.0f * Mathf.Rad2Deg * Mathf.Atan (q.y);
			angleX = Mathf.Clamp (angleX, MinimumX, MaximumX);
			q.y = Mathf.Tan (0.5f * Mathf.Deg2Rad * angleX);
			return q;         
			
		}
		void OnDrawGizmos(){
		}
		protected override void OnDestroy(){
			base.OnDestroy ();
			// The helper is a separate scene object, not parented under this part, so it has to be
			// destroyed explicitly.
			Destroy (TPoseHelper);
		}
	}
}
