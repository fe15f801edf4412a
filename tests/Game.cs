/*
 * Gives every test its start-up, input and waiting helpers. A log hook collects errors and
 * exceptions. Boot resets networking, the engine loop, the save folder and the app state, then
 * opens the start scenes. Do, Click and Until advance the engine in fixed 1/60 s steps. Tests call
 * Boot or NewGame first, since the other helpers expect the scenes it opens.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BeardedManStudios.Network;
using jalbevik.creatures;
using jalbevik.creatures.client.ui;
using UnityEngine;

namespace Tests
{
	// Opens the game through the start's own scene setup and drives it with the typed commands.
	public static class Game
	{
		public const string Canvas = "App/GameCanvas(Clone)/";
		/// <summary>
		/// Filled by the log hook below and cleared on each Boot; tests assert it is empty or
		/// compare counts taken after starting.
		/// </summary>
		public static readonly List<string> Errors = new List<string>();

		static Game()
		{
			Application.logMessageReceived += (message, stack, type) => {
				// Keeps exceptions and errors with their stack, except errors whose message starts
				// with the Steamworks.NET prefix.
				if (type == LogType.Exception || (type == LogType.Error && !message.StartsWith("[Steamworks.NET]")))
					lock (Errors) Errors.Add(message + "\n" + stack);
			};
		}

		public static void Boot()
		{
			Networking.Disconnect();
			EngineLoop.Reset();
			// A new folder under the temp path on every boot, so saves from earlier tests never
			// appear in the load list; SaveAndReload depends on finding only one save.
			Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "creatures-tests", Guid.NewGuid().ToString("N"));
			Errors.Clear();
			App.CurrentState = App.AppStateType.Unset;
			Start.Scenes.Open();
			// The game is ready once the UI exists and shows the main menu, within 30 seconds.
			Until(() => App.UI != null && App.UI.ActiveWindow == GameUI.Window.MainMenu, 30f);
		}

		public static bool Shown(string window)
		{
			GameObject go = GameObject.Find(Canvas + window);
			// A missing object and an object under an inactive parent both count as not shown.
			return go != null && go.activeInHierarchy;
		}

		public static void Do(string command, float seconds = 0.5f)
		{
			Commands.Execute(command);
			EngineLoop.RunSeconds(seconds);
		}

		public static void Click(string path, float seconds = 0.5f) { Do("click " + Canvas + path, seconds); }

		// the typed path of an object: a name that repeats among its active siblings takes its index, "Name[N]"
		public static string PathOf(Transform t)
		{
			if (t.parent == null) return t.name;
			int n = 0, index = 0;
			// Only active siblings with the same name count; a second active Button under Menu
			// gives Menu/Button[1], and a unique name gets no index.
			foreach (Transform c in t.parent)
				if (c.gameObject.activeSelf && c.name == t.name) { if (c == t) index = n; n++; }
			return PathOf(t.parent) + "/" + t.name + (n > 1 ? "[" + index + "]" : "");
		}

		public static void Click(Component c, float seconds = 0.1f) { Do("click " + PathOf(c.transform), seconds); }

		public static void Until(Func<bool> condition, float seconds)
		{
			// The condition is checked before each 1/60 s step, and time is counted in simulated
			// seconds, so 2 seconds allow about 120 steps before the TimeoutException, which
			// carries the errors logged so far.
			for (float t = 0f; !condition(); t += 1f / 60f)
			{
				if (t > seconds) throw new TimeoutException("condition not met in " + seconds + " s; errors:\n" + string.Join("\n", Errors));
				EngineLoop.Step(1f / 60f);
			}
		}

		public static void NewGame(string mode)
		{
			Boot();
			Click("MainMenu/NewGameButton");
			Click("NewGameMenu/" + mode + "Button");
			Click("NewGameMenu/StartButton");
			// Allows up to 60 seconds for the player and HUD to appear, then one more second to
			// settle.
			Until(() => App.LocalPlayer != null && Shown("InGameHUD"), 60f);
			EngineLoop.RunSeconds(1f);
		}
	}
}
