// Stand-in for Steamworks.NET (Steamworks): the Steam client is never running here, so SteamAPI.Init() is false,
// RestartAppIfNecessary is false and nothing else is reached.
using System.Text;

namespace Steamworks
{
	public delegate void SteamAPIWarningMessageHook_t(int nSeverity, StringBuilder pchDebugText);

	public struct AppId_t
	{
		public uint m_AppId;
		public AppId_t(uint value) { m_AppId = value; }
	}

	public struct CSteamID
	{
		public ulong m_SteamID;
		public CSteamID(ulong id) { m_SteamID = id; }
		public override string ToString() { return m_SteamID.ToString(); }
	}

	public static class Packsize
	{
		public static bool Test() { return true; }
	}

	public static class DllCheck
	{
		public static bool Test() { return true; }
	}

	public static class SteamAPI
	{
		public static bool RestartAppIfNecessary(AppId_t unOwnAppID) { return false; }
		public static bool Init() { return false; }
		public static void RunCallbacks() { }
		public static void Shutdown() { }
	}

	public static class SteamClient
	{
		public static void SetWarningMessageHook(SteamAPIWarningMessageHook_t pFunction) { }
	}

	public static class SteamUser
	{
		// no Steam user is ever signed in here
		public static CSteamID GetSteamID() { return new CSteamID(0); }
	}
}
