/*
 * Acts as the gameplay window: showing it restores the play-time panels, locks the cursor and
 * turns off the camera blur. Its per-frame update opens chat, the player list or the in-game menu
 * from key presses.
 */
using UnityEngine;

namespace jalbevik.creatures.client.ui
{
	public class InGameHUD : UIWindow
	{
		public override void Show(bool animated = true)
		{
			// Always shown without animation, whatever the caller asks.
			base.Show(false);
		}

		public override void OnDismiss()
		{
			App.UI.ItemDisplay.gameObject.SetActive(false);
			App.UI.WorldDisplay.gameObject.SetActive(false);
		}
		public override void OnShow()
		{
			App.UI.Hotbar.SetVisible(App.Settings.ShowHUD, false);
			App.UI.HUD.SetVisible(App.Settings.ShowHUD, false);
			App.UI.Crosshair.SetVisible(true);
			App.UI.Inventory.Dismiss(false);
			App.UI.ToolTip.SetVisible(false);

			App.Cursor.lockCursor = true;
			if (App.Settings.TutorialMode)
			{
				App.UI.ItemDisplay.gameObject.SetActive(true);
				App.UI.WorldDisplay.gameObject.SetActive(true);
			}
			// Needs a Blur component under the main camera, or this line throws.
			Camera.main.GetComponentInChildren<UnityStandardAssets.ImageEffects.Blur>().enabled = false;
		}

		public override void UIUpdate()
		{
			if (Input.GetKeyDown(KeyCode.T) || Input.GetKeyDown(KeyCode.Return))
			{
				App.UI.PushWindow(GameUI.Window.Chat, false);
			}
			else if (Input.GetKeyDown(KeyCode.Tab))
			{
				App.UI.PushWindow(GameUI.Window.PlayerList, false);
			}
			else if (Input.GetKeyDown(KeyCode.Escape))
			{
				// Escape first closes an open inventory; only when the inventory is already closed
				// does it open the menu.
				if (App.UI.Inventory.Visible)
				{
					App.UI.Inventory.Dismiss(false);
				}
				else
				{
					App.UI.PushWindow(GameUI.Window.InGameMenu);
					GameUI.PlayMenuShowSound();
				}
			}
		}
	}
}
