// Stand-in for UnityEngine.Debug: log lines go to standard output with a level prefix.
using System;
using System.Globalization;

namespace UnityEngine
{
	public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

	public static class Debug
	{
		static readonly object s_Lock = new object();
		/// <summary>
		/// Always true here, whereas Unity reports true only in the editor and in development
		/// builds.
		/// </summary>
		public static bool isDebugBuild { get { return true; } }

		internal static void Write(LogType type, string message, string stack)
		{
			string prefix = type == LogType.Log ? "[Log] " : type == LogType.Warning ? "[Warning] " : type == LogType.Exception ? "[Exception] " : type == LogType.Assert ? "[Assert] " : "[Error] ";
			lock (s_Lock) Console.Out.WriteLine(prefix + message);
			Application.RaiseLog(message, stack ?? "", type);
		}
		static string Str(object o) { return o == null ? "Null" : Convert.ToString(o, CultureInfo.InvariantCulture); }

		public static void Log(object message) { Write(LogType.Log, Str(message), null); }
		public static void Log(object message, Object context) { Log(message); }
		public static void LogFormat(string format, params object[] args) { Log(string.Format(CultureInfo.InvariantCulture, format, args)); }
		public static void LogWarning(object message) { Write(LogType.Warning, Str(message), null); }
		public static void LogWarning(object message, Object context) { LogWarning(message); }
		public static void LogWarningFormat(string format, params object[] args) { LogWarning(string.Format(CultureInfo.InvariantCulture, format, args)); }
		public static void LogError(object message) { Write(LogType.Error, Str(message), null); }
		public static void LogError(object message, Object context) { LogError(message); }
		public static void LogErrorFormat(string format, params object[] args) { LogError(string.Format(CultureInfo.InvariantCulture, format, args)); }
		public static void LogException(Exception exception) { Write(LogType.Exception, exception.ToString(), exception.StackTrace); }
		public static void LogException(Exception exception, Object context) { LogException(exception); }
		public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed", null); }
		public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, Str(message), null); }
		/// <summary>
		/// The DrawLine and DrawRay overloads draw nothing here, while Unity draws these lines in
		/// the Scene view.
		/// </summary>
		public static void DrawLine(Vector3 start, Vector3 end) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest) { }
		public static void DrawRay(Vector3 start, Vector3 dir) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration, bool depthTest) { }
	}
}
