/*
 * Base part in a tree linked through Parent and Children. Attach places the part, records its
 * offset and axes in the parent's local space, and registers it with the creature's
 * AttachableManager. ExecuteTPose replays that stored pose, and BecomeCentroid reverses the links
 * so this part hangs from the root. PropagadeImpulse raises impulse values up the chain, and the
 * manager calls the overridable UpdateSelf on running parts.
 */
using UnityEngine;
using System.Collections.Generic;

namespace com.jalbevik.practicalik {
public class Attachable : MonoBehaviour {



	public float Mass = 0.5f;

	/// <summary>
	/// Filled by Attach; SetColliders and SetCollidersStatic act on this cached set.
	/// </summary>
	private Collider[] colliders;

	public float FollowCamTimer = 0;

	public int Nid = 0;
	public bool IsVoxel = false;
	public bool IsHead = false;

	public Vector3 InheritedLocalUp = Vector3.up;
	public Vector3 InheritedLocalForward = Vector3.forward;

	public Vector3 Target;

	public Vector3 LastRaycastPoint;
	public float ImpulsePropagationMagnitude = 0;

	public float AttachNormalMultiplier = 0.7f;
		
	public bool IsPartOfNeck = false;

	public float MassModifyer = 0f;

	public bool ForceLookRotationWorldUp = false;

	public AttachableManager AttachManager;

	public GameObject Body;


	public bool GlocalOrientation = false;

	public float Rigidity = 0.5f;
	public float RigidityModifyer = 0;
	public float BuilderRigidityModifyer = 0;

	void Awake() {
		
	
	}

	public void PauseUpdate(bool pause) {
		AttachManager.PauseUpdate (pause, this);
	}



	/// <summary>
	/// Each loop step climbs one link, starting at the grandparent, and adds the impulse to
	/// non-voxel ancestors, walking through a run of voxel ancestors without giving them any. It
	/// stops at the first object with no Attachable.
	/// </summary>
	public virtual void PropagadeImpulse(float amount,float steps) {
		AddImpulse (amount);
		GameObject parent = Parent;
		Attachable p = parent.GetComponent<Attachable> ();

		if (p == null) {
			return;
		}

		for (int i = 0; i < steps; i++) {


			if(p == null) {
				break;
			}

			parent = p.Parent;
			p = parent.GetComponent<Attachable> ();

			if(p == null) {
				return;
			}


			if (p.IsVoxel) {
				while (p.IsVoxel) {
					p = parent.GetComponent<Attachable> ();
					if(p == null) {
						return;
					}
					parent = p.Parent;
				}
				p.AddImpulse (amount);
			} else {
				p.AddImpulse (amount);
			}

		}
	}

	public float ConnectionLength {
		get;
		set;
	}


	public Vector3 LocalOffsetFromParent {
		get;set;
	}

	public Vector3 LocalForwardFromParent {
		get;set;
	}
	
	public Vector3 LocalUpFromParent {
		get;set;
	}

	public void SetCollidersStatic(bool stat) {
		foreach (Collider col in colliders) {
			col.gameObject.isStatic = stat;
		}
	}

	public void SetColliders(bool enable) {
		foreach (Collider col in colliders) {
			col.enabled = enable;
		}
	}


	public virtual void AddImpulse(float amount) {
		// Keeps the maximum, so a weaker impulse never lowers the value.
		if (amount > ImpulsePropagationMagnitude) {
			ImpulsePropagationMagnitude = amount;
		}
	}

	/// <summary>
	/// Shared by all parts: Attach increments it and appends it to the name, so a part named Leg
	/// becomes Leg7 on the seventh attach overall.
	/// </summary>
	public static int id = 0;
	


	public virtual void Attach (GameObject parent, Vector3 pos, Quaternion rot, float zAngle = 0, float yAngle = 0) {
		colliders = GetComponentsInChildren<Collider> ();
		id++;
		name = name + id;

		transform.position = pos;
		transform.rotation = rot;

		// Twists around the part's own forward axis, then around its already twisted up axis.
		transform.RotateAround (transform.forward, zAngle);
		transform.RotateAround (transform.up, yAngle);

		// Reads parent.transform, so Attach needs a non-null parent.
		CalculateAttachmentAttributes (parent);

		if (AttachManager == null) {
			FindAttachableManager();
		}


		AttachManager.AddAttachable (this);


		// The parent's Children list is created on first use.
		if (parent != null && parent.GetComponent<Attachable> () != null) {
			if(parent.GetComponent<Attachable>().Children == null) {
				parent.GetComponent<Attachable>().Children = new List<Attachable> ();
			}
			parent.GetComponent<Attachable> ().Children.Add (this);
		}

	}

	public virtual void Detach() {
		AttachManager.RemoveAttachable (this);
		if (Parent != null && Parent.GetComponent<Attachable> () != null) {
			Parent.GetComponent<Attachable> ().Children.Remove (this);
		}

	}

	public void CalculateAttachmentAttributes(GameObject parent) {
		Parent = parent;
		LocalForwardFromParent = Parent.transform.InverseTransformDirection (transform.forward);
		LocalUpFromParent = Parent.transform.InverseTransformDirection (transform.up);

		LocalOffsetFromParent = Parent.transform.InverseTransformVector (transform.position - Parent.transform.position);
		// LocalForwardFromParent has unit length, so this is the parent's scale along that axis,
		// e.g. 2 under a uniform scale of 2.
		ConnectionLength = Parent.transform.TransformVector (LocalForwardFromParent).magnitude;
	}

	public void SetupInheritedUp(Vector3 up, Vector3 forward) {
		InheritedLocalUp = up;
		InheritedLocalForward = forward;
	}

	/// <summary>
	/// Example: for root R → A → B → this C, the path becomes A, B, C once R is removed. A is
	/// re-linked under B and B under C, then C is placed one unit behind R's forward and linked to
	/// R.
	/// </summary>
	public void BecomeCentroid() {
		
		GameObject curr = gameObject;
		List<GameObject> path = new List<GameObject> ();

		while(curr != null) {
			path.Add(curr);

			if(curr.GetComponent<Attachable>() == null) {
				break;
			}

			curr = curr.GetComponent<Attachable>().Parent;
		}

		path.Reverse ();

		GameObject previousRoot = path[0];
		path.RemoveAt (0);


		for (int i = 0; i < path.Count-1; i++) {
			Attachable o = path[i].GetComponent<Attachable>();
			Attachable f = path[i+1].GetComponent<Attachable>();



			Relink(o, f.gameObject);
		
		}

		// Refreshes every registered part against its current parent once the links have changed.
		foreach (Attachable att in AttachManager.Attachables) {
			att.CalculateAttachmentAttributes(att.Parent);
		}
		

		transform.position = previousRoot.transform.position - previousRoot.transform.forward;

		Relink(this, previousRoot);
		AttachManager.Run();
		
	}

	private void Relink(Attachable o, GameObject newParent) {
		Attachable oldParent = o.Parent != null ? o.Parent.GetComponent<Attachable> () : null;
		if (oldParent != null && oldParent.Children != null) {
			oldParent.Children.Remove (o);
		}
		Attachable np = newParent != null ? newParent.GetComponent<Attachable> () : null;
		if (np != null) {
			if (np.Children == null) {
				np.Children = new List<Attachable> ();
			}
			np.Children.Add (o);
		}
		o.CalculateAttachmentAttributes (newParent);
	}

	//Finds the closest ancestor that has an attachable manager and attaches it to this attachment.
	public void FindAttachableManager() {
		GameObject parentObject = gameObject;

		while (parentObject != null) {
			if(parentObject.GetComponent<AttachableManager>() != null) {
				AttachManager = parentObject.GetComponent<AttachableManager>();
				break;
			}



			// Climbs the transform hierarchy first and follows the Attachable Parent link only
			// when there is no transform parent.
			if(parentObject.transform.parent != null) {
				parentObject = parentObject.transform.parent.gameObject;
			} else if( parentObject.GetComponent<Attachable>() != null) {
				parentObject = parentObject.GetComponent<Attachable>().Parent;
			} else {
				parentObject = null;
			}
		}

	}
	
	public virtual void UpdateSelf(int skipFrameFactor) {
		
	}

	public virtual void ExecuteTPose() {
		// Parts attached to the object named Creature keep their current pose.
		if (Parent != null && Parent.name != "Creature") {
			transform.position = Parent.transform.position + Parent.transform.TransformVector (LocalOffsetFromParent);
			transform.rotation = Quaternion.LookRotation (Parent.transform.TransformDirection (LocalForwardFromParent), Parent.transform.TransformDirection (LocalUpFromParent));
		}
	}


	public GameObject Parent = null;
	

	public bool IsPartOfLimb = false;





	public List<Attachable> Children = null;

	/// <summary>
	/// Unlinks from the parent's Children and from the manager so neither keeps a destroyed part.
	/// </summary>
	protected virtual void OnDestroy () {
		if (Parent != null) {
			var p = Parent.GetComponent<Attachable> ();
			if (p) {
				p.Children.Remove (this);
			}
		}
		if (AttachManager != null) {
			AttachManager.RemoveAttachable (this);
		}
	}

	public System.Action TouchedGround;



}
}
