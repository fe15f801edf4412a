/*
 * Extends the orbit rig with a first-person mode. ToggleMode reparents the camera under the
 * target's "FPSCamera" child, or back under the pivot at z -4.24. It also swaps the field of view
 * on this camera and the gene beam preview camera and toggles wall clipping, head bob and IK look.
 * Finally it changes the shader of the head materials. While fpsMode is on, base orbit input is
 * skipped, and MouseLook drives the view instead.
 */
using System;
using jalbevik.creatures.entity;
using UnityEngine;
using jalbevik.creatures;

namespace jalbevik.creatures.client.cameras{
	public class ComboCam : FreeLookCam {
		public MouseLook mouseLook = new MouseLook();
		[NonSerialized]
		public HeadBob headbob;
		ProtectCameraFromWallClip wallClip;
		bool fpsMode = false;
		
		protected override void Awake () {
			base.Awake();
			localFOVOffset = 1;
			headbob = cam.GetComponent<HeadBob>();
			wallClip = GetComponent<ProtectCameraFromWallClip>();
		}

		public Transform CameraTransform { get {
			return cam.transform;
		}}

		protected override void Update (){
			// In first-person mode the orbit yaw and pitch input is skipped entirely.
			if (!fpsMode) base.Update();
		}

		public void ToggleMode(bool fpsModeActive) {
			fpsMode = fpsModeActive;

			Camera cg = cam.GetComponent<Camera>();
			if (fpsModeActive) {
				wallClip.enabled = false;
				rotationMovementOn = true;
				localXOffset = 0;
				localYOffset = 0;
				localZOffset = 0;
				localFOVOffset = 1;
				dropCamera = false;
				slowCamera = false;
								
				// Needs a child named "FPSCamera" under the target.
				cam.SetParent(target.FindChild("FPSCamera"));
				cam.parent.localRotation = Quaternion.identity;
				// Carries the current pivot tilt over as camera pitch, so the view does not jump
				// when switching.
				cam.localEulerAngles = (Vector3.zero) + Vector3.right*pivot.localEulerAngles.x;
				cam.localPosition = Vector3.zero;
				cg.fieldOfView = 70f;
				GeneBeamPreviewCamera.instance.GetComponent<Camera>().fieldOfView = 70f;
				App.LocalPlayer.ikLook = true;
				
				if (headbob) {
					headbob.motor = target.GetComponent<CharacterMotor>();
					headbob.enabled = true;
				}
				
				// Init runs after the reparenting, so the mouse look starts from the camera's new
				// orientation.
				mouseLook.Init(target, cam);

				SkinnedMeshRenderer smr = App.LocalPlayer.GetComponentInChildren<SkinnedMeshRenderer>();
				// The materials array is copied, the head entries get their shader replaced, and
				// the array is assigned back to the renderer.
				Material[] materials = new Material[smr.materials.Length];
				for(int x=0; x<smr.materials.Length;x++) {
					materials[x] = smr.materials[x];
					if(materials[x].name.Contains("Head"))
						materials[x].shader = Shader.Find("Invisible/InvisibleShadowCaster");
				}	
				smr.materials = materials;
			} else {
				wallClip.enabled = true;
				cam.SetParent(pivot);
				cam.localEulerAngles = Vector3.zero;
				cam.localPosition = new Vector3(0, 0, -4.24f);
				cg.fieldOfView = 60f;
				GeneBeamPreviewCamera.instance.GetComponent<Camera>().fieldOfView = 60f;
				
				App.LocalPlayer.ikLook = false;
				if (headbob) headbob.enabled = false;

				SkinnedMeshRenderer smr = App.LocalPlayer.GetComponentInChildren<SkinnedMeshRenderer>();
				Material[] materials = new Material[smr.materials.Length];
				for(int x=0; x<smr.materials.Length;x++) {
					materials[x] = smr.materials[x];
					if(materials[x].name.Contains("Head"))
						materials[x].shader = Shader.Find("Standard (Two-Sided)");
				}	
				smr.materials = materials;
			}
		}

		/// <summary>
		/// Applies the camera's local pitch here and returns the rotation meant for the target,
		/// which the caller applies.
		/// </summary>
		public Quaternion MouseLook() {
			Quaternion newRot,localRot;
			mouseLook.LookRotation(target, cam, out newRot, out localRot);
			cam.localRotation = localRot;
			return newRot;
		}

		public void ResetMouseLookToCamForward () {
			mouseLook.Init(target, CameraTransform);
		}
		
		System.Collections.IEnumerator changePivotRoutine;
		public void SetPivot(Vector3 position) {
			// Stops the previous lerp so only one coroutine moves the pivot at a time.
			if (changePivotRoutine!=null) StopCoroutine(changePivotRoutine);
			changePivotRoutine = ChangePivot(position);
			StartCoroutine(changePivotRoutine);
		}

		System.Collections.IEnumerator ChangePivot(Vector3 position) {
				// Each fixed step moves the pivot a Time.deltaTime fraction of the remaining gap
				// and stops within 0.1. For example, a 0.02 step closes 2% of the gap.
				while (Vector3.Distance(pivot.transform.localPosition, position) > 0.1f) {
					pivot.transform.localPosition = Vector3.Lerp(pivot.transform.localPosition, position, Time.deltaTime);
					yield return new WaitForFixedUpdate();
				}
		}
	}
}
