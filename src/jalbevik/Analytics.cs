/*
 * Wraps the DeltaDNA SDK and Unity Analytics behind static calls for starting, tracking and ending
 * play sessions. Init must run before the others; it starts the SDK once and sets the initialized
 * flag, so later calls do nothing. When event data is given, Track adds the local player's
 * completed-day count as userXP.
 */
using System.Collections.Generic;
using jalbevik.creatures;
using DeltaDNA;
using UnityEngine.Analytics;

namespace jalbevik
{
	public static class Analytics 
		{
			
		public const string DEV_ENVIRONMENT_KEY = "YOUR_DEV_ENVIRONMENT_KEY";
		public const string ENVIRONMENT_KEY = "YOUR_ENVIRONMENT_KEY";
		public const string COLLECT_URL = "http://collectYOUR_ACCOUNT_ID.deltadna.net/collect/api";
		public const string ENGAGE_URL = "http://engageYOUR_ACCOUNT_ID.deltadna.net";
		
		public static int creaturesDied = 0;
		public static int tamedCount = 0;
		public static int ballRetrievedCount= 0;
		public static bool initialized = false;
		public static string steamID = null;

		public static void Init()
		{
			if(!initialized)
			{
				DDNA.Instance.SetLoggingLevel(Logger.Level.DEBUG);
				DDNA.Instance.ClientVersion = App.Version;

				DDNA.Instance.StartSDK(ENVIRONMENT_KEY, COLLECT_URL, ENGAGE_URL);
				AnalyticsResult result = UnityEngine.Analytics.Analytics.CustomEvent("UnitySessionStarted", null);
				initialized = true;
			}
		}
		public static void StartNewSession()
		{
			DDNA.Instance.NewSession();
		}
		public static void GameEnded()
		{			
			UnityEngine.Analytics.Analytics.CustomEvent("UnitySessionCompleted", null);
			// initialized is not cleared here, so a later Init call will not start the SDK again.
			DDNA.Instance.StopSDK();
		}
		public static void ForceUpload()
		{
			DDNA.Instance.Upload ();
		}
		public static void Track(string name, Dictionary<string,object> eventData = null)
		{
			// Without data the event is recorded bare, with no userXP.
			if (eventData != null) {
				// An existing userXP entry is kept, and the new entry is added to the caller's own
				// dictionary.
				if (!eventData.ContainsKey ("userXP")) {
					if (App.LocalPlayer != null) {
						if (App.LocalPlayer.playerAnalytics != null) {
							eventData.Add ("userXP", App.LocalPlayer.playerAnalytics.daysCompleted);
						}
					}
				}
				DDNA.Instance.RecordEvent (name, eventData);
			}
			else
				DDNA.Instance.RecordEvent (name);
		}
		

	}
}
