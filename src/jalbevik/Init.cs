/*
 * Starts an analytics session, then loads the Game scene asynchronously behind a fade, shows
 * progress on a slider, and destroys its own object when done.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using UnityEngine.SceneManagement;
using jalbevik;

namespace jalbevik
{
	public class Init : MonoBehaviour
	{
		public Slider progressSlider;
		public Text messageText;

		void Start()
		{
			Analytics.Init();
			Analytics.StartNewSession ();

			Analytics.Track("loadingSceneStarted");
			Analytics.ForceUpload();

			StartCoroutine(Load());
		}

		private IEnumerator Load()
		{
			AutoFade.FadeIn(1, Color.black);
			yield return new WaitForSeconds (1);

			// Load the game scene in the background and report its progress
			DontDestroyOnLoad(this.gameObject);
			AsyncOperation async = SceneManager.LoadSceneAsync("Game");
			// The slider follows progress only up to 0.9. From there a fixed value and a message
			// cover the rest of the wait until isDone.
			while (async.progress < 0.9f)
			{
				progressSlider.value = async.progress;
				yield return null;
			}

			progressSlider.value = 0.9f;

			messageText.text = "Looks stuck?  We know.  Give it 3 to 5 minutes. We're working on it.";

			// Wait for the level to load
			while(!async.isDone)
			{
				yield return null;
			}

			if (progressSlider != null)
				progressSlider.value = 1;

			AutoFade.FadeInOut (1f, 1, Color.black);
			yield return new WaitForSeconds (1);

			// Destroy this object since its job is complete
			Destroy(this.gameObject);
		}
	}
}
