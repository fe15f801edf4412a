/*
 * Loads the networked entity prefabs once and spawns them over the network. Each Instantiate
 * method calls Networking.Instantiate with AllBuffered receivers, so peers that join later get the
 * spawn too. It then sets up the new component in the spawn callback before running the caller's
 * optional callback. Creature spawns go through AddCreature, which decides by connection state
 * whether to spawn now, later or not at all.
 */
using UnityEngine;
using BeardedManStudios.Network;
using System;
using jalbevik.creatures.client;
using jalbevik.creatures.lifeblock;

namespace jalbevik.creatures.entity
{
    public class EntityFactory
    {
        public GameObject CreatureEntity, PlayerEntity, ChunkEntity, ItemEntity, ExplodingItemEntity, SmallRockItemEntity, dartItemEntity, SpawnCreatureItemEntity,
        EggEntity, EditOrbEntity, SackEntity;
        string Creature = "CreatureEntity", Player = "PlayerEntity", Chunk = "ChunkEntity", Item = "ItemEntity", ExplodingItem = "ExplodingItemEntity", SmallRockItem = "SmallRockItemEntity", DartItem = "DartItemEntity",
        Egg = "EggEntity", EditOrb = "EditOrbEntity", Sack = "SackEntity", SpawnCreature = "SpawnCreatureItemEntity";
        /// <summary>
        /// Every prefab is loaded from Resources under this folder, using the names in the strings
        /// above.
        /// </summary>
        string resourcePath = "Prefabs/NetworkedEntities/";

        /// <summary>
        /// A missing resource leaves its field null.
        /// </summary>
        public EntityFactory()
        {
            CreatureEntity = Resources.Load(resourcePath + Creature) as GameObject;
            PlayerEntity = Resources.Load(resourcePath + Player) as GameObject;
            ChunkEntity = Resources.Load(resourcePath + Chunk) as GameObject;
            ItemEntity = Resources.Load(resourcePath + Item) as GameObject;
            ExplodingItemEntity = Resources.Load(resourcePath + ExplodingItem) as GameObject;
            SmallRockItemEntity = Resources.Load(resourcePath + SmallRockItem) as GameObject;
            dartItemEntity = Resources.Load(resourcePath + DartItem) as GameObject;
            SpawnCreatureItemEntity = Resources.Load(resourcePath + SpawnCreature) as GameObject;
            EggEntity = Resources.Load(resourcePath + Egg) as GameObject;
            EditOrbEntity = Resources.Load(resourcePath + EditOrb) as GameObject;
            SackEntity = Resources.Load(resourcePath + Sack) as GameObject;
        }

        public void AddRandomCreature(Vector3 position, bool buildInstantly)
        {
            // Delegates to AddTestCreature with no callback.
            this.AddTestCreature(position, buildInstantly);
          }

        public void AddTestCreature(Vector3 position, bool buildInstantly, Action<CreatureController> callback = null)
        {
            EntityData entity;
            int entityIndex;
            do
            {
                // Integer Random.Range excludes the top, so indices run from 0 to Length-1, and
                // drawing repeats until an entry's SpawnType is Creature.
                entityIndex = UnityEngine.Random.Range(0, App.GameData.entities.Length);
                entity = App.GameData.GetEntityData(entityIndex);
            }
            while (entity.SpawnType != EntityData.Type.Creature);


            // The chosen entry's resourceFile names a TextAsset under SavedCreatures whose bytes
            // deserialize into the root block model.
            TextAsset testCreature = Resources.Load("SavedCreatures/" + entity.resourceFile) as TextAsset;
            LifeBlockModel root = LifeBlockModel.Deserialize(testCreature.bytes);
            AddCreature(root, position, buildInstantly, callback);
        }

        public void AddCreature(LifeBlockModel root, Vector3 position, bool buildInstantly, Action<CreatureController> callback = null)
        {
            // Offline, or online as a connected server, the creature spawns now. A server whose
            // socket is not yet connected defers it to the connected event, and any other peer
            // spawns nothing.
            if (!NetworkingManager.IsOnline || (NetworkingManager.Socket.Connected && Networking.PrimarySocket.IsServer))
            {
                this.InstantiateCreature(root, position, Quaternion.identity, buildInstantly, callback);
            }
            else if(Networking.PrimarySocket.IsServer)
            {
                NetworkingManager.Instance.OwningNetWorker.connected += delegate()
                {
                    this.InstantiateCreature(root, position, Quaternion.identity, buildInstantly, callback);
                };
            }
        }

        public void InstantiateCreature(LifeBlockModel root, Vector3 position, Quaternion rotation, bool buildInstantly, Action<CreatureController> callback = null, string name = null)
        {
            // Built before the request and captured by the callback, which loads it into the
            // spawned controller.
            CreatureNetworkData networkData = new CreatureNetworkData(jalbevik.creatures.lifeblock.Creature.LifeBlockSize.BIG, root);
            Networking.Instantiate(CreatureEntity, position, rotation, NetworkReceivers.AllBuffered, delegate(SimpleNetworkedMonoBehavior snmb)
            {
                CreatureController creature = snmb.GetComponent<CreatureController>();
                // The name is set before LoadCreatureData, and the caller's callback runs last
                // with a fully loaded creature.
                if (name != null)
                {
                    creature.NameCreature(name);
                }
                creature.LoadCreatureData(networkData, buildInstantly);

                if (callback != null)
                {
                    callback(creature);
                }
            });
        }

        public void InstantiateChunk(LifeBlockModel root, Vector3 position, Quaternion rotation, Action<ChunkController> callback = null)
        {
            CreatureNetworkData networkData = new CreatureNetworkData(jalbevik.creatures.lifeblock.Creature.LifeBlockSize.BIG, root);
            Networking.Instantiate(ChunkEntity, position, rotation, NetworkReceivers.AllBuffered, delegate(SimpleNetworkedMonoBehavior snmb)
            {
                ChunkController chunk = snmb.GetComponent<ChunkController>();
                // A chunk is marked as a structure before its data loads, always builds instantly
                // and gets one motionless SelfUpdate, and then its position is set again to the
                // requested spot.
                chunk.Creature.SetStructure();
                chunk.LoadCreatureData(networkData, true);
                chunk.Creature.SelfUpdate(Vector3.zero, 0, false, jalbevik.creatures.lifeblock.Creature.LimbAnimationState.angry);
                chunk.transform.position = position;


                if (callback != null)
                {
                    callback(chunk);
                }
            });
        }

        public void InstantiatePlayer(Vector3 position, Quaternion rotation, Action<PlayerController> callback = null)
        {
            Networking.Instantiate(PlayerEntity, position, rotation, NetworkReceivers.AllBuffered, delegate(SimpleNetworkedMonoBehavior snmb)
            {
                // The spawned player becomes App.LocalPlayer. The camera follows it, inventory,
                // hotbar, crafting and HUD attach to it, and input is enabled before the callback.
                App.LocalPlayer = snmb.GetComponent<PlayerController>();

                App.Cam.SetTarget(App.LocalPlayer.transform);
                App.UI.Inventory.Attach(App.LocalPlayer.inventory);
                App.UI.Hotbar.Attach(App.LocalPlayer.inventory);
                App.UI.Crafting.Attach(App.LocalPlayer.inventory);
                App.UI.HUD.Attach(App.LocalPlayer.attributeSystem);
                var inputController = App.LocalPlayer.GetComponent<InputController>();
                inputController.enabled = true;
                App.Cam.ToggleMode(App.Settings.FirstPersonModeActive);
                if (callback != null)
                {
                    callback(App.LocalPlayer);
                }
            });
        }

        public void InstantiateItem(int itemId, Vector3 position, Quaternion rotation, IEntity spawningEntity = null, GameObject entityPrefab = null, int lifeblockId = -1, int treeIndex = -1, Action<ItemEntity> callback = null)
        {
            // Without a prefab the plain ItemEntity is used, and lifeblockId and treeIndex
            // (default -1) go to SetupItem unchanged.
            if(entityPrefab == null)
            {
                entityPrefab = ItemEntity;
            }
            Networking.Instantiate(entityPrefab, position, rotation, NetworkReceivers.AllBuffered, delegate(SimpleNetworkedMonoBehavior snmb)
            {
                var item = snmb.GetComponent<ItemEntity>();
                item.SetupItem(itemId, spawningEntity, lifeblockId, treeIndex);

                if (callback != null)
                {
                    callback(item);
                }
            });
        }

        public void InstantiateEgg(Vector3 position, Quaternion rotation, LifeBlockModel model, string empathicHash, Action<EggEntity> callback = null)
        {
            Networking.Instantiate(this.EggEntity, position, rotation, NetworkReceivers.AllBuffered, delegate(SimpleNetworkedMonoBehavior snmb)
            {
                var egg = snmb.GetComponent<EggEntity>();
                // The egg gets its block model and empathic hash before the callback sees it.
                egg.SetupDNA(model, empathicHash);

                if(callback != null)
                {
                    callback(egg);
                }
            });
        }

        public void InstantiateEditOrb(Vector3 position, Quaternion rotation, PlayerController owner, ICreature creature)
        {
            Networking.Instantiate(this.EditOrbEntity, position, rotation, NetworkReceivers.AllBuffered, delegate (SimpleNetworkedMonoBehavior snmb)
            {
                EditOrbTrigger eot = snmb.GetComponent<EditOrbTrigger>();
                // owner is always set, frozenCreature only for a non-null creature, and StartUp
                // runs last once both are in place.
                eot.owner = owner;
                if (creature != null)
                    eot.frozenCreature = creature;
                eot.StartUp();
            });
        }
    }
}
