/*
 * Sets an entity on fire for a limited time. On Start it registers the fire over GlobalRPC,
 * attaches flame particles and starts a looping sound. A coroutine then deals periodic damage
 * until the count runs out or the entity drops to water level. After that the flames fade, and the
 * component destroys itself, and OnDestroy returns the particles to the pool and removes the fire.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using DarkTonic.MasterAudio;

using jalbevik.creatures.client;
using jalbevik.creatures.entity;
using jalbevik.creatures.lifeblock;

namespace jalbevik.creatures.entity
{
    public class FireDamage : MonoBehaviour
    {
        /// <summary>
        /// Resolved from this GameObject in Start, and both the damage and the Fire RPCs target it.
        /// </summary>
        private IEntity attachedEntity;

        List<GameObject> fire;
        /// <summary>
        /// Set by whoever adds the component and passed as the damage source on every tick.
        /// </summary>
        public IEntity aggressor;

        // Use this for initialization
        void Start()
        {
            this.attachedEntity = Entity.GetEntity(gameObject);
            App.GlobalRPC.AddFire(this.attachedEntity);

            fire = new List<GameObject>();
            // A creature gets a cinder on each body block with 50% chance, so six blocks give
            // about three and possibly none. Any other entity gets a single fire parented to
            // itself. Each fire's FireSpread is given the burning entity.
            if (this.attachedEntity.EntityType == EntityType.Creature)
            {
                CreatureController creature = (CreatureController)this.attachedEntity;
                foreach (LifeBlock block in creature.Creature.blocks)
                {
                    if (Random.value > 0.5)
                    {
                        GameObject cinder = App.ParticleSpawner.SpawnParticle(ParticleSpawner.ParticleType.Fire, this.transform.position, this.transform.rotation);
                        cinder.transform.parent = block.bodyTransform;
                        cinder.transform.localPosition = Vector3.zero;
                        cinder.GetComponentInChildren<FireSpread>().attachedEntity = this.attachedEntity;
                        fire.Add(cinder);
                    }
                }
            }
            else
            {
                fire.Add(App.ParticleSpawner.SpawnParticle(ParticleSpawner.ParticleType.Fire, this.transform.position, this.transform.rotation));
                fire[0].transform.parent = this.transform;
                fire[0].transform.localPosition = Vector3.zero;
                fire[0].GetComponentInChildren<FireSpread>().attachedEntity = this.attachedEntity;
            }

            AddFireDamage();

            MasterAudio.PlaySound3DFollowTransform("Fire", this.transform);
        }

        public void AddFireDamage()
        {
            StartCoroutine(FireUpdate());
        }

        private IEnumerator FireUpdate()
        {
            // Up to 10 ticks of 5 damage every 0.5 s, at most 50 damage over about 5 s, and the
            // loop ends early once the entity is at or below App.WaterLevel.
            int cycles = 10;
            while (cycles > 0 && this.transform.position.y > App.WaterLevel)
            {
                attachedEntity.TakeDamage(this.aggressor, 5, false);
                yield return new WaitForSeconds(0.5f);
                cycles--;
            }

            foreach (GameObject fireInstance in fire)
            {
                fireInstance.GetComponent<ParticleSystem>().Stop(true);
                fireInstance.GetComponentInChildren<LightFlicker>().TurnOff();
            }

            // The flames have stopped emitting, so this wait lets them fade before the component
            // removes itself.
            yield return new WaitForSeconds(2);

            Destroy(this);
        }

        private void OnDestroy()
        {
            // Each fire instance is restarted, detached from the entity's hierarchy and handed
            // back to App.Pool, and then the fire RPC and the Fire sound are ended.
            foreach (GameObject f in fire)
            {
                f.GetComponent<ParticleSystem>().Play(true);
                f.transform.SetParent(null);
                App.Pool.ReturnPrefab(f);
            }

            App.GlobalRPC.RemoveFire(this.attachedEntity);

            MasterAudio.StopSoundGroupOfTransform(this.transform, "Fire");
        }
    }
}
