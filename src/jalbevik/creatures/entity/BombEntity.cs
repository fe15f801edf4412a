/*
 * Fuses a dropped bomb that cannot be interacted with. On the owning client, about two seconds
 * after it starts on the network, it requests an explosion at its position and destroys itself
 * across the network.
 */
using BeardedManStudios.Network;
using DarkTonic.MasterAudio;
using UnityEngine;

namespace jalbevik.creatures.entity
{
    public class BombEntity : ItemEntity
	{
		public GameObject fireTrailEffect, smokeTrailEffect;
		public GameObject bombFuse;
		float explodeTime;
		bool exploded;
		protected override void Awake()
		{
			base.Awake();
			interactionsEnabled = false;

			if (bombFuse)
            {
				GameObject fuse = Instantiate(bombFuse);
				fuse.transform.SetParent(this.gameObject.transform, false);
				fuse.transform.localPosition = Vector3.zero;
				MasterAudio.PlaySound3DFollowTransformAndForget("BombBurningFuse", this.transform, 1f);
			}

			// Holds only the delay here; NetworkStart turns it into an absolute time.
			explodeTime = 2f;
		}

		protected override void NetworkStart()
		{
			base.NetworkStart();
			explodeTime = Time.time + explodeTime;
		}

		protected override void OwnerFixedUpdate()
		{
			if(Time.time > explodeTime && !exploded)
			{
				// Set first so that later fixed updates before the destroy takes effect do not
				// explode again.
				exploded = true;

                // MaxValue is sent when the spawning entity is gone.
                ulong creatureID = ulong.MaxValue;
                if(!ObjectUtility.IsNullOrDestroyed(spawningEntity))
                {
                    creatureID = spawningEntity.NetworkedObject.NetworkedId;
                }

                App.GlobalRPC.Explosion(transform.position, creatureID);

				Networking.Destroy(this);
			}
		}

	}
}
