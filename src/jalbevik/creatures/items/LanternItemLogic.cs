/*
 * A lantern that can be placed on a creature as a structure, or swung as a 30-damage weapon that
 * bursts into fire. Equipping blends in the right-arm layer and cross-fades to the lantern idle
 * pose; unequipping blends that layer back out. A hit spreads fire to every entity within two
 * units, plays the fireball sound, applies the normal strike damage to the struck entity and
 * consumes the lantern.
 */
using System.Collections.Generic;
using jalbevik.creatures.entity;
using jalbevik.creatures.networking;
using DarkTonic.MasterAudio;
using UnityEngine;

namespace jalbevik.creatures.items
{
    public class LanternItemLogic : StructureAttachableItemLogic
    {
        /// <summary>
        /// Hash of the idle state's full path, computed once for all lanterns and used with
        /// CrossFade on the right-arm layer.
        /// </summary>
        public static int lanternIdle = Animator.StringToHash("RightArm.LanternIdle");

        public LanternItemLogic(EquippedItemController controller) : base(controller)
        {
            interactDistance = 4f;
            damage = 30;
            damageSoundFlesh = "AxeFleshHit";
            damageSoundEnvironment = "AxeWoodHit";
            allowRemoveSaddle = false;
            InstructionalTextInteract1 = "Place";
            InstructionalTextInteract2 = "Swing";
        }

        public override void ItemEquipped()
        {
            base.ItemEquipped();
            playerController.BlendLayer(PlayerController.RightArmLayer, 1f, 6f);
            playerController.animator.CrossFade(lanternIdle, 0.1f, PlayerController.RightArmLayer);
        }

        public override void ItemUnequipped()
        {
            base.ItemUnequipped();
            playerController.BlendLayer(PlayerController.RightArmLayer, 0f, 6f);
        }

        /// <summary>
        /// Called from EquippedItemController.Interact1()
        /// </summary>
        public override void Interact1()
        {
            // Placement needs a live targeted creature; the structure preview is set up on it
            // before the base placement runs.
            if (playerController && !ObjectUtility.IsNullOrDestroyed(targetCreatureController))
            {
                beam.PreviewLifeBlockCastStructure(targetCreatureController.Creature);
                base.Interact1();
            }
        }

        protected override void PreviewPlacement()
        {
            // This item should not have preview of the original creature, so we have an override with no functionality
        }

        protected override bool Hurt(IEntity entity, Vector3 position)
        {
            // Item "explodes" on whatever it hits, then destroys itself
            if (!ObjectUtility.IsNullOrDestroyed(entity))
            {
                float colliderSize = 2f;

                // Spawn particle & hurt things around it, then destroys itself
                App.ParticleSpawner.SpawnParticle(client.ParticleSpawner.ParticleType.LanternExplosion, position, Vector3.up);
                // Gathers every collider within the blast radius on the strike layer mask, which
                // can include the struck entity itself.
                Collider[] colliders = Physics.OverlapSphere(position, colliderSize, layerMask.value);
                Dictionary<IEntity, float> collidedEntities = new Dictionary<IEntity, float>(); // Since there can be multiple colliders per entity, make sure we only add an entity once, and the shortest distance away
                foreach (Collider collider in colliders)
                {
                    IEntity hitEntity = Entity.GetEntity(collider.gameObject);
                    if (!ObjectUtility.IsNullOrDestroyed(hitEntity))
                    {
                        Vector3 closest = collider.ClosestPointOnBounds(position);
                        float distance = Vector3.Distance(closest, position);
                        // When an entity has several colliders the smaller distance wins; readings
                        // of 1.4 and 0.6 leave 0.6.
                        if (collidedEntities.ContainsKey(hitEntity))
                        {
                            if (collidedEntities[hitEntity] > distance)
                            {
                                collidedEntities[hitEntity] = distance;
                            }
                        }
                        else
                        {
                            collidedEntities.Add(hitEntity, distance);
                        }
                    }
                }

                // Damage objects in collidedEntities
                foreach (IEntity hitEntity in collidedEntities.Keys)
                {
                    // A FireDamage component is added only if none is present, so an entity
                    // already burning keeps its existing component. This player is recorded as the
                    // aggressor.
                    if (hitEntity.gameObject.GetComponent<FireDamage>() == null)
                    {
                        FireDamage state = hitEntity.gameObject.AddComponent<FireDamage>();
                        state.aggressor = playerController;
                    }
                }

                // Play effect
                MasterAudio.PlaySound3DAtVector3AndForget("FireBall", position);

                // Apply damage
                base.Hurt(entity, position);

                // Remove the item from inventory
                itemController.RemoveInstance();
            }
            // Always returns false, whether or not a blast happened.
            return false;
        }
    }
}
