/*
 * One row of the load-game list. It shows the save's name, and clicking its button makes it the
 * menu's selected save, which enables the menu's play, edit and delete buttons.
 */
using UnityEngine;
using UnityEngine.UI;

namespace jalbevik.creatures.client.ui
{
	public class SavedGamePanel : MonoBehaviour
	{
		public Text savedGameName;
		public Button selectButton;

		private LoadGameMenu loadGameMenu;
		private string saveName;

		public string SavedGameName { get { return saveName; } }

		public void Setup(string name, LoadGameMenu loadGameMenu)
		{
			this.loadGameMenu = loadGameMenu;
			saveName = name;
			savedGameName.text = name;
			selectButton.onClick.AddListener(Selected);
		}

		void Selected()
		{
			loadGameMenu.SelectedSavedGame = this;
		}
	}
}
