/*
 * Shows one SavedGamePanel per save that App.ChunkManager reports, and enables play, edit and
 * delete only while a save is selected. The rows are rebuilt on every OnShow and destroyed on
 * every OnDismiss, so the list matches the saves present when the window opens. Playing switches
 * the app to the Server state with the selected save's name.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Events;
using System.IO;
using jalbevik.creatures;

namespace jalbevik.creatures.client.ui
{
	// Lists the saved games that can be loaded
	public class LoadGameMenu : UIMenu
	{
		public Button playButton;
		public Button editButton;
		public Button deleteButton;
		public Button returnButton;
		public Transform listTransform;
		public GameObject savedGamePanel;
		
		private List<SavedGamePanel> savedGames;
		private SavedGamePanel selectedSavedGame;
		
		/// <summary>
		/// The setter is where the three action buttons follow the selection; null disables all of
		/// them.
		/// </summary>
		public SavedGamePanel SelectedSavedGame
		{
			get { return selectedSavedGame; }
			set
			{
				selectedSavedGame = value;
				bool enabled = (selectedSavedGame != null);
				editButton.interactable = enabled;
				deleteButton.interactable = enabled;
				playButton.interactable = enabled;
			}
		}

		protected new void Awake() {
			base.Awake();
			
			returnButton.onClick.AddListener( ReturnToMenu );
			playButton.onClick.AddListener( LoadGame );
			editButton.onClick.AddListener( EditName );
			deleteButton.onClick.AddListener( DeleteGame );
		}
		
		public override void OnShow()
		{
			base.OnShow();
			
			// nothing selected initially
			SelectedSavedGame = null;
			editButton.interactable = false;
			deleteButton.interactable = false;
			playButton.interactable = false;
			
			PopulateSavedGameList();
		}
		
		public override void OnDismiss()
		{
			base.OnDismiss();
			
			if ( savedGames != null ) {
				// The loop walks a copy because RemoveSaveGameFromList removes from savedGames,
				// which would break a foreach over that list.
				List<SavedGamePanel> panels = new List<SavedGamePanel>(savedGames);
				foreach ( SavedGamePanel panel in panels ) {
					RemoveSaveGameFromList( panel );
				}
			}
		}
		
		private void PopulateSavedGameList() {
			savedGames = new List<SavedGamePanel>();
			foreach ( string savedGame in App.ChunkManager.SavedGames ) {
				// Keeps only the text after the last directory separator. With no separator,
				// LastIndexOf returns -1 and the +1 gives 0, so the whole string is used. Where
				// the separator is '/', saves/World gives World.
				int lastSeparatorIndex = savedGame.LastIndexOf(Path.DirectorySeparatorChar)+1;
				string name = savedGame.Substring( lastSeparatorIndex );
				AddSavedGameToList( name );
			}
		}

		void LoadGame()
		{
			// The state switches only if ChunkManager still reports the name; otherwise the click
			// does nothing.
			if ( App.ChunkManager.SavedGameExists(selectedSavedGame.SavedGameName) ) {
				// create Server state with correct replacements
				var replacementParameters = new Dictionary<string, object>();
				replacementParameters.Add ( "LoadGame", selectedSavedGame.SavedGameName );
				App.SetActiveState( App.AppStateType.Server, replacementParameters );
			}
		}

		void EditName()
		{

		}

		void DeleteGame()
		{
			GameUI.PlayButtonClickSound();
			// The save is deleted through ChunkManager first, then its row is removed, then
			// clearing the selection disables the buttons.
			App.ChunkManager.DeleteSavedGame( selectedSavedGame.SavedGameName );
			RemoveSaveGameFromList( selectedSavedGame );
			SelectedSavedGame = null;
		}

		void ReturnToMenu()
		{
			GameUI.PlayMenuDismissSound();
			App.UI.PopWindow();
		}
		
		public SavedGamePanel AddSavedGameToList( string name )
		{
			GameObject instance = (GameObject)Instantiate(savedGamePanel);
			RectTransform panelTransform = (RectTransform)instance.transform;
			// With worldPositionStays false, the row keeps its prefab layout and is placed last
			// under listTransform.
			panelTransform.SetParent( listTransform, false );
			
			SavedGamePanel panel = instance.GetComponent<SavedGamePanel>();
			panel.Setup( name, this );
			
			savedGames.Add(panel);
			
			return panel;
		}
		
		/// <summary>
		/// Remove a SavedGamePanel from the list of saved games.
		/// Don't call this if you are not handling the GUI elements.  This will destory the GameObject.
		/// </summary>
		private void RemoveSaveGameFromList( SavedGamePanel saveGamePanel )
		{	
			savedGames.Remove(saveGamePanel);			
			Destroy(saveGamePanel.gameObject);
		}
	}
}
