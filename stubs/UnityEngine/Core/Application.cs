// Stand-in for UnityEngine.Application, SystemInfo, Screen and Cursor.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
	public enum RuntimePlatform { OSXEditor, OSXPlayer, WindowsPlayer, WindowsEditor, IPhonePlayer, Android, LinuxPlayer, LinuxEditor, WebGLPlayer, MetroPlayerX86, MetroPlayerX64, MetroPlayerARM }

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public static event LogCallback logMessageReceived;
		static string s_DataPath;
		internal static bool s_QuitRequested;

		internal static void RaiseLog(string message, string stack, LogType type)
		{
			LogCallback h = logMessageReceived;
			if (h != null) h(message, stack, type);
		}

		// CREATURES_DATA_PATH overrides; tests may set it directly
		public static string persistentDataPath
		{
			get
			{
				string p = s_DataPath ?? Environment.GetEnvironmentVariable("CREATURES_DATA_PATH");
				if (string.IsNullOrEmpty(p)) p = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Creatures");
				Directory.CreateDirectory(p);
				return p;
			}
			internal set { s_DataPath = value; }
		}
		public static string dataPath { get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); } }
		public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }
		public static bool isPlaying { get { return true; } }
		public static bool isEditor { get { return false; } }
		public static bool isMobilePlatform { get { return false; } }
		public static RuntimePlatform platform
		{
			get { return OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer; }
		}
		public static string version { get { return "1.0"; } }
		public static bool runInBackground = true;
		public static int targetFrameRate = -1;

		/// <summary>
		/// Only raises a flag here; Unity's Quit closes the player.
		/// </summary>
		public static void Quit() { s_QuitRequested = true; }
		public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }
	}

	public static class SystemInfo
	{
		public static string deviceUniqueIdentifier
		{
			get
			{
				byte[] h = SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
				return Convert.ToHexString(h).ToLowerInvariant();
			}
		}
		public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
	}

	public static class Screen
	{
		/// <summary>
		/// Fixed at 1280 by 720 here, whereas Unity reports the real screen or window size.
		/// </summary>
		public static int width { get { return 1280; } }
		public static int height { get { return 720; } }
		[Obsolete] public static bool lockCursor { get { return Cursor.lockState == CursorLockMode.Locked; } set { Cursor.lockState = value ? CursorLockMode.Locked : CursorLockMode.None; } }
		[Obsolete] public static bool showCursor { get { return Cursor.visible; } set { Cursor.visible = value; } }
	}

	public enum CursorLockMode { None = 0, Locked = 1, Confined = 2 }
	public enum CursorMode { Auto = 0, ForceSoftware = 1 }

	public static class Cursor
	{
		public static bool visible = true;
		public static CursorLockMode lockState = CursorLockMode.None;
		/// <summary>
		/// Does nothing here; Unity swaps the cursor image.
		/// </summary>
		public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
	}
}
