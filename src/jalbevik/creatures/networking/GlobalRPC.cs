/*
 * Carries gameplay events between networked peers. Each public method turns entity references into
 * network ids and plain values and sends a named RPC. The matching [BRPC] handler on the receiving
 * peer turns those ids back into objects with Locate and applies the effect, and most handlers do
 * nothing when an id no longer resolves. Requests that need the server's state (creature model
 * data, fruit availability, door state, time of day) go to the server. The server answers only the
 * asking player through AuthoritativeRPC, calling the same handler that broadcast updates use.
 * Explosions play sound, spawn shards, deal damage that falls off with distance and scare
 * creatures on every peer.
 */
using jalbevik.creatures.entity;
using jalbevik.creatures.lifeblock;
using jalbevik.creatures.client;
using jalbevik.creatures.ai;
using jalbevik.creatures.items;
using jalbevik.creatures.networking;
using jalbevik.creatures.util.resourcePool;
using BeardedManStudios.Network;
using UnityEngine;
using DarkTonic.MasterAudio;
using System.Collections.Generic;

namespace jalbevik.creatures.networking
{
    public class GlobalRPC : SimpleNetworkedMonoBehavior
    {
        /// <summary>
        /// Used by both sphere queries in RPCExplosion, so damage and scaring only find colliders
        /// on these layers.
        /// </summary>
        LayerMask explosionMask;

        void Awake()
        {
            // Built from the two movement layers. Colliders on any other layer are ignored by the
            // explosion.
            explosionMask = LayerMask.GetMask(new string[] { App.Layers.NonblockMove, App.Layers.BlockMove });
        }

        public void Explosion(Vector3 position, ulong spawningEntityNetworkId)
        {
            // NetworkReceivers.All includes the calling peer, so the caller runs RPCExplosion too.
            // Every peer applies the effects and the damage calls locally.
            RPC("RPCExplosion", BeardedManStudios.Network.NetworkReceivers.All, new object[] { position, spawningEntityNetworkId });
        }

        [BRPC]
        void RPCExplosion(Vector3 position, ulong spawningEntityNetworkId)
        {
            MasterAudio.PlaySound3DAtVector3AndForget("Explosion", position);
            App.ParticleSpawner.SpawnParticle(ParticleSpawner.ParticleType.FruitExplosion, position, Quaternion.identity);
            // Five shards are scattered within 0.25 units of the blast and pushed outward by an
            // explosion force of 400 with radius 1.
            for(int i = 0; i < 5; i++)
            {
                GameObject tempParticle = App.ParticleSpawner.SpawnParticle(ParticleSpawner.ParticleType.FruitShard, position + UnityEngine.Random.insideUnitSphere * 0.25f , Quaternion.identity);

                Rigidbody rigidbody = tempParticle.GetComponent<Rigidbody>();
                rigidbody.AddExplosionForce(400, position, 1);
                // The scale is read before the random enlargement below. The pool object therefore
                // stores the scale the shard had when it was spawned, not the enlarged one.
                Vector3 originalScale = tempParticle.transform.localScale;
                ParticlePoolObject poolObj = tempParticle.GetComponent<ParticlePoolObject>();
                if ((bool)poolObj)
                {
                    poolObj.originalScale = originalScale;
                }
                // Random per-axis scale: x between 2 and 4, y and z between 2 and 3.
                originalScale = new Vector3(UnityEngine.Random.Range(2f, 4f), UnityEngine.Random.Range(2f, 3f), UnityEngine.Random.Range(2f, 3f));
                tempParticle.transform.localScale = originalScale;
            }


            // The radius is both the sphere query size and the falloff distance. dmg is the damage
            // at zero distance.
            float radius = 8;
            float dmg = 200;
            Collider[] cols = Physics.OverlapSphere(position, radius, explosionMask.value);
            Dictionary<IEntity, float> colEntities = new Dictionary<IEntity, float>();
            IEntity originEntity = null;
            // The spawning entity is resolved when it still exists. Otherwise originEntity stays
            // null and damage is dealt with no source.
            SimpleNetworkedMonoBehavior originNetObj = Locate(spawningEntityNetworkId);
            if (originNetObj != null)
            {
                originEntity = Entity.GetEntity(originNetObj.gameObject);
            }

            // One entity can own several colliders. The dictionary keeps the shortest distance
            // from the blast to any of their bounds, so each entity is damaged once, at its
            // nearest point.
            foreach (Collider col in cols)
            {
                IEntity entity = Entity.GetEntity(col.gameObject);
                if (!entity.IsNullOrDestroyed())
                {
                    // ClosestPointOnBounds gives the blast position itself when the blast is
                    // inside the bounds, which makes the distance 0 and the damage full.
                    Vector3 pt = col.ClosestPointOnBounds(position);
                    float dist = Vector3.Distance(pt, position);
                    if(colEntities.ContainsKey(entity))
                    {
                        if (colEntities[entity] > dist)
                        {
                            colEntities[entity] = dist;
                        }
                    }
                    else
                    {
                        colEntities.Add(entity, dist);
                    }
                }
            }

            foreach(IEntity entity in colEntities.Keys)
            {
                float dist = colEntities[entity];
                // Linear falloff. A nearest point 2 units away gives 1 - 2/8 = 0.75, times 200 =
                // 150 damage; 8 units or more gives 0.
                float damage = 1 - Mathf.Clamp01(dist / radius);
                damage = damage * dmg;
                // Checked again before each hit, because an entity can be destroyed between
                // collecting the colliders and this damage pass.
                if (!entity.IsNullOrDestroyed())
                {
                    entity.TakeDamage(originEntity, damage, false);
                }
            }

            //scare creatures
            {
                // The scare sphere is three times the damage radius, 24 units. Only creature
                // entities are counted, and the list stops a creature with several colliders from
                // being scared twice.
                float scareRadius = radius * 3;
                Collider[] scareCols = Physics.OverlapSphere(position, scareRadius, explosionMask.value);
                List<IEntity> scareColEntities = new List<IEntity>();
                foreach (Collider col in scareCols)
                {
                    IEntity entity = Entity.GetEntity(col.gameObject);
                    if (!entity.IsNullOrDestroyed())
                    {
                        if (entity.EntityType == EntityType.Creature)
                        {
                            if (scareColEntities.Contains(entity))
                                continue;
                            else
                                scareColEntities.Add(entity);

                            CreatureController creature = (CreatureController)entity;
                            // Scare strength falls from 1 at the blast to 0 at 30 units, measured
                            // to the creature's transform rather than to its nearest collider. A
                            // creature 12 units away gets 1 - 12/30 = 0.6. The 24-unit sphere
                            // keeps the lowest value at about 0.2.
                            float dist = Mathf.Lerp(1.0f, 0, Vector3.Distance(position, entity.transform.position) / 30.0f);
                            creature.ai.Scare(dist);
                        }
                    }
                }
            }
        }

        public void PickedUpItem(ulong receiverNetworkedId, ulong itemNetworkedId, int itemId, float durability)
        {
            // Carries the receiver's id, the world item's id, the item type and its durability, so
            // the receiver can add the item and then settle what happens to the world object.
            RPC("RPCPickedUpItem", receiverNetworkedId, itemNetworkedId, itemId, durability);
        }

        [BRPC]
        void RPCPickedUpItem(ulong receiverNetworkedId, ulong itemNetworkedId, int itemId, float durability)
        {
            SimpleNetworkedMonoBehavior receiverNetObj = Locate(receiverNetworkedId);
            if (receiverNetObj != null)
            {
                IInteractionController interactionCtrl = receiverNetObj.GetComponent<IInteractionController>();
                // The item is added through the receiver's interaction controller. Only a
                // successful pick-up of an item with a nonzero network id asks the server to
                // destroy the world item.
                if (interactionCtrl.PickUpItem(itemId, durability) && itemNetworkedId != 0)
                {
                    RPC("RPC_ItemPickedUp", NetworkReceivers.Server, new object[] { itemNetworkedId });
                }
                else
                {
                    //give back control of the item
                    SimpleNetworkedMonoBehavior itemNetObj = Locate(itemNetworkedId);
                    // Reached when the pick-up fails or the item id is zero. The world item, if it
                    // still resolves, is made interactable again so it can be picked up later.
                    if( itemNetObj != null)
                        ((ItemEntity)itemNetObj).Interaction = true;
                }
            }
        }

        [BRPC]
        void RPC_ItemPickedUp(ulong itemNetworkedId)
        {
            // Runs on the server. Destruction goes through Networking.Destroy, and an item that no
            // longer resolves is ignored.
            SimpleNetworkedMonoBehavior itemNetObj = Locate(itemNetworkedId);
            if(itemNetObj != null)
                Networking.Destroy(itemNetObj);
        }

        public void CreatureAddLifeBlock(ulong targetNetworkId, int parentId, int lifeBlockTypeId, int orientation, Vector3 offset, int rotationAroundZOrientation)
        {
            // The target id is followed by what the receiving creature needs to rebuild the new
            // block: parent, block type, orientation, offset and rotation around Z.
            RPC("RPCCreatureAddLifeBlock", targetNetworkId, parentId, lifeBlockTypeId, orientation, offset, rotationAroundZOrientation);
        }

        [BRPC]
        void RPCCreatureAddLifeBlock(ulong targetNetworkId, int parentId, int lifeBlockTypeId, int orientation, Vector3 offset, int rotationAroundZOrientation)
        {
            SimpleNetworkedMonoBehavior targetNetObj = Locate(targetNetworkId);
            if (targetNetObj != null)
            {
                // The target's networked object must implement ICreature; a different type makes
                // this cast throw InvalidCastException.
                ICreature targetCreature = (ICreature)targetNetObj;
                targetCreature.Creature.ReceivedAddLifeBlockEvent(parentId, lifeBlockTypeId, orientation, offset, rotationAroundZOrientation);
            }
        }

        public void CreatureRemoveLifeBlock(ulong targetNetworkId, int lifeblockIndex)
        {
            // Removes the block with this index from the target creature on receiving peers.
            App.GlobalRPC.RPC("RPCCreatureRemoveLifeBlock", targetNetworkId, lifeblockIndex);
        }

        [BRPC]
        void RPCCreatureRemoveLifeBlock(ulong targetNetworkId, int lifeblockIndex)
        {
            SimpleNetworkedMonoBehavior targetNetObj = Locate(targetNetworkId);
            if (targetNetObj != null)
            {
                ICreature targetCreature = (ICreature)targetNetObj;
                targetCreature.Creature.ReceivedRemoveLifeBlockEvent(lifeblockIndex);
            }
        }

        public void CreatureAddTreeLifeBlock(ulong targetNetworkId, int parentId, int lifeBlockTypeId, int orientation, Vector3 offset, int rotationAroundZOrientation, int treeIndex)
        {
            // The tree variants address a chunk and choose a tree inside it by index. A tree that
            // no longer resolves is skipped on the receiving peer.
            RPC("RPCCreatureAddTreeLifeBlock", targetNetworkId, parentId, lifeBlockTypeId, orientation, offset, rotationAroundZOrientation, treeIndex);
        }

        [BRPC]
        void RPCCreatureAddTreeLifeBlock(ulong targetNetworkId, int parentId, int lifeBlockTypeId, int orientation, Vector3 offset, int rotationAroundZOrientation, int treeIndex)
        {
            SimpleNetworkedMonoBehavior targetNetObj = Locate(targetNetworkId);
            if (targetNetObj != null)
            {
                ChunkController chunkController = (ChunkController)targetNetObj;
                Creature tree = chunkController.GetTree(treeIndex);
                if (tree != null)
                {
                    tree.ReceivedAddLifeBlockEvent(parentId, lifeBlockTypeId, orientation, offset, rotationAroundZOrientation);
                }
            }
        }

        public void CreatureRemoveTreeLifeBlock(ulong targetNetworkId, int lifeblockIndex, int treeIndex)
        {
            App.GlobalRPC.RPC("RPCCreatureRemoveTreeLifeBlock", targetNetworkId, lifeblockIndex, treeIndex);
        }

        [BRPC]
        void RPCCreatureRemoveTreeLifeBlock(ulong targetNetworkId, int lifeblockIndex, int treeIndex)
        {
            SimpleNetworkedMonoBehavior targetNetObj = Locate(targetNetworkId);
            if (targetNetObj != null)
            {
                ChunkController chunkController = (ChunkController)targetNetObj;
                Creature tree = chunkController.GetTree(treeIndex);
                if (tree != null)
                {
                    tree.ReceivedRemoveLifeBlockEvent(lifeblockIndex);
                }
            }
        }

        public void RequestCreatureData(ulong senderId, ulong targetNetworkId)
        {
            // Sent to the server, which holds the reference model data. senderId lets the server
            // address its reply.
            RPC("RPCRequestCreatureData", NetworkReceivers.Server, new object[] { senderId, targetNetworkId });
        }

        [BRPC]
        void RPCRequestCreatureData(ulong senderId, ulong targetNetworkId)
        {
            SimpleNetworkedMonoBehavior targetNetObj = Locate(targetNetworkId);
            SimpleNetworkedMonoBehavior senderNetObj = Locate(senderId);

            if (targetNetObj != null && senderNetObj != null)
            {
                ICreature targetCreature = (ICreature)targetNetObj;
                // The reply goes only to the requesting player's connection and carries the
                // creature's serialized ModelData bytes.
                AuthoritativeRPC("RPCSendCreatureData", OwningNetWorker, senderNetObj.OwningPlayer, false, new object[] { targetNetworkId, targetCreature.Creature.ModelData });
            }
        }

        [BRPC]
        void RPCSendCreatureData(ulong targetNetworkId, byte[] data)
        {
            SimpleNetworkedMonoBehavior targetNetObj = Locate(targetNetworkId);
            if (targetNetObj != null)
            {
                ICreature targetCreature = (ICreature)targetNetObj;
                // The bytes are deserialized into CreatureNetworkData and loaded into the local
                // copy of the creature.
                CreatureNetworkData netData = CreatureNetworkData.Deserialize(data);
                targetCreature.LoadCreatureData(netData, false);
            }
        }

        public void CreateEditOrb(Vector3 position, ulong playerNetworkedId, ulong creatureNetworkedId)
        {
            // The orb position is raised 5 units above the given point before it is sent, so the
            // server receives the final spawn position.
            RPC("RPCCreateEditOrb", NetworkReceivers.Server, new object[] { position + Vector3.up * 5, playerNetworkedId, creatureNetworkedId});
        }

        [BRPC]
        void RPCCreateEditOrb(Vector3 position, ulong playerNetworkedId, ulong creatureNetworkedId)
        {
            SimpleNetworkedMonoBehavior creatureNetObj = Locate(creatureNetworkedId);
            SimpleNetworkedMonoBehavior playerNetObj = Locate(playerNetworkedId);
            // The creature is optional and passed as null when its id does not resolve. The orb is
            // created only when the player resolves.
            ICreature targetCreature = null;
            if (creatureNetObj != null)
            {
                targetCreature = (ICreature)creatureNetObj;
            }
            if (playerNetObj != null)
            {
                PlayerController player = (PlayerController)playerNetObj;
                App.EntityFactory.InstantiateEditOrb(position, Quaternion.Euler(-90, 0, 0), player, targetCreature);
            }
        }

        public void AddCreature(Vector3 position)
        {
            RPC("RPCAddCreature", NetworkReceivers.Server, new object[] { position });
        }

        [BRPC]
        void RPCAddCreature(Vector3 position)
        {
            App.EntityFactory.AddRandomCreature(position, false);
        }

        #region Entity Methods
        public void DamageEntity(IEntity target, IEntity sender, float damage)
        {
            // Both target and sender must be non-null here, since their network ids are read
            // directly.
            RPC("RPCDamageEntity", target.NetworkedObject.NetworkedId, sender.NetworkedObject.NetworkedId, damage);
        }

        [BRPC]
        private void RPCDamageEntity(ulong receiverId, ulong senderId, float damage)
        {
            SimpleNetworkedMonoBehavior receiverNetObj = Locate(receiverId);
            // Unity's bool conversion also treats a destroyed receiver as missing. A sender that
            // does not resolve is passed on as a null damage source.
            if (receiverNetObj)
            {
                SimpleNetworkedMonoBehavior senderNetObj = Locate(senderId);
                IEntity receiverEntity = Entity.GetEntity(receiverNetObj.gameObject);
                IEntity senderEntity = null;
                if (senderNetObj != null)
                {
                    senderEntity = Entity.GetEntity(senderNetObj.gameObject);
                }
                receiverEntity.TakeDamage(senderEntity, damage);
            }
        }
        #endregion

        #region Leash
        public void AttachLeash(IEntity player, IEntity creature)
        {
            RPC("RPCAttachLeash", player.NetworkedObject.NetworkedId, creature.NetworkedObject.NetworkedId);
        }

        [BRPC]
        void RPCAttachLeash(ulong playerNetworkId, ulong creatureNetworkId)
        {
            SimpleNetworkedMonoBehavior creatureNetObj = Locate(creatureNetworkId);
            SimpleNetworkedMonoBehavior playerNetObj = Locate(playerNetworkId);
            if(creatureNetObj != null && playerNetObj != null)
            {
                PlayerController playerController = (PlayerController)playerNetObj;
                CreatureController creatureController = (CreatureController)creatureNetObj;
                // Only AI-controlled creatures can be leashed. The unattach handler below has no
                // such check, so a leash can always be released.
                if(creatureController.ActiveState == CreatureController.ControllerState.AIControlled)
                {
                    // The leash logic is taken from the player's equipped item states by the Leash
                    // index, and the cast requires that entry to be a LeashItemLogic. EquippedItem
                    // builds the controller on first access, so the states exist even if that
                    // player has not equipped anything on this peer yet.
                    LeashItemLogic leashItem = (LeashItemLogic)playerController.inventory.EquippedItem.States[(int)ItemLogicType.Leash];
                    leashItem.AttachLeashNetworkCallback(creatureController);
                }
            }
        }

        public void UnattachLeash(IEntity player, IEntity creature)
        {
            RPC("RPCUnattachLeash", player.NetworkedObject.NetworkedId, creature.NetworkedObject.NetworkedId);
        }

        [BRPC]
        void RPCUnattachLeash(ulong playerNetworkId, ulong creatureNetworkId)
        {
            SimpleNetworkedMonoBehavior creatureNetObj = Locate(creatureNetworkId);
            SimpleNetworkedMonoBehavior playerNetObj = Locate(playerNetworkId);
            if (creatureNetObj != null && playerNetObj != null)
            {
                PlayerController playerController = (PlayerController)playerNetObj;
                CreatureController creatureController = (CreatureController)creatureNetObj;
                LeashItemLogic leashItem = (LeashItemLogic)playerController.inventory.EquippedItem.States[(int)ItemLogicType.Leash];
                leashItem.UnattachLeashNetworkCallback(creatureController);
            }
        }
        #endregion

        #region Pet
        public void PetCreature(CreatureController creature, PlayerController sender)
        {
            RPC("RPC_PetCreature", creature.NetworkedObject.NetworkedId, sender.NetworkedObject.NetworkedId);
        }

        [BRPC]
        void RPC_PetCreature(ulong creatureNetworkId, ulong playerNetworkId)
        {
            SimpleNetworkedMonoBehavior creatureNetObj = Locate(creatureNetworkId);
            SimpleNetworkedMonoBehavior playerNetObj = Locate(playerNetworkId);
            if (creatureNetObj && playerNetObj)
            {
                CreatureController creature = (CreatureController)creatureNetObj;
                PlayerController player = (PlayerController)playerNetObj;
                creature.Pet(player);
            }
        }
        #endregion

        #region Whistle
        public void WhistleCommand(CreatureAI.AICommand command, IEntity player, IEntity creature, IEntity interactionEntity)
        {
            // A block or breakable inside a chunk has no network id of its own. It is sent as the
            // chunk's id plus indices; any other target is sent by its own id with these defaults.
            bool isCreature = false;
            int childIndex = 0;
            int blockIndex = 0;
            
            if (interactionEntity.NetworkedObject is ChunkController)
            {
                // For a breakable, childIndex is its index in the chunk and blockIndex stays 0.
                if (interactionEntity is BreakableEntityController)
                {
                    BreakableEntityController breakable = (BreakableEntityController)interactionEntity;
                    childIndex = breakable.index;
                    isCreature = false;
                }
                else
                {
                    // For a life block, childIndex is its creature's tree index and blockIndex is
                    // the block model's index. The receiver reads a childIndex of -1 as the
                    // chunk's own creature.
                    LifeblockController lifeblock = (LifeblockController)interactionEntity;
                    childIndex = lifeblock.creature.treeIndex;
                    blockIndex = lifeblock.GetComponent<LifeBlock>().Model.index;
                    isCreature = true;
                }
            }

            // The command is narrowed to a byte, so every AICommand value must fit in 0 to 255 to
            // arrive unchanged.
            RPC("RPC_WhistleCommand",
                (byte)command,
                player.NetworkedObject.NetworkedId,
                creature.NetworkedObject.NetworkedId,
                interactionEntity.NetworkedObject.NetworkedId,
                isCreature,
                childIndex,
                blockIndex);
        }

        [BRPC]
        void RPC_WhistleCommand(byte command, ulong playerNetworkId, ulong creatureNetworkId, ulong interactionEntityId, bool isCreature, int childIndex, int blockIndex)
        {
            SimpleNetworkedMonoBehavior creatureNetObj = Locate(creatureNetworkId);
            SimpleNetworkedMonoBehavior playerNetObj = Locate(playerNetworkId);
            SimpleNetworkedMonoBehavior interactionEntityNetObj = Locate(interactionEntityId);
            if (creatureNetObj != null && playerNetObj != null && interactionEntityNetObj != null)
            {
                PlayerController player = (PlayerController)playerNetObj;
                CreatureController creature = (CreatureController)creatureNetObj;

                IEntity interactionEntity = Entity.GetEntity(interactionEntityNetObj.gameObject);

                // A structure target is decoded back into the block or breakable that the sender
                // encoded. Other entity types are used as they resolve.
                if (interactionEntity.EntityType == EntityType.Structure)
                {
                    ChunkController chunk = (ChunkController)interactionEntity;
                    if (isCreature)
                    {
                        // A childIndex of -1 searches the chunk's own creature; any other value
                        // selects a tree in the chunk.
                        if (childIndex == -1)
                        {
                            var block = chunk.Creature.blocks.Find(x => x.Model.index == blockIndex);
                            if (block == null)
                                return;
                            interactionEntity = Entity.GetEntity(block.gameObject);
                        }
                        else
                        {
                            Creature tree = chunk.GetTree(childIndex);
                            var block = tree != null ? tree.blocks.Find(x => x.Model.index == blockIndex) : null;
                            // When the tree or block is gone on this peer, the command is dropped
                            // and the creature receives nothing.
                            if (block == null)
                                return;
                            interactionEntity = Entity.GetEntity(block.gameObject);
                        }
                    }
                    else
                    {
                        // A breakable is looked up by its index in the chunk.
                        interactionEntity = chunk.GetBreakableEntity(childIndex);
                    }
                }

                creature.ai.SendCommand((CreatureAI.AICommand)command, player, interactionEntity);
            }
        }

        public void WhistleCommand(CreatureAI.AICommand command, IEntity player, IEntity creature, Vector3 position)
        {
            // The position variant sends a point instead of an entity, so no chunk encoding is
            // needed.
            RPC("RPC_WhistleCommandPosition", (byte)command,
                player.NetworkedObject.NetworkedId,
                creature.NetworkedObject.NetworkedId,
                position);
        }

        [BRPC]
        void RPC_WhistleCommandPosition(byte command, ulong playerNetworkId, ulong creatureNetworkId, Vector3 position)
        {
            SimpleNetworkedMonoBehavior creatureNetObj = Locate(creatureNetworkId);
            SimpleNetworkedMonoBehavior playerNetObj = Locate(playerNetworkId);
            if (creatureNetObj != null && playerNetObj != null)
            {
                PlayerController player = (PlayerController)playerNetObj;
                CreatureController creature = (CreatureController)creatureNetObj;

                creature.ai.SendCommand((CreatureAI.AICommand)command, player, position);
            }
        }

        #endregion

        #region Fire

        public void AddFire(IEntity entity)
        {
            if (entity.IsNullOrDestroyed() == false && entity.NetworkedObject != null)
            {
                // Sent to Others only, so the calling peer is expected to have handled its own
                // copy. Entities without a networked object are never sent.
                RPC("AddFire_RPC", BeardedManStudios.Network.NetworkReceivers.Others, new object[] { entity.NetworkedObject.NetworkedId });
            }
        }
        
        [BRPC]
        void AddFire_RPC(ulong networkId)
        {
            SimpleNetworkedMonoBehavior netObj = Locate(networkId);
            if (netObj == null)
                return;
            IEntity entity = Entity.GetEntity(netObj.gameObject);
            // Fire on a receiving peer is represented by adding a FireDamage component to the
            // entity.
            entity.gameObject.AddComponent<FireDamage>();
        }

        public void RemoveFire(IEntity entity)
        {
            if (entity.IsNullOrDestroyed() == false && entity.NetworkedObject != null)
            {
                RPC("RemoveFire_RPC", NetworkReceivers.Others, new object[] { entity.NetworkedObject.NetworkedId });
            }
        }
        
        [BRPC]
        void RemoveFire_RPC(ulong networkId)
        {
            SimpleNetworkedMonoBehavior netObj = Locate(networkId);
            if (netObj == null)
                return;
            IEntity entity = Entity.GetEntity(netObj.gameObject);
            // Removal destroys the entity's FireDamage component on each receiving peer.
            Destroy(entity.gameObject.GetComponent<FireDamage>());
        }

        #endregion

        #region FruitInteraction
        public void RequestTreeFruitStatus(ChunkController chunkController, int treeIndex, int blockIndex, ulong senderId)
        {
            // Sent to the server with the chunk id, tree index, block index and the asking
            // player's id.
            RPC("RequestTreeFruitStatus_RPC", BeardedManStudios.Network.NetworkReceivers.Server, new object[] { chunkController.NetworkedObject.NetworkedId, treeIndex, blockIndex, senderId });
        }
        
        [BRPC]
        void RequestTreeFruitStatus_RPC(ulong networkId, int treeIndex, int blockIndex, ulong senderId)
        {
            SimpleNetworkedMonoBehavior senderNetObj = Locate(senderId);
            SimpleNetworkedMonoBehavior netObj = Locate(networkId);
            if (senderNetObj != null && netObj != null)
            {
                ChunkController chunkController = (ChunkController)netObj;
                Creature tree = chunkController.GetTree(treeIndex);
                if (tree == null)
                    return;
                // The block is found by index under the tree's root model. A missing tree, block
                // or life block ends the request without a reply.
                LifeBlockModel block = tree.rootBlock.Model.ChildWithIndex(blockIndex);
                if (block == null || block.lifeBlock == null)
                    return;
                bool available = block.lifeBlock.GetComponent<FruitInteraction>().FruitAvailable;
                // The server answers only the asking player, reusing the handler that also applies
                // broadcast changes.
                AuthoritativeRPC("SetTreeFruitAvailable_RPC", OwningNetWorker, senderNetObj.OwningPlayer, false, new object[] { networkId, treeIndex, blockIndex, available });
            }
        }

        public void SetTreeFruitAvailable(ChunkController chunkController, int treeIndex, int blockIndex, bool available)
        {
            // Broadcasts a fruit state change. Receivers apply it through the same handler as the
            // server's reply.
            RPC("SetTreeFruitAvailable_RPC", new object[] { chunkController.NetworkedObject.NetworkedId, treeIndex, blockIndex, available });
        }
        
        [BRPC]
        void SetTreeFruitAvailable_RPC(ulong networkId, int treeIndex, int blockIndex, bool available)
        {
            SimpleNetworkedMonoBehavior netObj = Locate(networkId);
            if (netObj != null)
            {
                // The chunk is reached through Entity.GetEntity, and a null result ends the
                // update.
                ChunkController chunkController = (ChunkController)Entity.GetEntity(netObj.gameObject);
                if (chunkController != null)
                {
                    Creature tree = chunkController.GetTree(treeIndex);
                    if (tree != null)
                    {
                        LifeBlockModel block = tree.rootBlock.Model.ChildWithIndex(blockIndex);
                        block.lifeBlock.GetComponent<FruitInteraction>().SetFruitAvailable(available);
                    }
                }
            }
        }
        

        public void SetBreakableFruitAvailable(ChunkController chunkController, int brekableIndex, bool available)
        {
            RPC("SetBreakableFruitAvailable_RPC", new object[] { chunkController.NetworkedObject.NetworkedId, brekableIndex, available });
        }
        
        [BRPC]
        void SetBreakableFruitAvailable_RPC(ulong networkId, int breakableIndex, bool available)
        {
            SimpleNetworkedMonoBehavior netObj = Locate(networkId);
            if (netObj == null)
                return;
            ChunkController chunkController = (ChunkController)Entity.GetEntity(netObj.gameObject);
            if (chunkController == null)
                return;
            // The breakable's FruitInteraction is searched in its children, since it is not
            // required on the breakable's own object.
            BreakableEntityController breakable = chunkController.GetBreakableEntity(breakableIndex);
            if (breakable != null)
            {
                breakable.GetComponentInChildren<FruitInteraction>().SetFruitAvailable(available);
            }
        }
        

        public void RequestBreakableFruitStatus(ChunkController chunkController, int breakableIndex, ulong senderId)
        {
            RPC("RequestBreakableFruitStatus_RPC", NetworkReceivers.Server, new object[] { chunkController.NetworkedObject.NetworkedId, breakableIndex, senderId });
        }
        
        [BRPC]
        void RequestBreakableFruitStatus_RPC(ulong networkId, int breakableIndex, ulong senderId)
        {
            SimpleNetworkedMonoBehavior senderNetObj = Locate(senderId);
            
            SimpleNetworkedMonoBehavior netObj = Locate(networkId);
            if (senderNetObj!= null && netObj != null)
            {
                ChunkController chunkController = (ChunkController)netObj;
                BreakableEntityController breakable = chunkController.GetBreakableEntity(breakableIndex);
                bool available = breakable.GetComponentInChildren<FruitInteraction>().FruitAvailable;
                // Like the tree request, the reply goes only to the asking player through the
                // broadcast handler.
                AuthoritativeRPC("SetBreakableFruitAvailable_RPC", OwningNetWorker, senderNetObj.OwningPlayer, false, new object[] { networkId, breakableIndex, available });
            }
        }


        #endregion

        #region DoorInteraction

        public void SetDoorClosed(ChunkController chunkController, int blockIndex, bool closed)
        {
            RPC("SetDoorClosed_RPC", new object[] { chunkController.NetworkedObject.NetworkedId, blockIndex, closed });
        }
        
        [BRPC]
        void SetDoorClosed_RPC(ulong networkId, int blockIndex, bool closed)
        {
            SimpleNetworkedMonoBehavior netObj = Locate(networkId);
            if (netObj == null)
                return;
            ChunkController chunkController = (ChunkController)Entity.GetEntity(netObj.gameObject);
            if (chunkController == null)
                return;
            // Doors are looked up among the blocks of the chunk's own creature, not in its trees.
            LifeBlockModel block = chunkController.Creature.rootBlock.Model.ChildWithIndex(blockIndex);
            if (block == null || block.lifeBlock == null)
                return;
            block.lifeBlock.GetComponent<DoorInteraction>().SetClosed(closed);
        }
        

        public void RequestDoorStatus(ChunkController chunkController, int blockIndex)
        {
            // The local player's id is sent so the server can send the door state back to this
            // player only.
            RPC("RequestDoorStatus_RPC", NetworkReceivers.Server, new object[] { chunkController.NetworkedObject.NetworkedId, blockIndex, App.LocalPlayer.NetworkedId });
        }
        
        [BRPC]
        void RequestDoorStatus_RPC(ulong networkId, int blockIndex, ulong senderId)
        {
            SimpleNetworkedMonoBehavior senderNetObj = Locate(senderId);
            SimpleNetworkedMonoBehavior netObj = Locate(networkId);
            if (senderNetObj != null && netObj != null)
            {
                ChunkController chunkController = (ChunkController)Entity.GetEntity(netObj.gameObject);
                LifeBlockModel block = chunkController.Creature.rootBlock.Model.ChildWithIndex(blockIndex);
                bool closed = block.lifeBlock.GetComponent<DoorInteraction>().closed;
                // The server's door state is sent only to the asking player through
                // SetDoorClosed_RPC.
                AuthoritativeRPC("SetDoorClosed_RPC", OwningNetWorker, senderNetObj.OwningPlayer, false, new object[] { networkId, blockIndex, closed });
            }
        }


        #endregion

        #region TimeOfDay
        public void RequestTime()
        {
            // Asks the server for its time of day, sending the local player's id as the reply
            // address.
            RPC("RequestTimeRPC", BeardedManStudios.Network.NetworkReceivers.Server, new object[] { App.LocalPlayer.NetworkedId });
        }
        
        [BRPC]
        void RequestTimeRPC(ulong senderId)
        {
            SimpleNetworkedMonoBehavior senderNetObj = Locate(senderId);
            if (senderNetObj != null)
            {
                // The reply carries the server's TOD_Sky cycle ticks and goes only to the asking
                // player.
                AuthoritativeRPC("SetTimeRPC", OwningNetWorker, senderNetObj.OwningPlayer, false, new object[] { TOD_Sky.Instance.Cycle.Ticks });
            }
        }

        public void SetTime(long ticks)
        {
            RPC("SetTimeRPC", new object[] { ticks });
        }
        
        [BRPC]
        void SetTimeRPC(long ticks)
        {
            // Overwrites the local sky cycle with the received ticks. The same handler serves the
            // server's reply and SetTime broadcasts.
            TOD_Sky.Instance.Cycle.Ticks = ticks;
        }
        #endregion
    }
}
