/*
 * Help screen that closes on its return button or the H key, and sends an analytics event each
 * time it is shown.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace jalbevik.creatures.client.ui
{
	public class Help : UIMenu {

		public Button returnButton;

		protected void Awake()
		{
			base.Awake();

			returnButton.onClick.AddListener(ReturnToGame);
		}

		void ReturnToGame()
		{
			GameUI.PlayMenuDismissSound();
			App.UI.PopWindow();
		}


		public override void OnShow()
		{
			base.OnShow();

			Dictionary<string, object> properties = new Dictionary<string, object>();
			// Elapsed game time in whole seconds; for example, 93.6 seconds since the start is
			// sent as 94.
			properties.Add("gameTime", Mathf.RoundToInt(Time.time - App.GameStartedTime));
			properties.Add("gameMode", App.GameplayTypeInt);
			properties.Add("steamID", Analytics.steamID);
			Analytics.Track("helpDisplayed", properties);
		}

		public override void UIUpdate()
		{
			base.UIUpdate();

			if (Input.GetKeyDown(KeyCode.H))
			{
				App.UI.PopWindow();
				GameUI.PlayMenuDismissSound();
			}
		}
	}
}
