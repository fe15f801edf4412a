/*
 * Opens the start scene, expects an "Init" object after one 60 Hz frame, and after four simulated
 * seconds expects the "Game" scene to be active and "Init" to be gone.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	public class InitSceneTests
	{
		[Fact]
		public void LoadingSceneLoadsGameAndRemovesItself()
		{
			EngineLoop.Reset();
			Start.Scenes.Open();
			EngineLoop.Step(1f / 60f);
			Assert.NotNull(GameObject.Find("Init"));

			EngineLoop.RunSeconds(4f);

			Assert.Equal("Game", SceneManager.GetActiveScene().name);
			Assert.Null(GameObject.Find("Init"));
		}
	}
}
