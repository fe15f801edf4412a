/*
 * Spawns and runs a pickable world item that is kept in step across the network. SetupItem sends a
 * buffered InitItem call to all clients, and InitItem then loads the item's definition, attaches a
 * pooled appearance, sets layers and resolves the entity that spawned it. A new item ignores
 * collisions and pickups for 60 frames, and it forgets its spawner after a delay. Pickup goes from
 * Interact to an owner-side RequestPickUp and then to the global pickup call. The entity is listed
 * in the chunk manager's entity list from Awake until OnDestroy, and WriteData/ReadData save or
 * rebuild it from its transform and item id.
 */
using BeardedManStudios;
using BeardedManStudios.Network;
using DarkTonic.MasterAudio;
using jalbevik.creatures;
using jalbevik.creatures.client;
using jalbevik.creatures.client.ui;
using jalbevik.creatures.entity;
using jalbevik.creatures.items;
using jalbevik.creatures.lifeblock;
using System;
using System.Collections;
using System.IO;
using UnityEngine;

namespace jalbevik.creatures.entity
{
    public class ItemEntity : NetworkedMonoBehavior, IEntity, IInteraction
    {
        /// <summary>
        /// These fields are filled in Awake and hide the inherited members of the same name; the
        /// explicit interface properties below still return Unity's own objects.
        /// </summary>
        [NonSerialized]
        public new Transform transform;
        [NonSerialized]
        public new Rigidbody rigidbody;
        /// <summary>
        /// Filled in InitItem from the appearance, inactive children included; null until then,
        /// which IgnoreCollisionsChanged checks before use.
        /// </summary>
        [NonSerialized]
        public Collider[] colliders;
        /// <summary>
        /// Set only when the spawner is a player; IgnoreCollisionsChanged toggles collisions
        /// between this collider and the item's colliders.
        /// </summary>
        [NonSerialized]
        public CapsuleCollider controllerCollider;
        /// <summary>
        /// Resolved in InitItem and cleared by ResetThrowingEntity after 30 seconds, or 10 for
        /// balls.
        /// </summary>
        [NonSerialized]
        public IEntity spawningEntity;
        [NonSerialized]
        public AttributeSystem attributeSystem;
        /// <summary>
        /// Enabled exactly while Interaction is true, through InteractionChanged.
        /// </summary>
        public SphereCollider triggerCollider;
        public ItemDefinition ItemDefinitionRef;
        private GameObject appearance;
        /// <summary>
        /// Saved by ItemWriteData and passed along when the item is picked up.
        /// </summary>
        private int itemId;
        /// <summary>
        /// Synced flag, false until 60 frames after InitItem; InteractionChanged runs on every
        /// client when it changes, and a successful pickup clears it so later requests are refused.
        /// </summary>
        [BeardedManStudios.Network.NetworkedMonoBehavior.NetSync("InteractionChanged", BeardedManStudios.Network.NetworkCallers.Everyone)]
        public bool Interaction;
        /// <summary>
        /// Written only on the owner in OwnerFixedUpdate; other clients read the synced copy
        /// through Velocity.
        /// </summary>
        [BeardedManStudios.Network.NetworkedMonoBehavior.NetSync]
        private Vector3 velocity;
        /// <summary>
        /// Water state from the previous frame, so Update reacts only when the item crosses the
        /// water level.
        /// </summary>
        protected bool inWater;
        /// <summary>
        /// When false, InitItem never schedules the delayed enabling, so Interaction and
        /// IgnoreCollisions keep their starting values through that path.
        /// </summary>
        protected bool interactionsEnabled = true;
        /// <summary>
        /// Starts true so a new item passes through the player who spawned it; it turns false
        /// together with Interaction after the delay.
        /// </summary>
        [BeardedManStudios.Network.NetworkedMonoBehavior.NetSync("IgnoreCollisionsChanged", BeardedManStudios.Network.NetworkCallers.Everyone)]
        public bool IgnoreCollisions = true;
        /// <summary>
        /// Replaced by the definition's entity type in InitItem; EntityType returns it.
        /// </summary>
        private EntityType type = EntityType.Item;

        /// <summary>
        /// Subscribes to health changes so HealthChanged can destroy the item, and adds it to the
        /// entity list that OnDestroy removes it from.
        /// </summary>
        protected virtual void Awake()
        {
            transform = GetComponent<Transform>();
            rigidbody = GetComponent<Rigidbody>();
            attributeSystem = GetComponent<AttributeSystem>();
            attributeSystem.GetAttribute(AttributeSystem.AttributeType.Health).AttributeChanged += HealthChanged;
            App.ChunkManager.entities.Add(this);
        }

        /// <summary>
        /// Runs on the spawning side. The call is buffered to all receivers, so clients that join
        /// later also run InitItem. A missing or destroyed spawner is sent as ulong.MaxValue in
        /// place of a network id. lifeblockId and treeIndex default to -1.
        /// </summary>
        public void SetupItem(int itemId, IEntity spawningEntity, int lifeblockId = -1, int treeIndex = -1)
        {
            // One particular item id registers an onboarding trigger with TOOL tracking on this
            // object.
            if (itemId == 172)
            {
                App.Onboarding.CreateTrigger(base.gameObject, OnboardingHelperDisplay.TrackingType.TOOL);
            }
            ulong spawningEntityNetworkId;
            if (ObjectUtility.IsNullOrDestroyed(spawningEntity))
            {
                spawningEntityNetworkId = ulong.MaxValue;
            }
            else
            {
                spawningEntityNetworkId = spawningEntity.NetworkedObject.NetworkedId;
            }
            // The argument order must match InitItem's parameters.
            this.RPC("InitItem", NetworkReceivers.AllBuffered, new object[]
            {
                itemId,
                lifeblockId,
                spawningEntityNetworkId,
                treeIndex
            });
        }

        /// <summary>
        /// Runs on every client, the sender included.
        /// </summary>
        [SimpleNetworkedMonoBehavior.BRPC]
        protected void InitItem(int itemId, int lifeblockId, ulong spawningEntityNetworkId, int treeIndex)
        {
            if (base.gameObject == null)
            {
                return;
            }
            this.itemId = itemId;
            ItemDefinition itemById = App.GameData.ItemManager.GetItemById(itemId);
            ItemDefinitionRef = itemById;
            // An unknown definition or id 0 removes the entity across the network before any
            // setup.
            if (itemById == null || itemId == 0)
            {
                Networking.Destroy(this);
                return;
            }
            attributeSystem.SetValue(AttributeSystem.AttributeType.Health, itemById.durability);
            type = itemById.entityType;
            // The appearance comes from the pool and is handed back in OnDestroy; it is parented
            // without keeping its world pose and then zeroed, so it sits at the entity's origin.
            appearance = App.Pool.GetPrefab(itemById.worldPrefab);
            appearance.transform.SetParent(transform, false);
            appearance.transform.localPosition = Vector3.zero;
            appearance.transform.localRotation = Quaternion.identity;
            colliders = appearance.GetComponentsInChildren<Collider>(true);
            for (int i = 0; i < colliders.Length; i++)
            {
                Collider collider = colliders[i];
                collider.enabled = true;
            }
            // Every object in the hierarchy moves to the NonblockMove layer except objects already
            // on IgnoreRaycast, which keep that layer.
            LayerMask nonblockMoveLayer = LayerMask.NameToLayer(App.Layers.NonblockMove);
            base.gameObject.layer = nonblockMoveLayer;
            Transform[] transforms = base.gameObject.GetComponentsInChildren<Transform>();
            for (int j = 0; j < transforms.Length; j++)
            {
                Transform child = transforms[j];
                if (child.gameObject.layer != LayerMask.NameToLayer(App.Layers.IgnoreRaycast))
                {
                    child.gameObject.layer = nonblockMoveLayer;
                }
            }
            SimpleNetworkedMonoBehavior simpleNetworkedMonoBehavior = SimpleNetworkedMonoBehavior.Locate(spawningEntityNetworkId);
            if (simpleNetworkedMonoBehavior != null)
            {
                spawningEntity = jalbevik.creatures.entity.Entity.GetEntity(simpleNetworkedMonoBehavior.gameObject);
                if (!ObjectUtility.IsNullOrDestroyed(spawningEntity))
                {
                    // For a player spawner, the ignore is applied at once while IgnoreCollisions
                    // is still true, so the item cannot collide with that player until the
                    // 60-frame delay clears the flag.
                    if (spawningEntity.EntityType == EntityType.Player)
                    {
                        PlayerController playerController = (PlayerController)spawningEntity;
                        controllerCollider = playerController.CollisionCollider;
                        IgnoreCollisionsChanged();
                    }
                    else if (spawningEntity is ICreature)
                    {
                        // With a tree index, the spawner is treated as a ChunkController and the
                        // tree is looked up by index; otherwise the spawner's own creature is
                        // used. Either one is told to finish removing lifeblockId.
                        if (treeIndex != -1)
                        {
                            ChunkController chunkController = (ChunkController)spawningEntity;
                            Creature tree = chunkController.GetTree(treeIndex);
                            if (tree != null)
                            {
                                tree.RemoveLifeBlockFinish(lifeblockId);
                            }
                        }
                        else
                        {
                            ICreature creature = (ICreature)spawningEntity;
                            creature.Creature.RemoveLifeBlockFinish(lifeblockId);
                        }
                    }
                }
            }
            // Lifeblock items have any DynamicBone on their appearance switched off.
            if (itemById.logicType == ItemLogicType.LifeBlock)
            {
                DynamicBone dynamicBone = appearance.GetComponentInChildren<DynamicBone>();
                if (dynamicBone)
                {
                    dynamicBone.enabled = false;
                }
            }
            if (interactionsEnabled)
            {
                EnableItemInteractionsAfterDelay(60);
            }
            // Worked case: a Ball resets its thrower after 10 seconds, and every other type after
            // 30.
            float throwerResetDelay = 30f;
            if (EntityType == EntityType.Ball)
            {
                throwerResetDelay = 10f;
            }
            base.StartCoroutine(ResetThrowingEntity(throwerResetDelay));
        }

        /// <summary>
        /// Runs on every client. Crossing the water level in either direction plays the same sound
        /// and splash, and inWater makes it happen once per crossing rather than every frame.
        /// </summary>
        private void Update()
        {
            bool isInWater = FindWater();
            if (!inWater && isInWater)
            {
                inWater = true;
                MasterAudio.PlaySound3DFollowTransformAndForget("ImpactWater", transform, 1f, null, 0f, null);
                App.ParticleSpawner.SpawnParticle(ParticleSpawner.ParticleType.WaterSplash, transform.position, transform.rotation);
            }
            else if (inWater && !isInWater)
            {
                inWater = false;
                MasterAudio.PlaySound3DFollowTransformAndForget("ImpactWater", transform, 1f, null, 0f, null);
                App.ParticleSpawner.SpawnParticle(ParticleSpawner.ParticleType.WaterSplash, transform.position, transform.rotation);
            }
        }

        /// <summary>
        /// Only height is compared with the global water level; horizontal position plays no part.
        /// </summary>
        private bool FindWater()
        {
            return transform.position.y < App.WaterLevel;
        }

        protected override void OwnerFixedUpdate()
        {
            velocity = rigidbody.velocity;
        }

        /// <summary>
        /// Any health value under 0.01, including negatives from TakeDamage, destroys the item
        /// across the network.
        /// </summary>
        protected virtual void HealthChanged(float value, float normalized)
        {
            if (value < 0.01f)
            {
                Networking.Destroy(this);
            }
        }

        /// <summary>
        /// After the given number of frames both synced flags change, and their change callbacks
        /// then run on every client.
        /// </summary>
        private void EnableItemInteractionsAfterDelay(int frames)
        {
            base.StartCoroutine(UnityUtils.InFrames(frames, delegate
            {
                IgnoreCollisions = false;
                Interaction = true;
            }));
        }

        private void InteractionChanged()
        {
            if (this != null)
            {
                triggerCollider.enabled = Interaction;
            }
        }

        /// <summary>
        /// Acts only on the owner, and only once the colliders and an enabled controller collider
        /// exist; disabled item colliders are skipped. InitItem calls it directly, and the sync
        /// calls it when IgnoreCollisions changes: true ignores each pair, false restores it.
        /// </summary>
        private void IgnoreCollisionsChanged()
        {
            if (IsOwner && colliders != null && colliders.Length != 0 && controllerCollider != null && controllerCollider.enabled)
            {
                for (int i = 0; i < colliders.Length; i++)
                {
                    Collider collider = colliders[i];
                    if (collider.enabled)
                    {
                        Physics.IgnoreCollision(collider, controllerCollider, IgnoreCollisions);
                    }
                }
            }
        }

        /// <summary>
        /// Turning off kinematic mode hands the body to physics; the overload without a velocity
        /// keeps the current one.
        /// </summary>
        public void Drop(Vector3 velocity)
        {
            rigidbody.velocity = velocity;
            rigidbody.isKinematic = false;
        }

        public void Drop()
        {
            rigidbody.isKinematic = false;
        }

        /// <summary>
        /// Owner only. The torque is the force reversed and scaled by 100: a force of (0, 0, 2)
        /// gives a torque of (0, 0, -200).
        /// </summary>
        public void Throw(Vector3 force)
        {
            if (!IsOwner)
            {
                return;
            }
            rigidbody.velocity = force;
            rigidbody.isKinematic = false;
            rigidbody.AddTorque(force * -100f);
        }

        public void Interact(IInteractionController sender)
        {
            ItemInteract(sender);
        }

        /// <summary>
        /// Sends the interacting controller's network id and this client's current health as the
        /// durability; only the owner acts on the request.
        /// </summary>
        protected virtual void ItemInteract(IInteractionController sender)
        {
            RPC("RequestPickUp", new object[]
            {
                sender.NetworkedObject.NetworkedId,
                attributeSystem.GetValue(AttributeSystem.AttributeType.Health)
            });
        }

        /// <summary>
        /// Checking ownership and Interaction means only the first accepted request after enabling
        /// succeeds; Interaction is cleared before the global pickup call.
        /// </summary>
        [SimpleNetworkedMonoBehavior.BRPC]
        private void RequestPickUp(ulong senderNetworkedId, float durability)
        {
            if (this != null && IsOwner && Interaction)
            {
                Interaction = false;
                App.GlobalRPC.PickedUpItem(senderNetworkedId, NetworkedId, itemId, durability);
            }
        }

        /// <summary>
        /// Only the first contact is used; the layer, point and relative speed go to all clients by
        /// URPC.
        /// </summary>
        private void OnCollisionEnter(Collision collision)
        {
            if (collision.contacts.Length > 0)
            {
                ContactPoint contactPoint = collision.contacts[0];
                int layer = contactPoint.otherCollider.gameObject.layer;
                float magnitude = collision.relativeVelocity.magnitude;
                URPC("RPC_CollisionSound", NetworkReceivers.All, new object[]
                {
                    layer,
                    contactPoint.point,
                    magnitude
                });
            }
        }

        /// <summary>
        /// Volume is the impact speed divided by 3, clamped to 0..1: 1.5 gives 0.5, and 3 or more
        /// gives full volume. Terrain hits use a surface-specific sound group; any other layer uses
        /// ImpactLifeblock.
        /// </summary>
        [SimpleNetworkedMonoBehavior.BRPC]
        public void RPC_CollisionSound(int layer, Vector3 point, float magnitude)
        {
            if (layer == LayerMask.NameToLayer(App.Layers.Terrain))
            {
                string soundGroup = "Impact" + TerrainSurface.SoundGroupForTerrain(point);
                if (soundGroup != null)
                {
                    MasterAudio.PlaySound3DAtVector3AndForget(soundGroup, point, Mathf.Clamp(magnitude / 3f, 0f, 1f), null, 0f, null);
                }
            }
            else
            {
                MasterAudio.PlaySound3DAtVector3AndForget("ImpactLifeblock", point, Mathf.Clamp(magnitude / 3f, 0f, 1f), null, 0f, null);
            }
        }

        private IEnumerator ResetThrowingEntity(float time)
        {
            yield return new WaitForSeconds(time);
            spawningEntity = null;
            yield break;
        }

        /// <summary>
        /// Owner only; the aggressor and the fall flag are ignored, and the decrease reaches
        /// HealthChanged through the attribute listener.
        /// </summary>
        public void TakeDamage(IEntity aggressor, float damage, bool fall = false)
        {
            if (!IsOwner)
            {
                return;
            }
            attributeSystem.Decrease(AttributeSystem.AttributeType.Health, damage);
        }

        /// <summary>
        /// These IEntity members return fixed values for items: empathy hashes of "none", attack
        /// rating 0 and curiosity rating 1.
        /// </summary>
        public string EmpathicHash
        {
            get
            {
                return "none";
            }
        }

        public string BroadEmpathicHash
        {
            get
            {
                return "none";
            }
        }

        public EntityType EntityType
        {
            get
            {
                return type;
            }
        }

        public int AttackRating
        {
            get
            {
                return 0;
            }
        }

        public float CuriosityRating
        {
            get
            {
                return 1f;
            }
        }

        public Vector3 Velocity
        {
            get
            {
                return velocity;
            }
        }

        public float Health
        {
            get
            {
                return attributeSystem.GetValue(AttributeSystem.AttributeType.Health);
            }
        }

        public string Name
        {
            get
            {
                return base.gameObject.name;
            }
        }

        public IEntity Entity
        {
            get
            {
                return this;
            }
        }

        public NetworkedMonoBehavior NetworkedObject
        {
            get
            {
                return this;
            }
        }

        /// <summary>
        /// The appearance is detached before it goes back to the pool so it is not destroyed with
        /// this object; the entity also leaves the chunk manager's list.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (appearance != null)
            {
                appearance.transform.SetParent(null);
                App.Pool.ReturnPrefab(appearance);
            }
            App.ChunkManager.entities.Remove(this);
        }

        public void WriteData(BinaryWriter writer)
        {
            ItemWriteData(writer);
        }

        /// <summary>
        /// Record layout: the transform written by Serialization.WriteTransform, then the item id
        /// as an int32. Health is not included.
        /// </summary>
        protected virtual void ItemWriteData(BinaryWriter writer)
        {
            Serialization.WriteTransform(transform, writer);
            writer.Write(itemId);
        }

        /// <summary>
        /// Reads the layout in the same order, position then rotation then id, and creates a fresh
        /// item with no spawner and -1 lifeblock and tree ids.
        /// </summary>
        public static void ReadData(BinaryReader reader)
        {
            Vector3 position = Serialization.ReadVector3(reader);
            Quaternion rotation = Serialization.ReadQuaternion(reader);
            int inventoryItemId = reader.ReadInt32();
            App.EntityFactory.InstantiateItem(inventoryItemId, position, rotation, null, null, -1, -1, null);
        }

        /// <summary>
        /// Pickup is offered exactly while the synced Interaction flag is set.
        /// </summary>
        public bool ValidInteraction()
        {
            return Interaction;
        }

        public bool AutoInteraction
        {
            get
            {
                return true;
            }
        }

        public string InteractionText
        {
            get
            {
                return "E to pickup";
            }
        }

        /// <summary>
        /// These explicit interface implementations return Unity's base objects directly, without
        /// relying on the fields set in Awake.
        /// </summary>
        Transform IEntity.transform
        {
            get
            {
                return base.transform;
            }
        }

        GameObject IEntity.gameObject
        {
            get
            {
                return base.gameObject;
            }
        }

        Transform IInteraction.transform
        {
            get
            {
                return base.transform;
            }
        }
    }
}
