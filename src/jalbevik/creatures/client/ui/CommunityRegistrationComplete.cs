/*
 * Confirms a finished signup: showing it stores a "CommunityRegistered" flag in PlayerPrefs, and
 * Done closes it with the dismiss sound.
 */
using UnityEngine;

namespace jalbevik.creatures.client.ui
{
	public class CommunityRegistrationComplete : UIWindow
	{
		public UnityEngine.UI.Button doneBtn;
		
		protected void Awake()
		{
			base.Awake();
			doneBtn.onClick.AddListener(Done);
		}
		
		private void Done()
		{
			GameUI.PlayMenuDismissSound();
			App.UI.PopWindow();
		}
		
		public override void OnShow ()
		{
			base.OnShow ();
			PlayerPrefs.SetInt("CommunityRegistered", 1);
		}
	}
}
