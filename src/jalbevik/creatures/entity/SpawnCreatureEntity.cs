/*
 * An egg item that hatches on impact. The owner broadcasts a crack sound, asks GlobalRPC for a
 * creature at that point and destroys the egg over the network.
 */
using BeardedManStudios.Network;
using DarkTonic.MasterAudio;
using UnityEngine;

using jalbevik.creatures.lifeblock;

namespace jalbevik.creatures.entity
{
    public class SpawnCreatureEntity : ItemEntity
    {
        private bool spawnedCreature;
        void OnCollisionEnter(Collision collision)
        {
            // Every peer turns off the egg's colliders on its first hit.
            foreach (Collider c in this.colliders)
            {
                c.enabled = false;
            }

            // spawnedCreature makes sure that collisions arriving before the network destroy hatch
            // only one creature.
            if (this.IsOwner && !spawnedCreature)
            {
                spawnedCreature = true;
                this.URPC("EggCrack", NetworkReceivers.All, new object[] { transform.position });
                App.GlobalRPC.AddCreature(transform.position);

                Networking.Destroy(this);
            }
        }

        [BRPC]
        public void EggCrack(Vector3 position)
        {
            MasterAudio.PlaySound3DAtVector3AndForget("EggCrackOpen", position);
        }
    }
}
