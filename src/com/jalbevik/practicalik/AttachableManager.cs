/*
 * Per-creature registry of attached parts, split into running and paused lists and updated as a
 * group. StartUpdate registers it with AMManager. Each SelfUpdate steps the SpringBed first, then
 * every running part, then the looking necks. SetLod turns part colliders on only at detail level
 * 0.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace com.jalbevik.practicalik {
public class AttachableManager : MonoBehaviour {

	public global::jalbevik.creatures.entity.CreatureController controller;
	public int LODStep = 0;
	public bool ControllerActive = false;

	public enum AttachableMode {RUNNING, TPOSE}

	public int LOD = 0;

	public SpringBed bed;

	public bool IsStructure = false;
	

	public float GlobalSpeed;
	
	public float LODSpeedMult = 1;

	public List<Attachable> Attachables;
	public List<Attachable> PausedAttachables;
	public List<Attachable> RunningAttachables;

	public List<LookingNeck> Necks;

	public AttachableMode mode = AttachableMode.RUNNING;

	private SpringBed pausedBed;
	private SpringBedController pausedController;

	private List<LookingNeck> lookingNecks;

	private IEnumerator UpdateSelfRoutine;

	void Awake () {
		
		lookingNecks = new List<LookingNeck>();
		updateInterval = (int)(Random.value*5);

		
		bed = GetComponent<SpringBed> ();
		
		Attachables = new List<Attachable> ();
		PausedAttachables = new List<Attachable> ();
		RunningAttachables = new List<Attachable> ();
		
		// Presizes each list to hold 100 parts before it grows.
		Attachables.Capacity = 100;
		PausedAttachables.Capacity = 100;
		RunningAttachables.Capacity = 100;
		
		// Structures are not registered here; StartUpdate needs force for them.
		if (!IsStructure) {
			StartUpdate(true);
		}
		
		
		foreach (Attachable a in Attachables) {
			a.SetColliders(false);
		}
		
	}

	public void UpdateStructure() {

	}

	private int updateInterval;



	public void AddNeck(LookingNeck neck) {
		lookingNecks.Add (neck);
	}

	public void RemoveNeck(LookingNeck neck) {
		lookingNecks.Remove (neck);
	}
	


	public void AddAttachable(Attachable attachable) {
	
			// New parts always start running, and adding the same part twice lists it twice.
			RunningAttachables.Add (attachable);
			Attachables.Add (attachable);

	}

	public void RemoveAttachable(Attachable attachable) {
		if (Attachables.Contains (attachable)) {
		

			RunningAttachables.Remove (attachable);
			PausedAttachables.Remove (attachable);
			Attachables.Remove (attachable);
		}
	}

	public void SetLod(int newLod, bool force = false) {

		// Colliders change only when crossing level 0: e.g. 0→2 disables them, 2→1 leaves them off
		// and 1→0 enables them. Force re-enables them while already at 0.
		if (newLod == 0) {
			if(LOD != 0 || force) {
				foreach (Attachable a in Attachables) {
					a.SetColliders(true);
				}
			}

		
			LODSpeedMult = 1;
		} else if (newLod == 1) {
			if(LOD == 0) {
				foreach (Attachable a in Attachables) {
					a.SetColliders(false);
				}
			}

		
			LODSpeedMult = 1;
		} else {
			if(LOD == 0) {
				foreach (Attachable a in Attachables) {
					a.SetColliders(false);
				}
			}

		
			LODSpeedMult = 1;
		}

		LOD = newLod;
	

	}
	
	public bool Running = false;
	
	public void StartUpdate(bool force = false) {
		if (!IsStructure ||  force) {
			// Running prevents registering with AMManager twice.
			if (!Running) {
				Running = true;
				AMManager.instance.AddManager (this);
			}
		}		
	}
	
	public void StopUpdate() {
		if (Running) {
			Running = false;
			AMManager.instance.RemoveManager (this);
		}
	}


	

	
	public void SelfUpdate (int skipFrameFactor) {

		// A structure removes itself from updates on its first call.
		if (IsStructure) {
			StopUpdate();
			return;
		}

		// When every part is paused, the bed and necks are skipped too.
		if (RunningAttachables.Count > 0) {

			bed.FixedUpdateExternal (0);
		
			foreach (Attachable att in RunningAttachables) {
		
				att.UpdateSelf(skipFrameFactor);
			}
		
			foreach (LookingNeck neck in lookingNecks) {
				neck.SelfUpdate();
			}
		}
	}


	public void Freeze() {

	}

	public void UnFreeze() {
		Debug.Log ("UNFRESE FROM ATTACHABLE");
	}

	public void PauseUpdate(bool pause, Attachable a) {


		// Each branch checks the source list, so repeated calls never duplicate a part.
		if (pause) {
			if (RunningAttachables.Contains (a)) {
				RunningAttachables.Remove (a);
				PausedAttachables.Add (a);
				
			}
		} else {
			if (PausedAttachables.Contains (a)) {
				RunningAttachables.Add (a);
				PausedAttachables.Remove (a);
				
			}
		}

	}

	public void Run() {
		// Unfreezes this object's SpringBed and returns to running mode; BecomeCentroid calls this
		// after re-rooting.
		GetComponent<SpringBed> ().Freeze = false;
		mode = AttachableMode.RUNNING;
	}
	
	void OnDestroy() {
		// Deregisters only when registered.
		if (Running) {
		AMManager.instance.RemoveManager (this);
		}
	}
}
}
