// Stand-in for Unity's cloud crash reporting (UnityEngine.CrashLog): no report service here; Init is recorded to the log.
namespace UnityEngine.CrashLog
{
	public static class CrashReporting
	{
		public static void Init(string cloudProjectId, string appVersion, string userMetadata)
		{
			Debug.Log("[CrashReporting] init, project " + cloudProjectId + ", version " + appVersion);
		}
	}
}
