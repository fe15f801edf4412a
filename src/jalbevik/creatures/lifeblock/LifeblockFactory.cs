/*
 * Builds the lifeblock registry from a JSON resource at startup and hands out pooled GameObjects
 * for it. The constructor creates the two shared generic pools and parses every record into name,
 * hash-id and item-id maps. It then creates or assigns a pool for each record, and later lookups
 * resolve names through those maps. GetLifeblock takes an instance from the pool, reshapes generic
 * instances from a stored template prefab and binds the model, and ReturnLifeblock undoes those
 * steps before handing the object back.
 */
using jalbevik.creatures.entity;
using System;
using System.Collections.Generic;
using UnityEngine;
using WyrmTale;

namespace jalbevik.creatures.lifeblock
{
	public class LifeblockFactory
	{
		/// <summary>
		/// Records keyed by their JSON key; the id and item maps below store keys into this one, so
		/// every lookup ends here.
		/// </summary>
		private Dictionary<string, LifeBlockData> lifeblocks;
		private Dictionary<int, string> lifeblockIDs;
		private Dictionary<int, string> itemBlockLookup;

		/// <summary>
		/// Template prefabs for generic blocks, one dictionary per BlockId at index BlockId - 1 (so
		/// only BlockId 1 and 2), keyed by HashId.
		/// </summary>
		private Dictionary<int, GameObject>[] genericLBReference;

		public static string LIFEBLOCKS_PATH = "Data/lifeblocks";
		public static string GENERIC_LB_PATH = "Prefabs/GenericLB/";

		public static int HeartID;
		public static int StructurePlaneID;
		public static int FenceID;

		public LifeblockFactory()
		{
			lifeblocks = new Dictionary<string, LifeBlockData>();
			lifeblockIDs = new Dictionary<int, string>();
			itemBlockLookup = new Dictionary<int, string>();

			// Generic plants and fruits share these two large pools; records with a nonzero
			// BlockId draw from them instead of owning a pool.
			GameObject plant = Resources.Load<GameObject>(GENERIC_LB_PATH + "GenericPlant");
			App.Pool.CreatePoolFromPrefab("Generic1", plant, 3000);

			plant = Resources.Load<GameObject>(GENERIC_LB_PATH + "GenericFruit");
			App.Pool.CreatePoolFromPrefab("Generic2", plant, 5000);



			// Must exist before LoadLifeBlockData runs, because that method fills it.
			genericLBReference = new Dictionary<int, GameObject>[2];
			for (int i = 0; i < genericLBReference.Length; i++)
			{
				genericLBReference[i] = new Dictionary<int, GameObject>();
			}
			Debug.Log("Created Reference Dictionary Array: " + genericLBReference.Length);

			// Order matters: the item lookup iterates the loaded records, and the Heart and
			// StructurePlane ids below need them too; a missing name throws from the dictionary
			// indexer.
			LoadLifeBlockData();
			CreateItemLookup();

            FenceID = 113;

			HeartID = GetLifeBlockDataByName("Heart").HashId;
			StructurePlaneID = GetLifeBlockDataByName("StructurePlane").HashId;
		}

		/// <summary>
		/// Returns the nested lifeblocks object only when the resource's meta field reads
		/// lifeblocks; otherwise it logs an error and returns null.
		/// </summary>
		public static JSON LifeblocksDictionary()
		{
			TextAsset jsonText = (TextAsset)Resources.Load(LIFEBLOCKS_PATH);
			if (jsonText == null)
			{
				Debug.LogError("Could not load lifeblocks data");
				return null;
			}
			JSON json = new JSON();
			json.serialized = jsonText.text;

			string meta = json.ToString("meta");
			if (meta != "lifeblocks")
			{
				Debug.LogError("Lifeblocks data is not the right format: " + LIFEBLOCKS_PATH);
				return null;
			}
			return json.ToJSON("lifeblocks");
		}

		private void LoadLifeBlockData()
		{
			JSON lifeblocks = LifeblocksDictionary();

			foreach (string key in lifeblocks.fields.Keys)
			{
				JSON data = lifeblocks.ToJSON(key);
				LifeBlockData lifeblock = LifeBlockData.ParseRecord(data);

				// Added by name before the duplicate check, so a record whose HashId repeats stays
				// reachable by name while id lookups keep the first record.
				this.lifeblocks.Add(key, lifeblock);

				if (lifeblockIDs.ContainsKey(lifeblock.HashId))
				{
					Debug.LogError(string.Format("Tried to add lifeblock with the same hashID: {0}", lifeblock.HashId));
					continue;
				}
				lifeblockIDs.Add(lifeblock.HashId, key);

				// The record was just registered, so this resolves to its own Source resource
				// path.
				GameObject lbObj = Resources.Load<GameObject>(GetLifeBlockDataById(lifeblock.HashId).Source);
				// BlockId 0 means the block owns a pool of its own prefab, sized 100, or 1000 when
				// KingdomHash is 2.
				if (lifeblock.BlockId == 0)
				{
					if (lbObj.GetComponent<LifeBlock>() == null)
					{
						LifeBlock.InitializeBlock(lbObj);
					}

					int size = 100;
					if (lifeblock.KingdomHash == 2)
					{
						size = 1000;
					}
					App.Pool.CreatePoolFromPrefab("LB" + lifeblock.HashId, lbObj, size);
				}
				else
				{
					// Generic blocks get no pool of their own; the loaded prefab is kept only as
					// the template that SetupGenericBlock copies from.
					App.Pool.AssignGenericPool("LB" + lifeblock.HashId, lifeblock.BlockId);
					genericLBReference[lifeblock.BlockId - 1].Add(lifeblock.HashId, lbObj);
				}
			}
		}

		private void CreateItemLookup()
		{
			foreach (string key in lifeblocks.Keys)
			{
				LifeBlockData lifeblock = lifeblocks[key];
				// ItemId 0 means no item; when an ItemId repeats, the first record seen keeps the
				// mapping.
				if (lifeblock.ItemId == 0)
				{
					continue;
				}
				if (itemBlockLookup.ContainsKey(lifeblock.ItemId))
				{
					Debug.LogError("Item id " + lifeblock.ItemId + " for life block " + key + " already associated with another lifeblock");
					continue;
				}
				itemBlockLookup.Add(lifeblock.ItemId, key);
			}
		}

		/// <summary>
		/// Turns a pooled generic instance into the given block by copying transform, mesh,
		/// materials and collider from the stored template; blockId picks both the template set and
		/// the extra data copied.
		/// </summary>
		public GameObject SetupGenericBlock(GameObject go, int hashId, int blockId)
		{
			LifeBlock lifeblock = genericLBReference[blockId - 1][hashId].GetComponent<LifeBlock>();

			LifeBlock goBlock = go.GetComponent<LifeBlock>();
			if (goBlock == null || lifeblock == null)
			{
				Debug.Log("Null Block: " + hashId + " : " + blockId + " : " + go.name);
			}
			goBlock.transform.localPosition = lifeblock.transform.localPosition;
			goBlock.transform.localRotation = lifeblock.transform.localRotation;

			switch (blockId)
			{
				case 1:
					if (lifeblock.body != null)
					{
						if (lifeblock.body.GetComponent<MeshFilter>() == null)
						{
							Debug.Log("Missing MeshFilter: " + lifeblock.gameObject.name);
						}
						goBlock.body.GetComponent<MeshFilter>().mesh = lifeblock.body.GetComponent<MeshFilter>().sharedMesh;
						goBlock.body.GetComponent<MeshRenderer>().materials = lifeblock.body.GetComponent<MeshRenderer>().sharedMaterials;
						goBlock.body.GetComponent<BoxCollider>().size = lifeblock.body.GetComponent<BoxCollider>().size;
						goBlock.body.GetComponent<BoxCollider>().center = lifeblock.body.GetComponent<BoxCollider>().center;
						goBlock.body.transform.localPosition = lifeblock.body.transform.localPosition;
						goBlock.body.transform.localRotation = lifeblock.body.transform.localRotation;

						// Per-damage-level meshes are copied slot by slot, so the instance's
						// arrays must be at least as long as the template's.
						if (lifeblock.body.GetComponent<LifeBlockMeshHelper>() != null)
						{
							for (int j = 0; j < lifeblock.body.GetComponent<LifeBlockMeshHelper>().meshes.Length; j++)
							{
								goBlock.body.GetComponent<LifeBlockMeshHelper>().meshes[j] = lifeblock.body.GetComponent<LifeBlockMeshHelper>().meshes[j];
								goBlock.body.GetComponent<LifeBlockMeshHelper>().damageLevels[j] = lifeblock.body.GetComponent<LifeBlockMeshHelper>().damageLevels[j];
							}
						}
					}

					if (lifeblock.lod != null)
					{

						goBlock.lod.GetComponent<MeshFilter>().mesh = lifeblock.lod.GetComponent<MeshFilter>().sharedMesh;
						goBlock.lod.GetComponent<MeshRenderer>().materials = lifeblock.lod.GetComponent<MeshRenderer>().sharedMaterials;
					}

					break;

				case 2:
					if (lifeblock.body != null)
					{
						goBlock.body.GetComponent<MeshFilter>().mesh = lifeblock.body.GetComponent<MeshFilter>().sharedMesh;
						goBlock.body.GetComponent<MeshRenderer>().materials = lifeblock.body.GetComponent<MeshRenderer>().sharedMaterials;
						goBlock.body.GetComponent<BoxCollider>().size = lifeblock.body.GetComponent<BoxCollider>().size;
						goBlock.body.GetComponent<BoxCollider>().center = lifeblock.body.GetComponent<BoxCollider>().center;
						goBlock.body.transform.localPosition = lifeblock.body.transform.localPosition;
						goBlock.body.transform.localRotation = lifeblock.body.transform.localRotation;
					}

					// Fruit blocks also take over the item id the template yields.
					goBlock.GetComponent<FruitInteraction>().itemId = lifeblock.GetComponent<FruitInteraction>().itemId;
					break;
			}

			return go;
		}

		public LifeBlock GetLifeblock(LifeBlockModel model)
		{
			// Pool keys use the same LB prefix as when the pools were created or assigned; the
			// local transform is reset because pooled objects may keep a previous placement.
			GameObject go = App.Pool.GetPrefab("LB" + model.Data.HashId);
			go.transform.localRotation = Quaternion.identity;
			go.transform.localPosition = Vector3.zero;

			if (model.Data.BlockId > 0)
			{
				go = SetupGenericBlock(go, model.Data.HashId, model.Data.BlockId);
			}

			LifeBlock lb = LifeBlock.Setup(go, model);
			return lb;
		}

		public void ReturnLifeblock(LifeBlock lb)
		{
			// Detach and UnSetup run before the object goes back to the pool, so it is reused
			// without its old attachment or model.
			lb.Attachable.Detach();
			LifeBlock.UnSetup(lb);
			App.Pool.ReturnPrefab(lb.gameObject);
		}

		public LifeBlockData GetLifeBlockDataByName(string name)
		{
			return lifeblocks[name];
		}

		public LifeBlockData GetLifeBlockDataById(int id)
		{
			if (!lifeblockIDs.ContainsKey(id))
			{
				Debug.LogError("Missing lifeblock, hashID: " + id);
				return null;
			}
			string lbName = lifeblockIDs[id];
			return GetLifeBlockDataByName(lbName);
		}

		public LifeBlockData GetLifeBlockDataAssociatedWithItem(int itemId)
		{
			// Item id 0 means no associated block, and it returns null without logging.
			if (itemId == 0)
			{
				return null;
			}
			if (!itemBlockLookup.ContainsKey(itemId))
			{
				Debug.LogError(itemId + " itemId not found");
				return null;
			}
			string lbName = itemBlockLookup[itemId];
			return GetLifeBlockDataByName(lbName);
		}
	}
}
