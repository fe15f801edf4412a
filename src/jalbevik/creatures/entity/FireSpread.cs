/*
 * Spreads fire from a flame to nearby entities. A sphere trigger records when each entity entered,
 * and a once-per-second loop gives a FireDamage to any entity that has stayed in range for 1.5 s.
 * A structure's flame uses a fixed 2.0 radius.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using jalbevik.creatures.entity;

namespace jalbevik.creatures.entity
{
    public class FireSpread : MonoBehaviour
    {
        protected LayerMask layerMask;
        public IEntity attachedEntity;
        /// <summary>
        /// Maps each entity in range to the Time.time it first entered, rebuilt empty on every
        /// enable.
        /// </summary>
        private Dictionary<IEntity, float> entitiesInRange;

        private SphereCollider trigger;

        private Coroutine fireSpreadRoutine;

        /// <summary>
        /// The trigger's radius as set on the collider, read in Start.
        /// </summary>
        private float detectionRadius;

        // Use this for initialization
        void Awake()
        {
            trigger = GetComponent<SphereCollider>();
            layerMask = LayerMaskExtensions.Create(App.Layers.Terrain, App.Layers.BlockMove, App.Layers.NonblockMove, App.Layers.BlockMoveNoPlacement);
        }

        void Start()
        {
            detectionRadius = trigger.radius;
        }

        void OnEnable()
        {
            entitiesInRange = new Dictionary<IEntity, float>();
            fireSpreadRoutine = StartCoroutine(FireSpreadUpdate());
        }

        void OnDisable()
        {
            trigger.enabled = false;
            StopCoroutine(fireSpreadRoutine);
        }

        void OnTriggerEnter(Collider other)
        {
            IEntity entity = Entity.GetEntity(other.gameObject);
            // ContainsKey keeps the first entry time, so an entity with several colliders does not
            // restart its timer.
            if (!ObjectUtility.IsNullOrDestroyed(entity) && !entitiesInRange.ContainsKey(entity))
            {
                entitiesInRange.Add(entity, Time.time);
            }
        }

        void OnTriggerExit(Collider other)
        {
            IEntity entity = Entity.GetEntity(other.gameObject);
            if (!ObjectUtility.IsNullOrDestroyed(entity))
            {
                // The entry is dropped, so coming back later starts a fresh 1.5 s timer.
                entitiesInRange.Remove(entity);
            }
        }

        private IEnumerator FireSpreadUpdate()
        {
            // Waits one frame so that Start has read detectionRadius and the spawner has set
            // attachedEntity.
            yield return null;
            float radius = detectionRadius;
            if (attachedEntity != null && attachedEntity.EntityType == EntityType.Structure)
            {
                radius = 2.0f;
            }
            trigger.radius = radius;
            trigger.enabled = true;

            // Colliders already inside the sphere go through the same entry path, so their timers
            // start now.
            Collider[] colliders = Physics.OverlapSphere(transform.position, radius, layerMask);
            foreach (Collider c in colliders)
            {
                OnTriggerEnter(c);
            }

            while (true)
            {
                foreach (IEntity entity in entitiesInRange.Keys)
                {
                    // Chunks are never set alight by spreading.
                    if (ObjectUtility.IsNullOrDestroyed(entity) || entity is ChunkController)
                    {
                        continue;
                    }

                    // Example: an entity entering at t=10.0 ignites at the first check after
                    // t=11.5, and the FireDamage test stops an already burning entity being lit
                    // twice.
                    if (Time.time > entitiesInRange[entity] + 1.5f && entity.gameObject.GetComponent<FireDamage>() == null)
                    {
                        entity.gameObject.AddComponent<FireDamage>();
                    }
                }

                yield return new WaitForSeconds(1);
            }
        }
    }
}
