// Stand-in for the DeltaDNA analytics SDK (DDNA, Logger, PopupEventArgs): no collect service here, so each
// recorded event is written to the log; Upload reports and drops the events waiting since the last one.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace DeltaDNA
{
	public class Logger
	{
		public enum Level { DEBUG, INFO, WARNING, ERROR }
		public static Level level = Level.WARNING;
	}

	public class PopupEventArgs : EventArgs { }

	public class DDNA
	{
		static DDNA instance;
		public static DDNA Instance { get { return instance ?? (instance = new DDNA()); } }

		public string ClientVersion { get; set; }
		public bool HasStarted { get; private set; }
		public string SessionID { get; private set; }
		readonly List<string> pending = new List<string>();

		public void SetLoggingLevel(Logger.Level level) { Logger.level = level; }

		/// <summary>
		/// envKey and engageURL are ignored here and no event leaves the game. The DeltaDNA SDK
		/// posts recorded events to the collect URL for that environment key, and it uses the
		/// engage URL for Engage requests.
		/// </summary>
		public void StartSDK(string envKey, string collectURL, string engageURL)
		{
			HasStarted = true;
			NewSession();
			Log("started, client version " + ClientVersion + ", collect " + collectURL);
		}

		public void NewSession()
		{
			SessionID = Guid.NewGuid().ToString();
			Log("new session " + SessionID);
		}

		public void StopSDK()
		{
			if (!HasStarted) return;
			Upload();
			HasStarted = false;
			Log("stopped");
		}

		public void RecordEvent(string eventName) { RecordEvent(eventName, null); }

		public void RecordEvent(string eventName, Dictionary<string, object> eventParams)
		{
			if (!HasStarted) { Debug.LogWarning("[DeltaDNA] SDK not started, event dropped: " + eventName); return; }
			StringBuilder sb = new StringBuilder(eventName);
			if (eventParams != null)
				foreach (KeyValuePair<string, object> p in eventParams) sb.Append(' ').Append(p.Key).Append('=').Append(p.Value);
			pending.Add(sb.ToString());
			Debug.Log("[DeltaDNA] event " + sb);
		}

		public void Upload()
		{
			if (!HasStarted) return;
			Log("upload of " + pending.Count + " events (no collect service, kept in the log only)");
			pending.Clear();
		}

		static void Log(string s) { if (Logger.level <= Logger.Level.INFO) Debug.Log("[DeltaDNA] " + s); }
	}
}
