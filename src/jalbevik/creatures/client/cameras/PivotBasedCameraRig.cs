/*
 * An abstract rig base. Awake finds the first child Camera and treats its parent as the pivot that
 * subclasses rotate for pitch, so the camera must sit directly under a pivot transform.
 */
using jalbevik.creatures.entity;
using UnityEngine;
using jalbevik.input;

namespace jalbevik.creatures.client.cameras
{
    public abstract class PivotBasedCameraRig : AbstractTargetFollower
    {
		protected Transform cam;
		public Transform camGeneBeam;
        protected Transform pivot;                          // the point at which the camera pivots around
        protected Vector3 lastTargetPosition;
        
		protected virtual void Awake()
        {
            // find the camera in the object hierarchy
            cam = GetComponentInChildren<Camera>().transform;
            pivot = cam.parent;
        }
    }
}
