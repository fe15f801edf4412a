/*
 * Provides one persistent MonoBehaviour whose Unity update callbacks forward to delegate fields,
 * so plain classes can subscribe to frame ticks and run coroutines through it. Create finds or
 * makes the single instance, and RunCoroutine needs Create to have run first.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace jalbevik.creatures
{
	/// <summary>
	/// A global, persisting, game loop for all to share
	/// </summary>
	public class GameLoop : MonoBehaviour
	{
		public delegate void OnFixedUpdate();
		public delegate void OnUpdate();
		public delegate void OnLateUpdate();

		public OnFixedUpdate FixedTick;
		public OnUpdate Tick;
		public OnLateUpdate LateTick;

		private static GameLoop instance;

		/// <summary>
		/// Looks for an existing loop in the scene before creating a new object, so repeated calls
		/// return the same instance.
		/// </summary>
		public static GameLoop Create()
		{
			// Add the game loop - a MonoBehaviour for convenience sake...
			if (instance == null)
			{
				// Find it
				instance = (GameLoop)GameObject.FindObjectOfType(typeof(GameLoop));
				
				// If we don't find it, create it
				if (instance == null)
				{
					GameObject go = new GameObject();
					go.AddComponent<GameLoop>();
					go.name = "Game Loop";
					
					instance = (GameLoop)GameObject.FindObjectOfType(typeof(GameLoop));
				}
			}

			return instance;
		}

		public void StartCoroutine()
		{
		}
	
		void FixedUpdate()
		{
			// The null check is needed because a delegate with no subscribers is null.
			if (FixedTick != null)
			{
				FixedTick();
			}
		}
		
		/// <summary>
		/// Update
		/// </summary>
		void Update()
		{
			if (Tick != null)
			{
				Tick();
			}
		}

		/// <summary>
		/// LateUpdate
		/// </summary>
		void LateUpdate()
		{
			if (LateTick != null)
			{
				LateTick();
			}
		}

		public static void RunCoroutine(IEnumerator routine)
		{
			instance.StartCoroutine(routine);
		}
	}
}
