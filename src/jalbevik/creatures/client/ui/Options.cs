/*
 * Mirrors App.Settings in the options controls: Awake copies each stored value into its control,
 * then attaches listeners that write every change straight back, so nothing waits for the return
 * button. The tutorial toggle also follows changes made in-game. Each show sends an
 * optionsDisplayed analytics event with the game mode and the whole seconds since the game
 * started.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Events;

namespace jalbevik.creatures.client.ui
{
	public class Options : UIMenu
	{
		public Button returnButton;
		public Slider lookSensitivitySlider;
		public Toggle invertLookToggle;
		public Toggle autoPickupToggle;
		public Toggle tutorialMode;
		public Slider soundVolumeSlider;
		public Toggle showCrosshair;
		public Toggle showHUD;
		public InputField playerName;

		protected new void Awake() {
			base.Awake();
			
			// The values are assigned before the listeners are attached, so loading them triggers
			// no handlers, no click sounds and no writes back to the settings.
			lookSensitivitySlider.value = App.Settings.LookSensitivity;
			invertLookToggle.isOn = App.Settings.LookInverted;
			autoPickupToggle.isOn = App.Settings.AutoPickup;
			tutorialMode.isOn = App.Settings.TutorialMode;
			soundVolumeSlider.value = App.Settings.SoundVolume;
			showCrosshair.isOn = App.Settings.ShowCrosshair;
			showHUD.isOn = App.Settings.ShowHUD;
			playerName.text = App.Settings.PlayerName;
			
			// hookup to UI
			returnButton.onClick.AddListener( ReturnToMenu );
			lookSensitivitySlider.onValueChanged.AddListener( LookSensitivity );
			invertLookToggle.onValueChanged.AddListener( LookInvertedToggle );
			autoPickupToggle.onValueChanged.AddListener( AutoPickupToggle );
			tutorialMode.onValueChanged.AddListener( TutorialToggle );
			soundVolumeSlider.onValueChanged.AddListener( SoundVolume );
			showCrosshair.onValueChanged.AddListener ( ShowCrosshairToggle );
			showHUD.onValueChanged.AddListener ( ShowHUDToggle );
			// Using onEndEdit stores the name once editing finishes, not on every keystroke.
			playerName.onEndEdit.AddListener ( ChangePlayerName );
			
			// Update UI if changed in-game
			App.Settings.OnTutorialModeUpdated += OnTutorialModeUpdated;
		}

		void LookSensitivity (float value)
		{
			App.Settings.LookSensitivity = value;
		}

		void SoundVolume( float value )
		{
			App.Settings.SoundVolume = value;
		}

		void LookInvertedToggle (bool value)
		{
			GameUI.PlayButtonClickSound();
			App.Settings.LookInverted = value;
		}

		void AutoPickupToggle (bool value)
		{
			GameUI.PlayButtonClickSound();
			App.Settings.AutoPickup = value;
		}

		void TutorialToggle (bool value)
		{
			GameUI.PlayButtonClickSound();
			App.Settings.TutorialMode = value;
		}
		
		void OnTutorialModeUpdated( bool value )
		{
			// Setting isOn raises onValueChanged, so an in-game change also runs TutorialToggle,
			// which plays a click and writes the same value back.
			tutorialMode.isOn = value;
		}

		void ShowCrosshairToggle( bool value )
		{
			GameUI.PlayButtonClickSound();
			App.Settings.ShowCrosshair = value;
		}

		void ShowHUDToggle( bool value )
		{
			GameUI.PlayButtonClickSound();
			App.Settings.ShowHUD = value;
		}
		
		void ChangePlayerName( string value )
		{
			App.Settings.PlayerName = value;
		}

		void ReturnToMenu()
		{
			GameUI.PlayMenuDismissSound();
			App.UI.PopWindow();
		}
		
		public override void OnShow ()
		{
			base.OnShow ();
			
			var properties = new Dictionary<string, object>();
			properties.Add( "gameMode", App.GameplayTypeInt );
			// Rounded to whole seconds; Time.time 125.6 with a start time of 20 gives 105.6, sent
			// as 106.
			properties.Add( "gameTime", Mathf.RoundToInt(Time.time - App.GameStartedTime) );
			properties.Add( "steamID", Analytics.steamID );

			Analytics.Track ("optionsDisplayed", properties);
		}
	}
}
