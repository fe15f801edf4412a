/*
 * Drives a leg through a looping sequence of keyframe point sets and cross-fades its
 * spring-distance offset between keyframes. Awake builds the sequence and runs the subclass Setup
 * hook, Start picks the limb's side and sequence offset, and Attach finds the owning LimbManager.
 * Each UpdateSequence call runs a countdown. When a keyframe ends, the target points become the
 * current points and the next points are fetched.
 */
using UnityEngine;

namespace com.jalbevik.practicalik{
	public class BaseLimb : Attachable{

		public bool IsLowest = false;
		public bool HorizontalInverted;
		public float footLength;
		public LimbManager Manager;
		public SpringBed SpringBed;
		public Transform OrientationTransform;
		public float MaxSpringDistanceAddition;
		protected int sequenceOffset = 0;
		public float NodeLength = 2.5f;
		public float MovementSpeed = 1;
		public float SpringDistance = 8;
		public GameObject[] nodes;

		protected Vector3[] positions;
		protected Vector3[] newPositions;
		protected PositionSequence sequence;

		protected float sequenceTime = 0.2f;
		protected float springDistanceOffset;
		protected float currentDistanceOffset;
		protected float newDistanceOffset;
		public bool skipImpulsePropagation;


		public void Awake(){
			sequence = new PositionSequence ();
			Setup ();
		}
		public override void Attach(GameObject parent, Vector3 pos, Quaternion rot, float zAngle=0, float yAngle=0){
			base.Attach (parent, pos, rot , zAngle, yAngle);
			FindLimbManager ();
		}
		/// <summary>
		/// Walks up the transform hierarchy. At an object with no transform parent it follows the
		/// Attachable Parent link instead, and it stops at the first object that has a LimbManager
		/// or when that link is null.
		/// </summary>
		public void FindLimbManager(){
			GameObject o = gameObject;
			while (o != null) {
				if (o.GetComponent<LimbManager> () != null) {
					Manager = o.GetComponent<LimbManager> ();
					break;
				} else {
					if (o.transform.parent != null) {
						o = o.transform.parent.gameObject;
					} else {
						if (o.GetComponent<Attachable> () != null) {
							o = o.GetComponent<Attachable> ().Parent;
						} else {
							break;
						}
					}
				}
			}
		}
		/// <summary>
		/// sequenceTime counts down from 1. With every speed factor at 1 and skipFrameFactor 1 it
		/// drops 0.05 per call, so one keyframe lasts 20 calls. Skipped frames scale the step by
		/// the same factor to keep the overall pace.
		/// </summary>
		public virtual void UpdateSequence(int skipFrameFactor){
			this.MovementSpeed = AttachManager.GlobalSpeed;
			this.sequenceTime -= (0.05f * this.MovementSpeed * this.sequence.GetPointSpeedMultiplier ()) * Manager.Speed * skipFrameFactor;

			if (this.sequenceTime < 0) {
				sequenceTime = 1;
				// positions needs at least newPositions.Length entries.
				for (int i = 0; i < newPositions.Length; i++) {
					positions[i] = newPositions[i];
				}
				this.currentDistanceOffset = this.newDistanceOffset;
				this.newDistanceOffset = this.sequence.GetSpringOffset ();
				// Fires the OnFootSequence hook while the sequence sits at index 0, before the
				// next point set is fetched.
				if (this.sequence.index == 0) {
					this.OnFootSequence ();
				}
				newPositions = this.sequence.GetNextPoint ();
			}

			// Linear blend between the two offsets. At sequenceTime 1 the result is
			// currentDistanceOffset and at 0 it is newDistanceOffset. At 0.25 it is 25% current
			// and 75% new.
			this.springDistanceOffset = this.currentDistanceOffset * this.sequenceTime + this.newDistanceOffset * (1-this.sequenceTime);
		}
		protected virtual void Setup(){
		}
		public void SetEmotion(string name){
			this.sequence.RewindSequence (name, this.sequenceOffset);
		}
		// Use this for initialization
		public void Start(){
			if (OrientationTransform == null) {
				return;
			}
			// Direction from this limb to the orientation reference, expressed in that reference's
			// own axes. A negative x component marks the limb as horizontally inverted.
			Vector3 relative = OrientationTransform.InverseTransformDirection((OrientationTransform.position - transform.position));

			this.sequence.RewindSequence ("normal",this.sequenceOffset);
			this.newPositions = this.sequence.GetNextPoint ();
			this.newDistanceOffset = this.sequence.GetSpringOffset ();

			if (relative.x < 0) {
				this.HorizontalInverted = true;
				// Only non-arachnid creatures get a mirrored sequence on the inverted side. Both
				// branches then rewind again so the chosen offset takes effect.
				if (!gameObject.GetComponent<global::jalbevik.creatures.lifeblock.LifeBlock> ().Model.Data.LimbData.isArachnid) {
					this.sequence.InvertHorizontal ();
				}
				this.sequenceOffset = 0;
				this.sequence.RewindSequence ("normal",this.sequenceOffset);
			} else {
				this.sequenceOffset = 2;
				this.sequence.RewindSequence ("normal",this.sequenceOffset);
			}
		}
		public virtual void OnFootSequence(){}
		public void FootBecameLowest(bool isLow){
			this.IsLowest = isLow;
		}
	}
}
