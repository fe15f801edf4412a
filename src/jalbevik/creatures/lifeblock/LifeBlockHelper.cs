/*
 * Base hooks for special parts. Awake turns mirroring on only when both the left and right objects
 * are assigned, and it caches the LifeBlock on the same object. Subclasses override the empty
 * attach, remove and save hooks.
 */
using System.IO;
using UnityEngine;

namespace jalbevik.creatures.lifeblock
{
    /// <summary>
    /// Handles logic for specific life blocks.
    /// </summary>
    public class LifeBlockHelper : MonoBehaviour
    {
        public GameObject leftGameObject;
        public GameObject rightGameObject;

        public Transform mountPoint;

        public SphereCollider interactionTrigger;

        public Light light;

        [System.NonSerialized]
        public LifeBlock lifeblock;

        private bool mirroring = false;

        public bool Mirroring {  get { return mirroring; } }

        /// <summary>
        /// A subclass that overrides Awake must call this base version, or mirroring and lifeblock
        /// stay unset.
        /// </summary>
        protected virtual void Awake()
        {
            if (leftGameObject != null && rightGameObject != null)
            {
                mirroring = true;
            }

            // This is null if the object has no LifeBlock component.
            this.lifeblock = GetComponent<LifeBlock>();
        }

        public virtual void OnCreatureAttachment(Creature creature) { }

        public virtual void OnRemove() { }

        public virtual void SaveData(BinaryWriter writer) { }
    }
}
