/*
 * Runs the chat window and keeps focus on its input field every frame. Return runs a slash
 * command, sends non-empty text as a chat message, or does nothing on empty text; then it clears
 * the field and closes the window. Opening unlocks the cursor and stops the inventory drop button
 * from catching clicks, and closing restores the button.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace jalbevik.creatures.client.ui
{
	public class Chat : UIWindow
	{
		public InputField ChatInput;

		public override void OnShow()
		{
			base.enabled = true;
			App.UI.Messages.SetVisible(true);
			App.UI.Inventory.dropButton.GetComponent<Image>().raycastTarget = false;
			App.Cursor.lockCursor = false;
		}

		public override void OnDismiss()
		{
			base.enabled = false;
			App.UI.Messages.SetVisible(false);
			App.UI.Inventory.dropButton.GetComponent<Image>().raycastTarget = true;
		}

		public override void UIUpdate()
		{
			EventSystem.current.SetSelectedGameObject(ChatInput.gameObject);

			if (Input.GetKeyDown(KeyCode.Return))
			{
				if (ChatInput.text.StartsWith("/"))
				{
					try
					{
						string[] split = ChatInput.text.Split(new[] { ' ' });
						// Only two-word commands act: "/time 13.5" sets the sky hour to 13.5, and
						// "/mode creative" switches mode. Other shapes and names are silently
						// ignored but still clear and close the window.
						if (split.Length == 2)
						{
							if (split[0].Substring(1) == "time")
							{
								TOD_Sky.Instance.Cycle.Hour = float.Parse(split[1]);
							}
							else if (split[0].Substring(1) == "mode")
							{
								if (split[1].Equals("adventure"))
								{
									App.GameplayMode = App.GameplayType.Adventure;
								}
								else if (split[1].Equals("creative"))
								{
									App.GameplayMode = App.GameplayType.Creative;
								}
								else
								{
									App.UI.MessageBox.Toast("Unknown game mode", 3);
								}
							}
						}
					}
					catch (System.Exception)
					{
						// Reached when the hour can't be parsed as a float.
						App.UI.MessageBox.Toast("Bad command", 3);
					}
				}
				else if (ChatInput.text != string.Empty)
				{
					App.UI.Messages.SendChatMessage(ChatInput.text);
				}
				ChatInput.text = string.Empty;
				App.UI.PopWindow(false);
			}
			else if (Input.GetKeyDown(KeyCode.Escape))
			{
				App.UI.PopWindow(false);
			}
		}

	}
}
