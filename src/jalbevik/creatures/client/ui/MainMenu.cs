/*
 * Runs the title screen, where each button plays a menu sound and pushes another window, quits the
 * application, or opens the community page in a browser. While the menu is shown it displays the
 * version text and hides Continue when ChunkManager reports no saves. It also pulses the logo
 * through a coroutine and relabels the signup button once the CommunityRegistered preference
 * exists. Dismissing the menu hides the version text and stops the pulse.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Events;

namespace jalbevik.creatures.client.ui
{
	public class MainMenu : UIMenu
	{
		public Image logo;
		private RectTransform logoRectTransform;
		public Button continueButton;
		public Button newGameButton;
		public Button joinGameButton;
		public Button helpButton;
		public Button quitButton;
		public Button optionsButton;
		public Button communityButton;
		public Button signupButton;

		/// <summary>
		/// Holds the running enumerator because StopCoroutine needs the same instance that
		/// StartCoroutine received.
		/// </summary>
		private IEnumerator BreathAnimationRoutine;
		private bool registered = false;
		private Vector2? logoBaseSize;
		
		public MainMenu() {
		}

		protected new void Awake ()
		{
			base.Awake();
			
			newGameButton.onClick.AddListener( NewGame );
			helpButton.onClick.AddListener ( ToggleHelp );
			quitButton.onClick.AddListener( Quit );
			optionsButton.onClick.AddListener( ShowOptions );
			continueButton.onClick.AddListener( ContinueGame );
			joinGameButton.onClick.AddListener( ShowMultiplayer );
			communityButton.onClick.AddListener( LaunchBrowser );
			signupButton.onClick.AddListener( SignupClicked );

			logoRectTransform = (RectTransform)logo.transform;
		}

		// A subtle pulsing of the logo while the menu is shown, the ''breathing'' effect
		private IEnumerator BreathAnimation()
		{
			// The size oscillates between its starting value and 20 units larger on each axis. Sin
			// maps to 0..1, so a 100x50 logo is 110x60 at time 0 and returns to that size about
			// every 6.28 seconds.
			if ( !logoBaseSize.HasValue ) {
				logoBaseSize = logoRectTransform.GetSize();
			}
			Vector2 startScale = logoBaseSize.Value;
			Vector2 endScale = startScale + (Vector2.one * 20);
			
			while (true)
			{
				float distance = Mathf.Sin(Time.timeSinceLevelLoad);
				float clamped = (distance + 1) / 2;
				logoRectTransform.SetSize(Vector2.Lerp(startScale, endScale, clamped));
				yield return null;
			}
		}

		public override void OnShow()
		{
			base.OnShow();
		
			// display version number
			App.UI.VersionText.gameObject.SetActive(true);

			// only show continue button if there are games that can be loaded
			continueButton.gameObject.SetActive( App.ChunkManager.SavedGames.Length > 0 );
			
			// would be nicer to use Coroutine lib
			BreathAnimationRoutine = BreathAnimation();
			StartCoroutine(BreathAnimationRoutine);
			
			// Read on every show, so a registration stored elsewhere takes effect the next time
			// the menu opens. SignupClicked then opens the browser instead of the signup window.
			registered = PlayerPrefs.HasKey("CommunityRegistered");
			if ( registered ) {
				signupButton.GetComponentInChildren<Text>().text = "Read Latest News!";
			}
		}

		public override void OnDismiss()
		{
			App.UI.VersionText.gameObject.SetActive(false);
			
			// would be nicer to use Coroutine lib
			if ( BreathAnimationRoutine != null ) {
				StopCoroutine(BreathAnimationRoutine);
			}
		}
		
		void SignupClicked()
		{
			if ( registered ) {
				LaunchBrowser();
				return;
			}
			GameUI.PlayMenuShowSound();
			App.UI.PushWindow( GameUI.Window.Signup);
		}

		void NewGame()
		{
			GameUI.PlayMenuShowSound();
			App.UI.PushWindow( GameUI.Window.NewGame);
		}

		void Quit()
		{
			GameUI.PlayMenuDismissSound();
			Application.Quit();
		}

		void ContinueGame()
		{
			GameUI.PlayMenuShowSound();
			App.UI.PushWindow( GameUI.Window.ContinueGame);
		}

		void ShowOptions()
		{
			GameUI.PlayMenuShowSound();
			App.UI.PushWindow( GameUI.Window.Options);
		}

		void ToggleHelp()
		{
			GameUI.PlayMenuShowSound();
			App.UI.PushWindow( GameUI.Window.Help);
		}
		
		void LaunchBrowser ()
		{
			Application.OpenURL( "http://www.game.example/" );
		}
		
		void ShowMultiplayer ()
		{
			GameUI.PlayMenuShowSound();
			App.UI.PushWindow( GameUI.Window.JoinGame);
		}
		
		public override void UIUpdate()
		{
		}
	}
}
