/*
 * A third-person orbit rig. FollowTarget lerps the rig root toward the target plus offsets, with
 * optional slow-down, freeze and shake. Update reads mouse and stick look axes only while rotation
 * is enabled and the cursor is locked. It smooths the input, applies yaw to the root and applies
 * pitch to the pivot child. Subclasses adjust the protected offset and flag fields.
 */
using System;
using jalbevik.creatures.entity;
using UnityEngine;
using jalbevik.input;

namespace jalbevik.creatures.client.cameras
{
    [ExecuteInEditMode]
    public class FreeLookCam : PivotBasedCameraRig
    {
		[SerializeField] private float moveSpeed = 1f; // How fast the rig will move to keep up with the target's position.
        [Range(0f, 10f)]
        public float turnSpeed = 1.5f; // How fast the rig will rotate from user input.
        [SerializeField] private float turnSmoothing = 0.1f; // How much smoothing to apply to the turn input, to reduce mouse-turn jerkiness
        [SerializeField] private float tiltMax = 75f; // The maximum value of the x axis rotation of the pivot.
        /// <summary>
        /// Used negated, so pitch is clamped to the range -tiltMin to tiltMax, which is -45 to 75
        /// by default.
        /// </summary>
        [SerializeField] private float tiltMin = 45f; // The minimum value of the x axis rotation of the pivot.
		
        private const float LookDistance = 100f; // How far in front of the pivot the character's look target is. 
        public bool rotationMovementOn = false; // Whether the rotational input is enabled.
        private Vector3 shakeVector;
        private float lookAngle;
        private float tiltAngle;		// The relative x-axis rotation of the pivot.
        protected float localXOffset;
        protected float localYOffset;
        protected float localZOffset;
        protected bool dropCamera;
        protected bool slowCamera;
        protected bool shakeCamera;
        private float smoothX;
        private float smoothY;
        private float smoothXvelocity;
        private float smoothYvelocity;

        protected float localFOVOffset = 1;

        protected override void Awake () {
			base.Awake();
			// Repeats the base lookup, so the camera must be a child of the pivot.
			cam = GetComponentInChildren<Camera>().transform;
			pivot = cam.parent;
		}

        public void Init() {
        }


        protected virtual void Update()
        {
            // Rotation input applies only when it is enabled and App.Cursor exists and is locked.
            if (rotationMovementOn && App.Cursor!=null && App.Cursor.lockCursor) {
                HandleRotationMovement();
            }
        }

        protected override void FollowTarget(float deltaTime)
        {
            // With dropCamera set, the rig stays where it is while the target moves.
            if (target != null && dropCamera==false)
            {			
				float moveSpeed = this.moveSpeed;
				// Slow mode replaces the configured speed with a fixed 0.3.
				if (slowCamera) moveSpeed = .3f;
				Vector3 lastPosition = transform.position;

                // The goal is the target plus shake plus offsets along the rig's own axes. The
                // lerp factor is deltaTime*moveSpeed, so at 0.02 and speed 1 the rig closes 2% of
                // the gap.
                transform.position = Vector3.Lerp(transform.position, shakeVector+target.position+transform.up*localYOffset + transform.forward*localZOffset + transform.right*localXOffset, deltaTime*moveSpeed);

                if (shakeCamera) {
                    // Shake scales with how far the rig moved this step, so a resting rig barely
                    // shakes.
                    Vector3 dif = lastPosition - transform.position;
                    if (UnityEngine.Random.value>0.3) {
                        // About 70% of steps add jitter of up to ±0.75×dif per axis, and the rest
                        // halve the accumulated shake.
                        shakeVector += new Vector3( UnityEngine.Random.Range(-0.5f,0.5f), UnityEngine.Random.Range(-0.5f,0.5f), UnityEngine.Random.Range(-0.5f,0.5f))*1.5f*dif.magnitude;
                    }else{
                        shakeVector*=0.5f;
                    }
                }else {
                    shakeVector=Vector3.zero;
                }
            }
        }


        void HandleRotationMovement()
        {
            // Mouse axes use half the look sensitivity, while stick axes below use the full value.
            float x = CrossPlatformInputManager.GetAxis("Mouse X")*App.Settings.LookSensitivity/2f;
            float y = CrossPlatformInputManager.GetAxis("Mouse Y")*App.Settings.LookSensitivity/2f;
            // After a cursor mode change, the first non-zero mouse delta is discarded to avoid a
            // jump, and then the flag is cleared.
            if (App.Cursor.modeJustChanged) {
                if (Mathf.Abs(x)>0 || Mathf.Abs(y)>0) {
                    x = y = 0;
                    App.Cursor.modeJustChanged = false;
                }
            }

            x+=CrossPlatformInputManager.GetAxis("HorizontalCamera")*App.Settings.LookSensitivity;
            y-=CrossPlatformInputManager.GetAxis("VerticalCamera")*App.Settings.LookSensitivity;
            if(App.Settings.LookInverted) {
                y*=-1;
            }
            // Smooth the input according to the current values of the smoothing variables.
            if (turnSmoothing > 0)
            {
                // turnSmoothing is the SmoothDamp smooth time. The velocities persist in fields
                // across frames.
                smoothX = Mathf.SmoothDamp(smoothX, x, ref smoothXvelocity, turnSmoothing);
                smoothY = Mathf.SmoothDamp(smoothY, y, ref smoothYvelocity, turnSmoothing);
            }
            else
            {
                smoothX = x;
                smoothY = y;
            }

            // Update the look angle.
            lookAngle += smoothX * turnSpeed;
			// Yaw accumulates without bound, while pitch is clamped on the next line.
			tiltAngle -= smoothY * turnSpeed;
            tiltAngle = Mathf.Clamp(tiltAngle, -tiltMin, tiltMax);

            // Rotate the rig (the root object) around Y axis only:
            transform.rotation = Quaternion.Euler(0, lookAngle, 0);

            // On top of that, rotate the pivot (the child object) around X axis only:
            pivot.localRotation = Quaternion.Euler(tiltAngle, 0, 0);
        }
    }
}
