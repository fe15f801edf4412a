/*
 * Runs one world section: the building creature found in its children, trees and breakables kept
 * in dictionaries keyed by an index, and the chest controllers listed in LifeblockControllers. New
 * trees and breakables are made through RPCs that take the next value of a synced counter, so
 * every peer builds the object under the same index. A non-owner joining later asks the server for
 * each index up to those counters, and the server replies to that player alone. WriteData saves
 * transform, building model, chests, trees and breakables in that order. ReadData reads the same
 * order, creates the chunk through the entity factory, fills the chests, then spawns trees and
 * breakables in timed batches before invoking its callback.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using jalbevik.creatures;
using jalbevik.creatures.lifeblock;
using BeardedManStudios.Network;
using System.Linq;
using System.Collections;

using ItemData = jalbevik.creatures.items.InventoryItem;

namespace jalbevik.creatures.entity {

	public class ChunkController : NetworkedMonoBehavior, ICreature, IEntity {

		/// <summary>
		/// Hides the inherited transform property with a reference cached in Awake; the explicit
		/// interface properties below still return base.transform.
		/// </summary>
		[System.NonSerialized]
		public new Transform transform;
		
		/// <summary>
		/// Seconds waited between spawn batches in LoadObjectsOverTimeRoutine.
		/// </summary>
		const float LOAD_DELAY = 0.1f;

		Creature creature;
		/// <summary>
		/// Keys come from treeCount and breakableCount at creation time; removals leave gaps, so
		/// the keys need not run from zero without holes.
		/// </summary>
		Dictionary<int, Creature> trees = new Dictionary<int, Creature>();
		Dictionary<int, BreakableEntityController> breakables = new Dictionary<int, BreakableEntityController>();
		public List<LifeblockController> LifeblockControllers = new List<LifeblockController>();

		/// <summary>
		/// Next index to hand out, synced so late joiners know how many indices to request; it is
		/// never decreased when an object is removed.
		/// </summary>
		[NetSync]
		public int treeCount = 0;
		[NetSync]
		public int breakableCount = 0;

		protected void Awake() {
			transform = GetComponent<Transform>();
			creature = GetComponentInChildren<Creature>();
			// Setup runs before any network data arrives, because LoadCreatureData and
			// BuildCreature later act on this creature.
			creature.Setup();
			name = "GlobalStructure";
			Vector3 pos = transform.position;
			// The section always sits at height zero, whatever height it was spawned at.
			pos.y = 0f;
			transform.position = pos;
			
			App.ChunkManager.entities.Add(this);
		}

		protected override void NetworkInitialized() {
			base.NetworkInitialized();
			// Only non-owners fetch state; the wait is needed because each request carries the
			// local player's NetworkedId as the reply address.
			if (!IsOwner) {
				StartCoroutine(UnityUtils.WaitForLocalPlayerToInstantiate(delegate {
					// network data
					App.GlobalRPC.RequestCreatureData(App.LocalPlayer.NetworkedId, NetworkedId);
					// tree data
					for (var i=0; i<treeCount; i++) {
						// One request per index from 0 to treeCount-1; indices already removed get
						// no reply, since GetTreeData checks ContainsKey.
						RPC("GetTreeData", NetworkReceivers.Server, i, App.LocalPlayer.NetworkedId);
					}
					// breakable
					for (var i=0; i<breakableCount; i++) {
						RPC("GetBreakableData", NetworkReceivers.Server, i, App.LocalPlayer.NetworkedId);
					}
				}));

				// Non-owners register under the scene split at this position; the owner is not
				// added here.
				SceneSplit scene = App.ChunkManager.ModelStreamer.GetSceneAtPosition(transform.position);
				App.ChunkManager.chunkControllers.Add(scene, this);
			}
		}

		public void LoadCreatureData(CreatureNetworkData data, bool buildInstantly) {
			creature.BuildCreature(data, buildInstantly);
		}

		public bool AllowEdit {get{return false;} }
		public IEntity Entity {get{return this;} }
		public Creature Creature {get {return creature; } }

		public float Health {get{return float.MaxValue;}}
		public void TakeDamage(IEntity aggressor, float damage, bool fall = false) {}

		public string EmpathicHash {get{return "ChunkEntity";}}
		public string BroadEmpathicHash {get{return "ChunkEntity";}}
		public EntityType EntityType{get{return EntityType.Structure;}}
		public int AttackRating {get{return 0;}}
		public float CuriosityRating {get{return 1f;} }
		public Vector3 Velocity {get { return Vector3.zero; } }
		public NetworkedMonoBehavior NetworkedObject {get {return this; } }
		public string Name {get{return gameObject.name;}}

		public class ChunkTreeData {

			public LifeBlockModel treeModel;
			public Vector3 treePosition;
			public Quaternion treeRotation;

			public ChunkTreeData(LifeBlockModel treeModel, Vector3 treePosition, Quaternion treeRotation) {
				this.treeModel = treeModel;
				this.treePosition = treePosition;
				this.treeRotation = treeRotation;
			}
		}

		public class ChunkBreakableData {

			public int breakableId;
			public int varationId;
			public Vector3 position;
			public Quaternion rotation;
			
			public ChunkBreakableData(Vector3 position, Quaternion rotation, int breakableId, int varationId) {
				this.breakableId = breakableId;
				this.varationId = varationId;
				this.position = position;
				this.rotation = rotation;
			}
		}

		public class ChestData {
			public int lifeblockIndex;
			public ItemData[] items;

			public ChestData(int index, ItemData[] items) {
				this.lifeblockIndex = index;
				this.items = items;
			}
		}

		public void CreateTree(LifeBlockModel model, bool buildInstantly, Vector3 position, Quaternion rotation, TextAsset modelData = null) {
			var treeData = new CreatureNetworkData(Creature.LifeBlockSize.BIG, model);
			// Post-increment: the first tree goes out with index 0 and leaves treeCount at 1; the
			// model is sent at the BIG lifeblock size.
			RPC("SetupTree", CreatureNetworkData.Serialize(treeData), position, rotation, buildInstantly, treeCount++);
		}

		[BRPC]
		void SetupTree(byte[] data, Vector3 position, Quaternion rotation, bool buildInstantly, int index) {
			// A repeated index is logged and ignored, so the first tree built under it stays.
			if (trees.ContainsKey(index)) {
				Debug.LogError("Key " + index + " already exists in trees");
				return;
			}
			// The Creature sits on a child of the prefab root, which is why tree position and
			// rotation are read from transform.parent elsewhere.
			var tree = (GameObject)Instantiate(Resources.Load<GameObject>("Prefabs/Tree"));
			tree.transform.parent = transform;
			tree.transform.position = position;
			tree.transform.rotation = rotation;
			Creature creature = tree.GetComponentInChildren<Creature>();
			creature.Setup();
			// TreeCreated runs when the built creature reports a change, marking it as a
			// structure.
			creature.OnCreatureChanged += TreeCreated;
			creature.treeIndex = index;
			var creatureData = CreatureNetworkData.Deserialize(data);
			creature.BuildCreature(creatureData, buildInstantly);
			creature.SetNonUpdateable();

			trees.Add (index, creature);
		}

		void TreeCreated(Creature tree) {
			tree.AttachManager.IsStructure = true;
			tree.SelfUpdate(Vector3.zero, 0f, false, Creature.LimbAnimationState.angry);
		}

		[BRPC]
		void GetTreeData(int index, ulong senderId) {
			var player = NetworkedMonoBehavior.Locate(senderId);
			if (player != null && trees.ContainsKey(index)) {
				var tree = trees[index];
				if (tree != null) {
					// Replies only to the requesting player, with buildInstantly true, so the late
					// joiner gets the finished tree and current transform.
					AuthoritativeRPC("SetupTree", OwningNetWorker, player.OwningPlayer, false, tree.ModelData, tree.transform.parent.position, tree.transform.parent.rotation, true, index);
				}
			}
		}

		public Creature GetTree(int index) {
			if (trees.ContainsKey(index)) {
				return trees[index];
			}
			return null;
		}

		public void AllBlocksRemoved(Creature creature) {
			// A treeIndex of -1 marks a creature that is not one of this section's trees; a tree
			// is destroyed, root object included, only once its block list is empty.
			if (creature.treeIndex != -1) {
				if (creature.blocks.Count == 0) {
					Destroy(creature.transform.parent.gameObject);
					trees.Remove(creature.treeIndex);
				}
			}
		}

		public void CreateBreakable(Vector3 position, Quaternion rotation, int breakableEntityId, int varationIndex = -1) {
			if (varationIndex == -1) {
				// A variation is picked here on the caller and then broadcast, so all peers use
				// the same one; with three prefab names the integer Range gives 0, 1 or 2.
				varationIndex = UnityEngine.Random.Range(0, App.GameData.breakableObjects[breakableEntityId].prefabNames.Length);
			}

			RPC("SetupBreakable", position, rotation, breakableEntityId, varationIndex, breakableCount++);
		}

		[BRPC]
		void SetupBreakable(Vector3 position, Quaternion rotation, int breakableId, int varationId, int index) {
			if (breakables.ContainsKey(index)) {
				Debug.LogError("Key " + index + " already exists in breakables");
				return;
			}
			var gameObject = (GameObject)Instantiate(Resources.Load<GameObject>("Prefabs/BreakableEntity"));
			gameObject.transform.parent = transform;
			gameObject.transform.position = position;
			gameObject.transform.rotation = rotation;
			var breakable = gameObject.GetComponentInChildren<BreakableEntityController>();
			breakable.InitEntity(breakableId, varationId, this, index);
			breakables.Add(index, breakable);
		}

		public BreakableEntityController GetBreakableEntity(int index) {
			if (breakables.ContainsKey(index)) {
				return breakables[index];
			}
			return null;
		}

		public void RemoveBreakable(int index) {
			RPC("RPCRemoveBreakable", index);
		}

		[BRPC]
		void RPCRemoveBreakable(int index) {
			var breakable = GetBreakableEntity(index);
			if (breakable != null) {
				Destroy(GetBreakableEntity(index).gameObject);
				breakables.Remove(index);
			}
		}

		[BRPC]
		void GetBreakableData(int index, ulong senderId) {
			var player = NetworkedMonoBehavior.Locate(senderId);
			if (player != null && breakables.ContainsKey(index)) {
				// Replies to the requester only, with the live transform, entity id and variation,
				// under the same index.
				AuthoritativeRPC("SetupBreakable", OwningNetWorker, player.OwningPlayer, false, breakables[index].transform.position, breakables[index].transform.rotation, breakables[index].data.id, breakables[index].varationIndex, index);
			}
		}

		/// <summary>
		/// Tree and breakable indices are not written; entries follow dictionary key order, and on
		/// load they get fresh indices from the counters.
		/// </summary>
		public void WriteData(System.IO.BinaryWriter writer) {
			Serialization.WriteTransform(transform, writer);
			LifeBlockModel.WriteData(creature.rootBlock.Model, writer);
			// Each controller writes its own record; ReadData expects each to be an Int32
			// lifeblock index followed by inventory data.
			writer.Write(LifeblockControllers.Count);
			for (int i = 0; i < LifeblockControllers.Count; i++) {
				LifeblockControllers[i].WriteData(writer);
			}
			int[] treeKeys = new int[trees.Keys.Count];
			trees.Keys.CopyTo(treeKeys, 0);
			writer.Write(treeKeys.Length);
			for (int i=0; i<treeKeys.Length; i++) {
				LifeBlockModel.WriteData(trees[treeKeys[i]].rootBlock.Model, writer);
				Serialization.WriteVector3(trees[treeKeys[i]].transform.parent.position, writer);
				Serialization.WriteQuaternion(trees[treeKeys[i]].transform.parent.rotation, writer);
			}
			int[] breakableKeys = new int[breakables.Keys.Count];
			breakables.Keys.CopyTo(breakableKeys, 0);
			writer.Write(breakableKeys.Length);
			for (int i=0; i<breakableKeys.Length; i++) {
				Serialization.WriteVector3(breakables[breakableKeys[i]].transform.position, writer);
				Serialization.WriteQuaternion(breakables[breakableKeys[i]].transform.rotation, writer);
				writer.Write(breakables[breakableKeys[i]].data.id);
				writer.Write(breakables[breakableKeys[i]].varationIndex);
			}
		}

		/// <summary>
		/// Fields must be read in exactly the order WriteData wrote them; all reading finishes
		/// before InstantiateChunk, and the callback fires only later, after the spawning coroutine
		/// ends.
		/// </summary>
		public static void ReadData(System.IO.BinaryReader reader, Action<ChunkController> callback) {
			Vector3 position = Serialization.ReadVector3(reader);
			Quaternion rotation = Serialization.ReadQuaternion(reader);
			LifeBlockModel blockModel = LifeBlockModel.ReadData(reader);
			int length = reader.ReadInt32();
			List<ChestData> chestData = new List<ChestData>();
			for (int i = 0; i < length; i++) {
				chestData.Add(new ChestData(reader.ReadInt32(), jalbevik.creatures.items.Inventory.ReadData(reader).ToArray()));
			}
			int treeCount = reader.ReadInt32();

			List<ChunkTreeData> chunkTreeData = new List<ChunkTreeData>(treeCount);
			for (int i=0; i<treeCount; i++) {
				LifeBlockModel treeModel = LifeBlockModel.ReadData(reader);
				Vector3 treePosition = Serialization.ReadVector3(reader);
				Quaternion treeRotation = Serialization.ReadQuaternion(reader);
				chunkTreeData.Add(new ChunkTreeData(treeModel, treePosition, treeRotation));
			}

			int breakableCount = reader.ReadInt32();
			List<ChunkBreakableData> chunkBreakableData = new List<ChunkBreakableData>(breakableCount);
			for (int i=0; i<breakableCount; i++) {
				Vector3 breakablePosition = Serialization.ReadVector3(reader);
				Quaternion breakableRotation = Serialization.ReadQuaternion(reader);
				int breakableId = reader.ReadInt32();
				int breakableVariation = reader.ReadInt32();
				chunkBreakableData.Add(new ChunkBreakableData(breakablePosition, breakableRotation, breakableId, breakableVariation));
			}

			App.EntityFactory.InstantiateChunk(blockModel, position, rotation, delegate (ChunkController ctrl) {
				ctrl.LoadObjectsOverTime(chunkTreeData, chunkBreakableData, chestData, callback);
			});
		}

		/// <summary>
		/// Each chest entry is matched to a controller by model index; an entry with no match is
		/// skipped, and a match is assumed to have a ChestInteraction helper.
		/// </summary>
		public void LoadObjectsOverTime(List<ChunkTreeData> chunkTreeData, List<ChunkBreakableData> chunkBreakableData, List<ChestData> chestData, Action<ChunkController> callback) {
			for (int i=0; i<chestData.Count; i++) {
	    		var lifeblockIndex = chestData[i].lifeblockIndex;
	    		ItemData[] items = chestData[i].items;
	    		LifeblockController controller = LifeblockControllers.Find(x=>x.lifeblock.Model.index == lifeblockIndex);
	    		if (controller != null) {
	    			((ChestInteraction)controller.lifeblock.helper).SetupInventory (items);
	    		}
	    	}
			// Chests are filled at once, before any tree or breakable spawns.
			StartCoroutine(LoadObjectsOverTimeRoutine(chunkTreeData, chunkBreakableData, callback));
		}

		IEnumerator LoadObjectsOverTimeRoutine(List<ChunkTreeData> chunkTreeData, List<ChunkBreakableData> chunkBreakableData, Action<ChunkController> callback) {

			for (int i=0; i<chunkTreeData.Count; i++) {
				CreateTree(chunkTreeData[i].treeModel, true, chunkTreeData[i].treePosition, chunkTreeData[i].treeRotation);
				// Pauses after items 0, 3, 6 and so on; seven trees give three pauses, about 0.3
				// seconds in total.
				if (i % 3 == 0) {
					yield return new WaitForSeconds(LOAD_DELAY);
				}
			}
			for (int i=0; i<chunkBreakableData.Count; i++) {
				// The saved variation is passed on, so CreateBreakable picks nothing at random
				// here.
				CreateBreakable(chunkBreakableData[i].position, chunkBreakableData[i].rotation, chunkBreakableData[i].breakableId, chunkBreakableData[i].varationId);
				if (i % 3 == 0) {
					yield return new WaitForSeconds(LOAD_DELAY);
				}
			}
			callback(this);
		}

		Transform IEntity.transform {
			get {
				return base.transform;
			}
		}

		GameObject IEntity.gameObject {

			get {
				return base.gameObject;
			}
		}

		Transform ICreature.transform {
			get {
				return base.transform;
			}
		}
		/// <summary>
		/// Undoes the Awake registration in ChunkManager.entities.
		/// </summary>
		void OnDestroy() {
			App.ChunkManager.entities.Remove(this);
		}
	}
}
