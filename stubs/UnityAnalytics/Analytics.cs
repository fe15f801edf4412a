// Stand-in for Unity Analytics (UnityEngine.Analytics): no analytics service here, each custom event goes to the log.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine.Analytics
{
	public enum AnalyticsResult { Ok, NotInitialized, AnalyticsDisabled, TooManyItems, SizeLimitReached, TooManyRequests, InvalidData, UnsupportedPlatform }

	public static class Analytics
	{
		public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
		{
			StringBuilder sb = new StringBuilder("[Analytics] event ").Append(customEventName);
			if (eventData != null)
				foreach (KeyValuePair<string, object> p in eventData) sb.Append(' ').Append(p.Key).Append('=').Append(p.Value);
			Debug.Log(sb.ToString());
			return AnalyticsResult.Ok;
		}
	}
}
