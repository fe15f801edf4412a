/*
 * The scenes of the game, built in code where Unity would load them from scene files: "Init" (the
 * loading screen) and "Game". The start and the tests open them through the same setup.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using jalbevik.creatures;
using jalbevik.creatures.entity;
using com.jalbevik.practicalik;
using DarkTonic.MasterAudio;

namespace Start
{
	public static class Scenes
	{
		public static void Register()
		{
			SceneManager.RegisterScene("Init", BuildInit);
			SceneManager.RegisterScene("Game", BuildGame);
		}

		public static void Open()
		{
			Register();
			SceneManager.LoadScene("Init");
		}

		static void BuildInit()
		{
			GameObject canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas));
			Slider slider = new GameObject("ProgressSlider", typeof(RectTransform)).AddComponent<Slider>();
			slider.transform.SetParent(canvas.transform, false);
			Text message = new GameObject("Message", typeof(RectTransform)).AddComponent<Text>();
			message.transform.SetParent(canvas.transform, false);

			GameObject init = new GameObject("Init");
			init.SetActive(false);
			jalbevik.Init component = init.AddComponent<jalbevik.Init>();
			component.progressSlider = slider;
			component.messageText = message;
			init.SetActive(true);
		}

		// What the Game scene holds: App with the sky, the player tracker and the three streamers under it,
		// and the scene objects that nothing creates, the water surface among them.
		static void BuildGame()
		{
			GameObject app = new GameObject("App");
			app.SetActive(false);
			app.AddComponent<App>();
			new GameObject("Sky", typeof(TOD_Sky)).transform.SetParent(app.transform);
			new GameObject("PlayerStateTracker", typeof(PlayerStateTracker)).transform.SetParent(app.transform);
			foreach (string name in new[] { "StreamerTerrain", "StreamerModels", "StreamerAmbient" })
			{
				GameObject holder = new GameObject(name);
				holder.tag = Streamer.STREAMERTAG;
				holder.AddComponent<Streamer>().terrainTiles = name == "StreamerTerrain";
				holder.transform.SetParent(app.transform);
			}

			new GameObject("AttributeManager", typeof(AttributeManager));
			new GameObject("FruitSpawner", typeof(FruitSpawner));
			new GameObject("AMManager", typeof(AMManager));
			new GameObject("MasterAudio", typeof(MasterAudio));
			new GameObject("EventSystem", typeof(EventSystem));
			// the water surface over the terrain streamer's lake region (regions of 100 m): a trigger, so that it stops nobody
			GameObject water = new GameObject("Water");
			water.layer = LayerMask.NameToLayer("Water");
			BoxCollider surface = water.AddComponent<BoxCollider>();
			surface.isTrigger = true;
			surface.size = new Vector3(100f, 10f, 100f);
			water.transform.position = new Vector3((Streamer.LakeX + 0.5f) * 100f, App.WaterLevel - 5f, (Streamer.LakeZ + 0.5f) * 100f);
			SpawnPoints points = new GameObject("SpawnPoints").AddComponent<SpawnPoints>();
			points.spawnTransforms = new[] { SpawnPoint(points, "Spawn", new Vector3(50f, App.WaterLevel + 2f, 50f)) };
			points.creatureSpawnTransforms = new[] { SpawnPoint(points, "CreatureSpawn", new Vector3(56f, App.WaterLevel + 2f, 56f)) };
			app.SetActive(true);
		}

		static Transform SpawnPoint(SpawnPoints points, string name, Vector3 position)
		{
			Transform point = new GameObject(name).transform;
			point.SetParent(points.transform);
			point.position = position;
			return point;
		}
	}
}
