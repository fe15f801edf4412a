/*
 * Switches a player between animator-driven and physics-driven ragdoll. Requests through the
 * ragdolled property wait until animator layer 0 has finished any transition, and a newer request
 * cancels an older one. Going limp turns off the animator and the character colliders, turns on
 * the bone physics with the character's velocity and detaches the root bone. Coming back reverses
 * this and restores non-humanoid transforms to the pose recorded in Start. While ragdolled,
 * FixedUpdate keeps the character and the root bone in the same place.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace jalbevik.creatures.entity
{
    public class RagdollHelper : MonoBehaviour
    {
        //-------
        //Ragdoll
        //-------

        public enum RagdollState
        {
            animated,       //Mecanim is fully in control
            ragdolled       //Mecanim turned off, physics controls the ragdoll
        }

        public RagdollState ragdollState = RagdollState.animated;

        /// <summary>
        /// Read from the CharacterController when going limp and given to every ragdoll rigidbody,
        /// so the body keeps its momentum.
        /// </summary>
        private Vector3 characterVelocity;

        public PlayerController controller;
        public GameObject rootBone;
        /// <summary>
        /// Original parent of rootBone, held while ragdolled so the bones can be reattached.
        /// </summary>
        private Transform parentTransform;

        /// <summary>
        /// Request flag that Update acts on once, flipping the state and then clearing it.
        /// </summary>
        public bool toggleState = false;
        /// <summary>
        /// The pending WaitForTransition, kept so a new request can stop it.
        /// </summary>
        private IEnumerator WaitForTransitionRoutine;

        public Vector3 RagDollVelocity
        {
            get
            {
                return this.rootBone.GetComponent<Rigidbody>().velocity;
            }
        }

        private List<BodyPart> bodyParts = new List<BodyPart>();       
        /// <summary>
        /// Snapshot of one transform's pose taken in Start; when leaving ragdoll, the local
        /// position and euler angles are used to restore it.
        /// </summary>
        public class BodyPart{
            public Transform transform;
            public Vector3 storedPosition;
            public Quaternion storedRotation;
            public Vector3 storedlocalPosition;
            public Vector3 storedlocalEularAngles;
        } 

        /// <summary>
        /// Switches between animation and ragdoll states.
        /// value = true: Ragdoll State
        /// value = false: Animated State
        /// </summary>
        /// <param name="value"></param>
        private void TransitionRagdoll(bool value)
        {
            if(value == true)
            {
                //If we are in Animated state...
                if(ragdollState == RagdollState.animated)
                {   
                    // The velocity must be read before setKinematic(false), which hands it to the
                    // rigidbodies.
                    characterVelocity = this.controller.characterController.velocity;
                    this.controller.animator.enabled = false;
                    this.controller.CollisionCollider.enabled = false;
                    this.controller.BlockMovementCollider.enabled = false;
                    setKinematic(false);

                    ragdollState = RagdollState.ragdolled;

                    //Unparent physics bones, since while ragdolled, the physics completely drive the animation
                    this.parentTransform = rootBone.transform.parent;
                    // Detached so the bones no longer move with the character's hierarchy.
                    rootBone.transform.SetParent(null);
                }
            }
            else
            {
                if(ragdollState == RagdollState.ragdolled)
                {
                    //If we are in Ragdoll state...
                    setKinematic(true);
                    this.controller.animator.enabled = true;
                    ragdollState = RagdollState.animated;
                    this.controller.CollisionCollider.enabled = true;
                    this.controller.BlockMovementCollider.enabled = true;

                    foreach(BodyPart bp in bodyParts)
                    {
                        // Humanoid bones are left to the re-enabled animator, and every other
                        // child transform except this object snaps back to its Start pose.
                        if(!IsBone(bp.transform) && bp.transform != this.gameObject.transform)
                        {
                            bp.transform.localPosition = bp.storedlocalPosition;
                            bp.transform.localEulerAngles = bp.storedlocalEularAngles;
                        }
                    }

                    rootBone.transform.SetParent(this.parentTransform);
                }
            }
        }

        public bool ragdolled
        {
            get { return !(this.ragdollState == RagdollState.animated); }
            // Setting never switches at once: it cancels any pending request and defers to
            // WaitForTransition.
            set {
                if(this.WaitForTransitionRoutine != null)
                    StopCoroutine(this.WaitForTransitionRoutine);
                    
                this.WaitForTransitionRoutine = WaitForTransition(value);
                StartCoroutine(this.WaitForTransitionRoutine);
            }
        }

        private IEnumerator WaitForTransition(bool value)
        {
            while(controller.animator.IsInTransition(0))
            {
                yield return null;
            }

            TransitionRagdoll(value);
        }

        private void setKinematic(bool newValue)
        {
            // newValue true turns every collider under rootBone off and makes the rigidbodies
            // kinematic, and false does the reverse and gives each rigidbody characterVelocity.
            Component[] colliders = rootBone.GetComponentsInChildren(typeof(Collider));
            foreach(Component c in colliders)
            {
                Collider cc = (Collider)c;
                cc.enabled = !newValue;
            }

            Component[] rigidbodies = rootBone.GetComponentsInChildren(typeof(Rigidbody));
            foreach(Component c in rigidbodies)
            {
                (c as Rigidbody).isKinematic = newValue;
                if(!(c as Rigidbody).isKinematic)
                {
                    (c as Rigidbody).velocity = this.characterVelocity;
                }
            }
        }

        void Start()
        {
            this.controller = GetComponentInParent<PlayerController>();
        
            //Make sure the physics bones are currently turned off
            setKinematic(true);
            // The state is already animated here, so the deferred TransitionRagdoll(false) changes
            // nothing.
            ragdolled = false;

            // This includes this object's own Transform, which the restore step skips.
            Component[] components = GetComponentsInChildren(typeof(Transform));
            foreach(Component c in components)
            {
                BodyPart newBp = new BodyPart();
                newBp.transform = (c as Transform);
                bodyParts.Add(newBp);
            }

            foreach(BodyPart bp in bodyParts)
            {
                bp.storedRotation = bp.transform.rotation;
                bp.storedPosition = bp.transform.position;
                bp.storedlocalPosition = bp.transform.localPosition;
                bp.storedlocalEularAngles = bp.transform.localEulerAngles;
            }
        }

        void Update()
        {
            //When requested, toggle ragdoll mode
            if(this.toggleState)
            {
                ragdolled = !ragdolled;
                this.toggleState = false;
            }
        }

        void FixedUpdate()
        {
            //While ragdolled, keep the root bone and the character controller together
            if(ragdolled)
            {
                // The owner's character follows the simulated root bone, and on other peers the
                // root bone is pinned to the synced character position instead.
                if (controller.IsOwner)
                {
                    controller.transform.position = rootBone.transform.position;
                }
                else
                {
                    rootBone.transform.position = controller.transform.position;
                }
            }
        }

        /// <summary>
        /// Used to determine if the transform is used for IK.
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        private bool IsBone(Transform t){
            // Checks every HumanBodyBones slot below LastBone.
            for(int i = 0; i < (int)HumanBodyBones.LastBone; ++i){
                if(t == this.controller.animator.GetBoneTransform((HumanBodyBones)i)){
                    return true;
                }
            }

            return false;
        }
    }
}
