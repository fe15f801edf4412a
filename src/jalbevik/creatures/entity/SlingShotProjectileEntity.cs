/*
 * An item projectile whose interactions are switched off. On collision it damages only creatures
 * and structures, in the name of the entity that spawned it.
 */
using UnityEngine;

using jalbevik.creatures.entity;

namespace jalbevik.creatures.entity{
    public class SlingShotProjectileEntity : ItemEntity
    {
        protected override void Awake()
        {
            base.Awake();
            this.interactionsEnabled = false;
        }

        void OnCollisionEnter(Collision other)
        {
            IEntity entity = jalbevik.creatures.entity.Entity.GetEntity(other.gameObject);
            if (!ObjectUtility.IsNullOrDestroyed(entity))
            {
                if (entity.EntityType == EntityType.Creature || entity.EntityType == EntityType.Structure)
                {
                    // Damage equals the impact speed, e.g. a relative velocity of 12 m/s deals 12.
                    entity.TakeDamage(this.spawningEntity, other.relativeVelocity.magnitude);
                }
            }
        }
    }

}
