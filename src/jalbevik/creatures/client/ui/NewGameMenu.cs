/*
 * Lets the player pick adventure or creative mode and a save name, then starts a new game by
 * switching the app to the Server state with both values. Picking a mode updates the description
 * text and tints the chosen button red and the other grey.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace jalbevik.creatures.client.ui
{
	// New Game menu if the user wants to create a new game
	public class NewGameMenu : UIMenu
	{
		public InputField nameInputField;
		public Text gameDescriptionText;
		public Button startButton;
		public Button returnButton;
		public Button adventureButton;
		public Button creativeButton;
		
		/// <summary>
		/// Sent as its ToString name under the key GameMode. OnShow resets it to Adventure every
		/// time the menu opens.
		/// </summary>
		private App.GameplayType mode;

		protected new void Awake() {
			base.Awake();
			
			startButton.onClick.AddListener( StartNewGame );
			returnButton.onClick.AddListener( ReturnToMainMenu );
			adventureButton.onClick.AddListener( AdventureClicked );
			creativeButton.onClick.AddListener( CreativeClicked );
		}

		void AdventureClicked()
		{
			GameUI.PlayButtonClickSound();
			SetGameAdventure();
		}

		void CreativeClicked()
		{
			GameUI.PlayButtonClickSound();
			SetGameCreative();
		}
		
		public override void OnShow()
		{
			base.OnShow();
			SetGameAdventure();
			
			//if game already exists with default name, increment until we find an available name 
			int i = 1;
			// If the field's current name and Saved Game 1 both exist, the loop tries Saved Game 1
			// and then settles on Saved Game 2, the first free name.
			while( App.ChunkManager.SavedGameExists( nameInputField.text ) ) {
				nameInputField.text = string.Format("Saved Game {0}", i++);
			}
		}
		
		void StartNewGame()
		{
			// Checked again because the player may have typed an existing name after OnShow chose
			// a free one.
			if ( App.ChunkManager.SavedGameExists( nameInputField.text ) ) {
				App.UI.MessageBox.Toast( "A Save game already exists with that name.  Please choose a different name.", 7.0f );
				return;
			}

			GameUI.PlayMenuDismissSound();

			// create Server state with correct replacements
			var replacementParameters = new Dictionary<string, object>();
			replacementParameters.Add("GameMode", mode.ToString());
			replacementParameters.Add("SaveName", nameInputField.text);

			App.SetActiveState( App.AppStateType.Server, replacementParameters );
		}

		void ReturnToMainMenu()
		{
			GameUI.PlayMenuDismissSound();
			App.UI.PopWindow();
		}

		void SetGameAdventure()
		{
			mode = App.GameplayType.Adventure;
			gameDescriptionText.text = "Survive against the environment and wild creatures. Search for resources, craft companions and items, build a farm to fight hunger.";
			// ColorBlock is a struct, so the code copies it, edits the copy and assigns it back;
			// the button only changes on that assignment.
			ColorBlock adventureColors = adventureButton.colors;
			adventureColors.normalColor = Color.red;
			adventureButton.colors = adventureColors;
			
			ColorBlock creativeColors = creativeButton.colors;
			creativeColors.normalColor = Color.grey;
			creativeButton.colors = creativeColors;
		}

		void SetGameCreative()
		{
			mode = App.GameplayType.Creative;
			gameDescriptionText.text = "Creativity with no limits. Unlimited resources and flying.";
			
			ColorBlock adventureColors = adventureButton.colors;
			adventureColors.normalColor = Color.grey;
			adventureButton.colors = adventureColors;
			
			ColorBlock creativeColors = creativeButton.colors;
			creativeColors.normalColor = Color.red;
			creativeButton.colors = creativeColors;
		}
	}
}
