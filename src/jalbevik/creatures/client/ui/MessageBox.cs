/*
 * Message window for short notices: Toast activates it, sets the text, shows it and starts a
 * coroutine that dismisses it after a delay in seconds. SetMessage can instead reveal the text one
 * character per frame.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;


namespace jalbevik.creatures.client.ui
{
	public class MessageBox : UIWindow
	{
		public Text messageTextBox;

		IEnumerator HideAfterDelayRoutine;

		protected void Awake()
		{
			base.Awake();
		}

		public void SetMessage(string text, bool animated = false)
		{
			if(animated) StartCoroutine(Animated(text));
			else messageTextBox.text = text; 
		}

		IEnumerator Animated(string text)
		{
			string buffer = string.Empty;

			foreach (var character in text)
			{
				buffer+=character;
				messageTextBox.text = buffer;

				// One character is added per frame, so a 30-character message takes 30 frames to
				// appear.
				yield return null;
			}
		}

		public void Toast(string text, float time)
		{
			gameObject.SetActive(true);
			SetMessage(text);
			Show(animated:false);
			// Stored so that OnShow can stop a pending hide started by an earlier toast.
			HideAfterDelayRoutine = HideAfterDelay(time);
			StartCoroutine(HideAfterDelayRoutine);
		}

		public override void OnShow()
		{
            if (HideAfterDelayRoutine != null)
            {
                StopCoroutine(HideAfterDelayRoutine);
            }
		}

		IEnumerator HideAfterDelay(float time)
		{
			yield return new WaitForSeconds(time);
			Dismiss(animated:false);
		}
	}
}
