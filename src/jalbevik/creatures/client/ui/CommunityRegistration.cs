/*
 * Collects a name and e-mail address, checks the address against a pattern, and posts both as form
 * fields to a mailing-list endpoint. Submit validates the address, locks every control so the form
 * can't be sent twice, then runs the request coroutine. OnShow unlocks the controls whenever the
 * window reappears. When the request finishes, this window is popped before the error toast or the
 * completion window appears.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Text.RegularExpressions;
using UnityEngine.UI;

namespace jalbevik.creatures.client.ui
{
	public class CommunityRegistration : UIWindow
	{
		public InputField nameInput;
		public InputField emailInput;
		public Button submitBtn;
		public Button cancelBtn;

		protected void Awake()
		{
			base.Awake();
			submitBtn.onClick.AddListener(Submit);
			cancelBtn.onClick.AddListener(Cancel);
		}

		public override void OnShow ()
		{
			base.OnShow ();
			submitBtn.interactable = true;
			cancelBtn.interactable = true;
			nameInput.interactable = true;
			emailInput.interactable = true;
		}

		private void Submit()
		{
			// An invalid address only raises a five-second toast and leaves the form editable.
			if (!IsValid())
			{
				App.UI.MessageBox.Toast("Invalid Email Address", 5);
				return;
			}
			submitBtn.interactable = false;
			cancelBtn.interactable = false;
			nameInput.interactable = false;
			emailInput.interactable = false;
			StartCoroutine(WebRequest());
		}

		private bool IsValid()
		{
			String patternStrict = @"^[\w!#$%&'*+\-/=?\^_`{|}~]+(\.[\w!#$%&'*+\-/=?\^_`{|}~]+)*" + "@" + @"((([\-\w]+\.)+[a-zA-Z]{2,4})|(([0-9]{1,3}\.){3}[0-9]{1,3}))$";
			Regex reStrict = new Regex(patternStrict);
			var email = emailInput.text;
			bool isStrictMatch = reStrict.Match(email).Success;
			if (isStrictMatch)
			{
				return true;
			}
			return false;
		}

		private IEnumerator WebRequest()
		{
			WWWForm form = new WWWForm();
			form.AddField("EMAIL", emailInput.text);
			form.AddField("FNAME", nameInput.text);
			WWW w = new WWW("http://community.example/subscribe/post?u=YOUR_LIST_USER_ID&id=YOUR_LIST_ID",form);
			yield return w;
			// Popping first means the completion window replaces this form on the stack rather
			// than sitting above it.
			App.UI.PopWindow();
			if (!String.IsNullOrEmpty(w.error))
			{
				App.UI.MessageBox.Toast(w.error, 5);
			}
			else
			{
				App.UI.PushWindow(GameUI.Window.SignupComplete);
			}
		}

		private void Cancel()
		{
			GameUI.PlayMenuDismissSound();
			App.UI.PopWindow();
		}
	}
}
