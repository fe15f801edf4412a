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

			string b = "helpDisplayed";
			Dictionary<string, object> a = new Dictionary<string, object>();
			a.Add("gameTime", Mathf.RoundToInt(Time.time - App.GameStartedTime));
			a.Add("gameMode", App.GameplayTypeInt);
			a.Add("steamID", Analytics.steamID);
			Analytics.Track(b, a);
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
