// Stands in for Forge Networking (a small working replacement): MainThreadManager, which runs work on the frame loop.
// It lives on a DontDestroyOnLoad GameObject (the engine stand-in has no hideFlags to hide it). Each frame it pumps the sockets (network messages are received
// on background threads and handled here), runs the queued actions and drives the networked behaviours' owner updates.
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace BeardedManStudios.Network.Unity
{
	public class MainThreadManager : MonoBehaviour
	{
		static MainThreadManager instance;
		static readonly Queue<Action> queue = new Queue<Action>();

		public static void Create()
		{
			if (instance != null) return;
			if ((object)instance != null) lock (queue) queue.Clear();   // the engine was reset: drop the old frame loop's work
			GameObject go = new GameObject("MainThreadManager");
			DontDestroyOnLoad(go);
			instance = go.AddComponent<MainThreadManager>();
		}

		/// <summary>Queues the action for the next frame; safe from any thread.</summary>
		public static void Run(Action action)
		{
			lock (queue) queue.Enqueue(action);
		}

		void Update()
		{
			Networking.Pump();
			RunQueued();
			Tick(0);
		}

		/// <summary>Runs the queued actions; the sockets also call it after each message, so work queued while handling
		/// one runs before the next message is handled, in arrival order.</summary>
		internal static void RunQueued()
		{
			while (true)
			{
				Action a;
				lock (queue)
				{
					if (queue.Count == 0) break;
					a = queue.Dequeue();
				}
				try { a(); }
				catch (Exception e) { Debug.LogException(e); }
			}
		}

		void FixedUpdate() { Tick(1); }
		void LateUpdate() { Tick(2); }

		static void Tick(int phase)
		{
			foreach (SimpleNetworkedMonoBehavior s in Object.FindObjectsOfType<SimpleNetworkedMonoBehavior>()) s.Tick(phase);
		}
	}
}
