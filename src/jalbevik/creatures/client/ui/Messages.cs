/*
 * Networked chat log. Senders wrap the text in a colored rich-text tag and send it by RPC to the
 * server, which passes it on to every receiver, and each receiver adds it to a shared log string.
 * UpdateMessageWindow trims the log from the oldest line until it fits MAX_LOG_LENGTH, shows it at
 * full opacity, then starts a fade that hides it ten seconds after the last message. Every builder
 * method reuses textBuilder and clears it first.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Text;
using BeardedManStudios.Network;

namespace jalbevik.creatures.client.ui
{
	public class Messages : SimpleNetworkedMonoBehavior
	{
		private const int MAX_LOG_LENGTH = 2000;

		Color messageColor = Color.white;
		public Text MessageBox;
		public CanvasGroup MessageCanvasGroup;
		private string messageLog;
		StringBuilder textBuilder = new StringBuilder();
		
		public void SendSystemMessage(string message)
		{
			textBuilder.Length = 0;
			textBuilder.Append("<color=#");
			// White encodes as ffffff, giving a tag such as <color=#ffffff>.
			textBuilder.Append(ColorToHex(Color.white));
			textBuilder.Append(">");
			textBuilder.Append(message.Trim());
			textBuilder.Append("</color>");

			RPC("ServerReceiveMessage", NetworkReceivers.Server, textBuilder.ToString());
		}

		public void SendChatMessage(string message)
		{
			textBuilder.Length = 0;
			textBuilder.Append("<color=#");
			// Color.yellow is (1, 0.92, 0.016), which truncates to ffea04.
			textBuilder.Append(ColorToHex(Color.yellow));
			textBuilder.Append(">");
			textBuilder.Append(App.Settings.PlayerName);//player name
			textBuilder.Append(": ");
			textBuilder.Append(message.Trim());
			textBuilder.Append("</color>");

			RPC("ServerReceiveMessage", NetworkReceivers.Server, textBuilder.ToString());
		}

		[BRPC]
		void ServerReceiveMessage(string message)
		{
			// Only the server passes the message on; clients ignore this call.
			if (Networking.PrimarySocket.IsServer)
			{
				RPC("ReceiveMessage", NetworkReceivers.All, message);
			}
		}

		[BRPC]
		void ReceiveMessage(string message)
		{
			textBuilder.Length = 0;
			textBuilder.Append(messageLog);
			textBuilder.Append(System.Environment.NewLine);
			textBuilder.Append(message);
			messageLog = textBuilder.ToString();
			UpdateMessageWindow();
		}

		void UpdateMessageWindow()
		{
			Show();

			// Each pass drops the first line and rejoins the rest with '\n', and empty lines are
			// dropped along the way. The loop repeats until the log is at most 2000 characters.
			while (messageLog.Length > MAX_LOG_LENGTH)
			{
				textBuilder.Length = 0;
				string[] splitString = messageLog.Split(new char[] { '\r', '\n' }, System.StringSplitOptions.RemoveEmptyEntries);

				for (int i = 1; i < splitString.Length; i++)
				{
					textBuilder.Append('\n');
					textBuilder.Append(splitString[i]);
				}

				messageLog = textBuilder.ToString();
			}

			MessageBox.text = messageLog;

			// Hide starts the delayed fade here, so the window stays fully visible for ten seconds
			// after each update.
			Hide();
		}

		public void ClearMessages()
		{
			messageLog = string.Empty;
			UpdateMessageWindow();
		}

		IEnumerator FadeOutRoutine;
		void Show()
		{
			if(FadeOutRoutine != null)
			StopCoroutine(FadeOutRoutine);

			MessageCanvasGroup.alpha = 1;
			MessageBox.gameObject.SetActive(true);
		}
		void Hide()
		{
			// Coroutines cannot start on an inactive object, so no fade is scheduled in that case.
			if(gameObject.activeInHierarchy)
			{
				if (FadeOutRoutine != null)
					StopCoroutine(FadeOutRoutine);

				FadeOutRoutine = FadeOut();
				StartCoroutine(FadeOutRoutine);
			}
		}

		IEnumerator FadeOut()
		{
			yield return new WaitForSeconds(10);
			// MoveTowards with deltaTime lowers alpha by one per second, so from 1 the fade takes
			// about a second after the ten-second wait.
			while (MessageCanvasGroup.alpha > 0.001f)
			{
				MessageCanvasGroup.alpha = Mathf.MoveTowards(MessageCanvasGroup.alpha, 0, Time.deltaTime);
				yield return null;
			}

			MessageBox.gameObject.SetActive(false);
		}

		private string ColorToHex(Color col)
		{
			return FloatToHex(col.r) + FloatToHex(col.g) + FloatToHex(col.b);
		}
		
		private string FloatToHex(float value)
		{
			// Truncates the value; for example, 0.5 gives 127, written as 7f.
			return ((int)(value * 255)).ToString("x2");
		}

		public void SetVisible(bool visible)
		{
			if(visible)
				Show();
			else
				Hide();
		}
	}
}
