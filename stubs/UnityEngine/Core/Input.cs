// Stand-in for UnityEngine.Input, KeyCode and Touch: fed by the typed commands (key, axis, mouse) through internal setters.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	/// <summary>
	/// Only part of Unity's key codes is defined here. A name such as "," or "semicolon" is
	/// therefore unknown to KeyFromName and throws, while Unity accepts it.
	/// </summary>
	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127,
		Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9, KeypadPeriod, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals,
		UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
		Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public TouchPhase phase { get; set; }
	}

	public static class Input
	{
		sealed class Axis
		{
			public string name, negativeButton, positiveButton, altNegativeButton, altPositiveButton;
			public float gravity, dead, sensitivity;
			public bool snap, invert;
			public int type, axis; // type: 0 key/button, 1 mouse movement; axis: 0 x, 1 y, 2 wheel
			public float value;
		}
		sealed class Override { public float value; public double until; public int frame; }

		static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>(), s_Down = new HashSet<KeyCode>(), s_Up = new HashSet<KeyCode>();
		static readonly Dictionary<KeyCode, double> s_ReleaseAt = new Dictionary<KeyCode, double>();
		static readonly List<KeyValuePair<KeyCode, float>> s_Pending = new List<KeyValuePair<KeyCode, float>>();
		static readonly Dictionary<string, Override> s_Overrides = new Dictionary<string, Override>();
		static readonly HashSet<string> s_OverrideDownNow = new HashSet<string>(), s_OverrideUpNow = new HashSet<string>(), s_OverrideDownNext = new HashSet<string>();
		static List<Axis> s_Axes;
		/// <summary>
		/// The pointer starts at a fixed (640, 360) and moves only through MoveMouse in this stub,
		/// while Unity's mousePosition reports the real pointer.
		/// </summary>
		static Vector3 s_Mouse = new Vector3(640f, 360f, 0f), s_PendingMouse = new Vector3(640f, 360f, 0f), s_MouseDelta;
		static float s_Scroll, s_PendingScroll;
		static string s_InputString = "";

		public static Vector3 mousePosition { get { return s_Mouse; } }
		public static bool anyKey { get { return s_Held.Count > 0; } }
		public static bool anyKeyDown { get { return s_Down.Count > 0; } }
		public static string inputString { get { return s_InputString; } }
		/// <summary>
		/// touchCount is fixed at 0 in this stub, while Unity reports the touches in contact on a
		/// touch device.
		/// </summary>
		public static int touchCount { get { return 0; } }
		public static Touch GetTouch(int index) { throw new ArgumentOutOfRangeException("index"); }

		public static bool GetKey(KeyCode key) { return s_Held.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return s_Down.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return s_Up.Contains(key); }
		public static bool GetKey(string name) { return GetKey(KeyFromName(name)); }
		public static bool GetKeyDown(string name) { return GetKeyDown(KeyFromName(name)); }
		public static bool GetKeyUp(string name) { return GetKeyUp(KeyFromName(name)); }
		public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }

		public static bool GetButton(string name) { return Button(name, s_Held) || (Active(name) && s_Overrides[name].value != 0f); }
		public static bool GetButtonDown(string name) { return Button(name, s_Down) || s_OverrideDownNow.Contains(name); }
		public static bool GetButtonUp(string name) { return Button(name, s_Up) || s_OverrideUpNow.Contains(name); }
		public static float GetAxis(string name)
		{
			if (Active(name)) return s_Overrides[name].value;
			float v = 0f;
			foreach (Axis a in Named(name)) if (Math.Abs(a.value) > Math.Abs(v)) v = a.value;
			return v;
		}
		public static float GetAxisRaw(string name)
		{
			if (Active(name)) return s_Overrides[name].value;
			float v = 0f;
			foreach (Axis a in Named(name))
			{
				float r = a.type == 1 ? a.value : Math.Sign(Target(a));
				if (Math.Abs(r) > Math.Abs(v)) v = r;
			}
			return v;
		}

		static bool Active(string name) { Override o; return s_Overrides.TryGetValue(name, out o) && (Time.frameCount <= o.frame || Time.s_Unscaled < o.until); }
		static bool Button(string name, HashSet<KeyCode> set)
		{
			foreach (Axis a in Named(name))
				if (In(set, a.positiveButton) || In(set, a.negativeButton) || In(set, a.altPositiveButton) || In(set, a.altNegativeButton)) return true;
			return false;
		}
		static bool In(HashSet<KeyCode> set, string key) { return !string.IsNullOrEmpty(key) && set.Contains(KeyFromName(key)); }
		static IEnumerable<Axis> Named(string name)
		{
			bool any = false;
			foreach (Axis a in Axes) if (a.name == name) { any = true; yield return a; }
			if (!any) throw new ArgumentException("Input Axis " + name + " is not setup.");
		}
		static float Target(Axis a)
		{
			float t = 0f;
			if (In(s_Held, a.positiveButton) || In(s_Held, a.altPositiveButton)) t += 1f;
			if (In(s_Held, a.negativeButton) || In(s_Held, a.altNegativeButton)) t -= 1f;
			return a.invert ? -t : t;
		}

		// names as in the InputManager ("left shift", "mouse 0", "a", "1", "[1]", "enter") or KeyCode names
		internal static KeyCode KeyFromName(string name)
		{
			string n = name.Trim().ToLowerInvariant();
			if (n.Length == 1 && char.IsDigit(n[0])) return KeyCode.Alpha0 + (n[0] - '0');
			if (n.Length == 3 && n[0] == '[' && char.IsDigit(n[1])) return KeyCode.Keypad0 + (n[1] - '0');
			n = n.Replace(" ", "").Replace("ctrl", "control");
			switch (n)
			{
				case "enter": return KeyCode.KeypadEnter;
				case "up": return KeyCode.UpArrow;
				case "down": return KeyCode.DownArrow;
				case "left": return KeyCode.LeftArrow;
				case "right": return KeyCode.RightArrow;
			}
			foreach (KeyCode k in Enum.GetValues(typeof(KeyCode))) if (k.ToString().ToLowerInvariant() == n) return k;
			throw new ArgumentException("Input Key named: " + name + " is unknown");
		}

		static List<Axis> Axes
		{
			get
			{
				if (s_Axes != null) return s_Axes;
				s_Axes = new List<Axis>();
				string file = Path.Combine(Resources.RootDirectory, "ProjectSettings", "InputManager.json");
				if (!File.Exists(file)) return s_Axes;
				using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file)))
					foreach (JsonElement e in doc.RootElement.GetProperty("axes").EnumerateArray())
					{
						Axis a = new Axis();
						foreach (JsonProperty p in e.EnumerateObject())
						{
							System.Reflection.FieldInfo f = typeof(Axis).GetField(p.Name);
							if (f == null) continue;
							if (f.FieldType == typeof(string)) f.SetValue(a, p.Value.GetString());
							else if (f.FieldType == typeof(float)) f.SetValue(a, p.Value.GetSingle());
							else if (f.FieldType == typeof(int)) f.SetValue(a, p.Value.GetInt32());
							else if (f.FieldType == typeof(bool)) f.SetValue(a, p.Value.GetBoolean());
						}
						s_Axes.Add(a);
					}
				return s_Axes;
			}
		}

		// ---- internal setters (typed commands) ----
		// press a key (or mouse button) at the next frame; released after hold seconds, or after one frame
		internal static void PressKey(KeyCode key, float hold) { lock (s_Pending) s_Pending.Add(new KeyValuePair<KeyCode, float>(key, hold)); }
		internal static void SetKey(KeyCode key, bool down) { if (down) PressKey(key, float.PositiveInfinity); else lock (s_Pending) s_Pending.Add(new KeyValuePair<KeyCode, float>(key, -1f)); }
		// GetAxis/GetAxisRaw(name) give value for the given seconds (at least one frame)
		internal static void SetAxis(string name, float value, float seconds)
		{
			lock (s_Pending)
			{
				bool wasOn = Active(name) && s_Overrides[name].value != 0f;
				if (!wasOn && value != 0f) s_OverrideDownNext.Add(name);
				s_Overrides[name] = new Override { value = value, until = Time.s_Unscaled + seconds, frame = Time.frameCount + 1 };
			}
		}
		internal static void MoveMouse(float x, float y) { lock (s_Pending) s_PendingMouse = new Vector3(x, y, 0f); }
		internal static void Scroll(float delta) { lock (s_Pending) s_PendingScroll += delta; }

		// start of each frame: edges, held keys, axis values
		internal static void Update(float dt)
		{
			s_Down.Clear();
			s_Up.Clear();
			s_OverrideUpNow.Clear();
			s_OverrideDownNow.Clear();
			s_InputString = "";
			lock (s_Pending)
			{
				s_OverrideDownNow.UnionWith(s_OverrideDownNext);
				s_OverrideDownNext.Clear();
				List<string> ended = new List<string>();
				foreach (KeyValuePair<string, Override> kv in s_Overrides) if (Time.frameCount > kv.Value.frame && Time.s_Unscaled >= kv.Value.until) ended.Add(kv.Key);
				foreach (string n in ended) { if (s_Overrides[n].value != 0f) s_OverrideUpNow.Add(n); s_Overrides.Remove(n); }
				foreach (KeyValuePair<KeyCode, double> kv in new List<KeyValuePair<KeyCode, double>>(s_ReleaseAt))
					if (Time.s_Unscaled >= kv.Value) { s_Held.Remove(kv.Key); s_Up.Add(kv.Key); s_ReleaseAt.Remove(kv.Key); }
				foreach (KeyValuePair<KeyCode, float> p in s_Pending)
				{
					if (p.Value < 0f) { if (s_Held.Remove(p.Key)) s_Up.Add(p.Key); s_ReleaseAt.Remove(p.Key); continue; }
					if (s_Held.Add(p.Key)) s_Down.Add(p.Key);
					s_ReleaseAt[p.Key] = p.Value > 0f ? Time.s_Unscaled + p.Value : Time.s_Unscaled + 1e-9;
					// Letters are always added in lowercase because Shift is not checked here,
					// while Unity's inputString holds the characters as typed.
					if (p.Key >= KeyCode.A && p.Key <= KeyCode.Z) s_InputString += (char)p.Key;
					else if (p.Key >= KeyCode.Alpha0 && p.Key <= KeyCode.Alpha9) s_InputString += (char)p.Key;
					else if (p.Key == KeyCode.Space) s_InputString += " ";
					else if (p.Key == KeyCode.Return) s_InputString += "\n";
					else if (p.Key == KeyCode.Backspace) s_InputString += "\b";
				}
				s_Pending.Clear();
				s_MouseDelta = s_PendingMouse - s_Mouse;
				s_Mouse = s_PendingMouse;
				s_Scroll = s_PendingScroll;
				s_PendingScroll = 0f;
			}
			foreach (Axis a in Axes)
			{
				if (a.type == 1)
				{
					float d = a.axis == 0 ? s_MouseDelta.x : a.axis == 1 ? s_MouseDelta.y : s_Scroll;
					a.value = d * a.sensitivity * (a.invert ? -1f : 1f);
					continue;
				}
				float t = Target(a);
				if (t == 0f) a.value = Mathf.MoveTowards(a.value, 0f, a.gravity * dt);
				else
				{
					if (a.snap && Math.Sign(a.value) == -Math.Sign(t)) a.value = 0f;
					a.value = Mathf.MoveTowards(a.value, t, a.sensitivity * dt);
				}
				if (Math.Abs(a.value) < a.dead) a.value = 0f;
			}
		}

		internal static void Reset()
		{
			lock (s_Pending)
			{
				s_Held.Clear(); s_Down.Clear(); s_Up.Clear(); s_ReleaseAt.Clear(); s_Pending.Clear(); s_Overrides.Clear();
				s_OverrideDownNow.Clear(); s_OverrideUpNow.Clear(); s_OverrideDownNext.Clear();
				s_Axes = null;
				s_Mouse = s_PendingMouse = new Vector3(640f, 360f, 0f);
				s_MouseDelta = Vector3.zero;
				s_Scroll = s_PendingScroll = 0f;
			}
		}
	}
}
