/*
 * Marks a point where an entity is spawned, and id selects its entry in the game's entity data. On
 * Start the marker registers itself with the chunk that the model streamer finds at its position.
 * StartGame then moves the spawn point onto the terrain height and, based on the entry's spawn
 * type, places creatures, an egg, a breakable, a structure or an item.
 */
using UnityEngine;
using System;
using jalbevik.creatures;
using jalbevik.creatures.entity;
using jalbevik.creatures.lifeblock;

namespace jalbevik.creatures.entity
{
	public class SpawnEntity : MonoBehaviour
	{
		public int id;

		void Start()
		{
			SceneSplit scene = App.ChunkManager.ModelStreamer.GetSceneAtPosition(transform.position);
			App.ChunkManager.AddSpawnerToChunk(scene, this);
		}

		public void StartGame()
		{
			SceneSplit scene = App.ChunkManager.TerrainStreamer.GetSceneAtPosition(transform.position);
			Terrain terrain = scene.sceneGo.GetComponentInChildren<Terrain>();
			
			Vector3 position = transform.position;
			position.y = terrain.SampleHeight(transform.position);
			
			// This is loaded for every spawn type, but only creature, structure and egg spawns
			// read it.
			TextAsset bundle = Resources.Load("SavedCreatures/" + App.GameData.GetEntityData(id).resourceFile) as TextAsset;
			if(App.GameData.GetEntityData(id).SpawnType == EntityData.Type.Creature)
			{
				SpawnCreature(bundle, position);
			} else if(App.GameData.GetEntityData(id).SpawnType == EntityData.Type.Breakable) {
				SpawnBreakable(App.GameData.GetEntityData(id).breakableObjectId, position);
			} else if(App.GameData.GetEntityData(id).SpawnType == EntityData.Type.Structure) {
				SpawnStructure(bundle, position);
			} else if(App.GameData.GetEntityData(id).SpawnType == EntityData.Type.Item) {
				SpawnItem(App.GameData.GetEntityData(id).itemId, position);
			} else if(App.GameData.GetEntityData(id).SpawnType == EntityData.Type.Egg){
				SpawnEgg(bundle, position);
			}
		}

		void SpawnCreature(TextAsset asset, Vector3 position)
		{
			// Unity's integer Random.Range leaves out its upper bound, so a maxAmountToSpawn of 4
			// gives 1, 2 or 3 creatures.
			int randomCount = UnityEngine.Random.Range(1, App.GameData.GetEntityData(id).maxAmountToSpawn);
			for(int i = 0; i < randomCount; i++)
			{
				LifeBlockModel model = LifeBlockModel.Deserialize(asset.bytes);
				// Each creature is scattered to a point within 5 units of the spawn point in any
				// direction, which includes above or below it.
				App.EntityFactory.AddCreature(model, position + UnityEngine.Random.insideUnitSphere * 5, true, (ctrl) => { return; });
			}

			// Add small chance an egg will spawn also
			if(UnityEngine.Random.value > 0.75f)
				SpawnEgg(asset, position + UnityEngine.Random.insideUnitSphere * 5);
		}

		void SpawnEgg(TextAsset asset, Vector3 position)
		{
			LifeBlockModel model = LifeBlockModel.Deserialize(asset.bytes);
			CreatureClassification classification = new CreatureClassification();
			classification.BuildClassification(model);
			
			App.EntityFactory.InstantiateEgg(position, transform.rotation, model, classification.SpeciesHash, (EggEntity ctrl) => { return; });
		}

		void SpawnBreakable(int id, Vector3 position)
		{
			// The ray starts 100 units above the marker, points straight down and hits layer 16
			// only; the hit point and the surface normal then place the object.
			Ray ray = new Ray(transform.position + Vector3.up * 100.0f, Vector3.down);
			RaycastHit info;
			Physics.Raycast(ray, out info, Mathf.Infinity, 1 << 16);

			Quaternion rotation = Quaternion.FromToRotation(transform.up, info.normal);

			// The chunk is chosen from the terrain-sampled position, while the breakable is placed
			// at the ray's hit point.
			SceneSplit scene = App.ChunkManager.ModelStreamer.GetSceneAtPosition(position);
			ChunkController controller = App.ChunkManager.ChunkControllerForChunk(scene);
			controller.CreateBreakable(info.point, rotation, id, -1);
		}

		void SpawnStructure(TextAsset asset, Vector3 position)
		{
			LifeBlockModel model = LifeBlockModel.Deserialize(asset.bytes);
			
			SceneSplit scene = App.ChunkManager.ModelStreamer.GetSceneAtPosition(position);
			ChunkController controller = App.ChunkManager.ChunkControllerForChunk(scene);
			
			// Integer Random.Range adds a tilt of -10 to 9 whole degrees on each axis to the
			// marker's rotation.
			controller.CreateTree(model, true, position, transform.rotation * Quaternion.Euler(UnityEngine.Random.Range(-10, 10), UnityEngine.Random.Range(-10, 10), UnityEngine.Random.Range(-10, 10)), asset);
		}

		void SpawnItem(int id, Vector3 position)
		{
			Ray ray = new Ray(transform.position + Vector3.up * 100.0f, Vector3.down);
			RaycastHit info;
			Physics.Raycast(ray, out info, Mathf.Infinity, 1 << 16);

			// The item goes one unit above the ray's hit point with a random rotation, and the
			// completion callback calls Drop on it.
			App.EntityFactory.InstantiateItem(id, info.point + Vector3.up, UnityEngine.Random.rotation, null, null, -1, -1, (ItemEntity itemEntity) => { itemEntity.Drop(); });
		}
		
		public void OnDrawGizmos()
		{
			Gizmos.DrawSphere(transform.position, 1.0f);
		}
	}
}
