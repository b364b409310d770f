// Stand-in for Unity's Time, Application, Debug, PlayerPrefs and Input (no Unity code): frames come
// from UnityEngine.Host; prefs are a real key store written to the file the host names; the
// platform, keys, joystick state, fingers on the screen and mouse clicks are set by the host.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine {
	public static class Time {
		public const float frameLength = 1f / 60f;
		public static float timeScale = 1f;
		public static float time { get; internal set; }
		public static float unscaledTime { get; internal set; }
		public static int frameCount { get; internal set; }
		/// <summary>
		/// Always a fixed sixtieth of a second times timeScale in this stub, where Unity measures
		/// the real length of the last frame; at timeScale 0.5 it reads 1/120.
		/// </summary>
		public static float deltaTime { get { return frameLength * timeScale; } }
		public static float unscaledDeltaTime { get { return frameLength; } }
		internal static void Reset() { timeScale = 1f; time = 0f; unscaledTime = 0f; frameCount = 0; }
	}

	public enum RuntimePlatform { OSXEditor, OSXPlayer, WindowsPlayer, OSXWebPlayer, OSXDashboardPlayer, WindowsWebPlayer, WindowsEditor = 7, IPhonePlayer, Android = 11, LinuxPlayer = 13 }

	public class AsyncOperation { public bool isDone { get; internal set; } public float progress { get { return isDone ? 1f : 0f; } } }

	public static class Application {
		public static bool isPlaying { get { return true; } }
		public static bool isEditor { get { return false; } }
		public static bool isWebPlayer { get { return platform == RuntimePlatform.WindowsWebPlayer || platform == RuntimePlatform.OSXWebPlayer; } }
		// A desktop player unless the host names another.
		public static RuntimePlatform platform { get; internal set; } = RuntimePlatform.LinuxPlayer;
		public static string loadedLevelName { get; private set; } = "";
		public static int loadedLevel { get; private set; }
		public static bool isLoadingLevel { get { return Scene.pendingLevel != null; } }
		internal static bool quitRequested;

		// Loads at the end of the current frame, as Unity does.
		public static void LoadLevel(string name) { Scene.pendingLevel = name; }
		internal static void FinishLoad() {
			string name = Scene.pendingLevel;
			Scene.pendingLevel = null;
			foreach (GameObject go in Scene.Live())
				if (go.transform.parent == null && !go._keepOnLoad) Scene.DestroyNow(go);
			loadedLevelName = name;
			// Counts loads here, from zero at reset, so the first load gives 1; Unity gives the
			// loaded scene's index in the build settings.
			loadedLevel++;
			if (Host.scenesFolder != null) {
				string file = Path.Combine(Host.scenesFolder, name + ".json");
				if (File.Exists(file)) Prefab.BuildScene(File.ReadAllText(file));
			}
			foreach (GameObject go in Scene.Live())
				foreach (Component c in go._components.ToArray())
					if (c is MonoBehaviour) Scene.Call(c, "OnLevelWasLoaded", loadedLevel);
		}
		internal static void Reset() { loadedLevelName = ""; loadedLevel = 0; quitRequested = false; platform = RuntimePlatform.LinuxPlayer; }
		public static void Quit() {
			if (quitRequested) return;
			quitRequested = true;
			foreach (GameObject go in Scene.Live())
				foreach (Component c in go._components.ToArray())
					if (c is MonoBehaviour) Scene.Call(c, "OnApplicationQuit", null);
		}
		/// <summary>
		/// Only logs the address; Unity opens it in the browser.
		/// </summary>
		public static void OpenURL(string url) { Debug.Log("OpenURL " + url); }
	}

	public enum LogType { Error, Assert, Warning, Log, Exception }

	public static class Debug {
		public static event Action<LogType, string> logged;
		static void Write(LogType type, string text) {
			Console.Out.WriteLine((type == LogType.Log ? "" : type + ": ") + text);
			if (logged != null) logged(type, text);
		}
		public static void Log(object message) { Write(LogType.Log, "" + message); }
		public static void Log(object message, Object context) { Log(message); }
		public static void LogWarning(object message) { Write(LogType.Warning, "" + message); }
		public static void LogWarning(object message, Object context) { LogWarning(message); }
		public static void LogError(object message) { Write(LogType.Error, "" + message); }
		public static void LogError(object message, Object context) { LogError(message); }
		/// <summary>
		/// Logged as an Error here, where Unity logs it as LogType.Exception, so a handler on
		/// logged sees Error.
		/// </summary>
		public static void LogException(Exception e) { Write(LogType.Error, e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace); }
		/// <summary>
		/// Draws nothing in this stub; Unity draws the line in the Scene view.
		/// </summary>
		public static void DrawLine(Vector3 start, Vector3 end, Color color = default(Color), float duration = 0f) {}
	}

	public static class PlayerPrefs {
		static readonly Dictionary<string, string> _values = new Dictionary<string, string>();
		internal static string file;

		internal static void Open(string path) {
			file = path;
			_values.Clear();
			if (path != null && File.Exists(path))
				foreach (string line in File.ReadAllLines(path)) {
					int tab = line.IndexOf('\t');
					if (tab > 0) _values[line.Substring(0, tab)] = line.Substring(tab + 1).Replace("\\n", "\n").Replace("\\\\", "\\");
				}
		}
		public static void Save() {
			if (file != null)
				File.WriteAllLines(file, _values.Select(kv => kv.Key + "\t" + kv.Value.Replace("\\", "\\\\").Replace("\n", "\\n")));
		}
		/// <summary>
		/// Every Set rewrites the whole file at once here, while Unity keeps changes in memory
		/// until Save or quit.
		/// </summary>
		static void Set(string key, string type, string value) { _values[key] = type + value; Save(); }
		static string Get(string key, string type) {
			string v;
			return _values.TryGetValue(key, out v) && v.StartsWith(type) ? v.Substring(type.Length) : null;
		}
		public static void SetInt(string key, int value) { Set(key, "i:", value.ToString(CultureInfo.InvariantCulture)); }
		public static void SetFloat(string key, float value) { Set(key, "f:", value.ToString("R", CultureInfo.InvariantCulture)); }
		public static void SetString(string key, string value) { Set(key, "s:", value); }
		public static int GetInt(string key, int defaultValue = 0) { string v = Get(key, "i:"); return v == null ? defaultValue : int.Parse(v, CultureInfo.InvariantCulture); }
		public static float GetFloat(string key, float defaultValue = 0f) { string v = Get(key, "f:"); return v == null ? defaultValue : float.Parse(v, CultureInfo.InvariantCulture); }
		public static string GetString(string key, string defaultValue = "") { return Get(key, "s:") ?? defaultValue; }
		public static bool HasKey(string key) { return _values.ContainsKey(key); }
		public static void DeleteKey(string key) { _values.Remove(key); Save(); }
		public static void DeleteAll() { _values.Clear(); Save(); }
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
	public struct Touch {
		public int fingerId;
		public Vector2 position;
		public Vector2 deltaPosition;
		public float deltaTime;
		public TouchPhase phase;
	}

	public static class Input {
		internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), previous = new HashSet<KeyCode>();
		internal static readonly HashSet<KeyCode> pressedOnce = new HashSet<KeyCode>();
		public static Vector3 mousePosition;
		// The fingers the host holds on the screen (by id, where each is now), where they were at the
		// last frame, and the touches they make in this frame.
		internal static readonly Dictionary<int, Vector2> fingers = new Dictionary<int, Vector2>(), lastFingers = new Dictionary<int, Vector2>();
		static Touch[] _touches = new Touch[0];
		public static int touchCount { get { return _touches.Length; } }
		public static Touch[] touches { get { return (Touch[])_touches.Clone(); } }
		public static Touch GetTouch(int index) { return _touches[index]; }

		public static bool GetKey(KeyCode key) { return held.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return held.Contains(key) && !previous.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return !held.Contains(key) && previous.Contains(key); }
		public static bool GetKey(string name) { return GetKey(KeyOf(name)); }
		public static bool GetKeyDown(string name) { return GetKeyDown(KeyOf(name)); }
		static KeyCode KeyOf(string name) { return (KeyCode)Enum.Parse(typeof(KeyCode), name.Replace(" ", ""), true); }
		public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }

		// The default axes of a new Unity project: arrows and WASD, the first pad's stick.
		public static float GetAxis(string axisName) {
			// Keys give exactly -1, 0 or 1 here, without Unity's gravity and sensitivity
			// smoothing, and the stick is added to the keys, so the sum can pass 1.
			switch (axisName) {
				case "Horizontal": return Key(KeyCode.RightArrow, KeyCode.D) - Key(KeyCode.LeftArrow, KeyCode.A) + Joy(0);
				case "Vertical": return Key(KeyCode.UpArrow, KeyCode.W) - Key(KeyCode.DownArrow, KeyCode.S) - Joy(1);
			}
			// Any other axis name gives 0 here, where Unity throws an ArgumentException for an
			// axis that is not set up.
			return 0f;
		}
		static float Key(KeyCode a, KeyCode b) { return GetKey(a) || GetKey(b) ? 1f : 0f; }
		static float Joy(int axis) { Gamepad j = Gamepad.all.FirstOrDefault(); return j == null ? 0f : j.axes[axis]; }
		/// <summary>
		/// Only Jump and Fire1 are known, and Fire1 reads left control alone; Unity throws for an
		/// unknown button name, and its default Fire1 also takes the left mouse button.
		/// </summary>
		public static bool GetButton(string name) { return name == "Jump" ? GetKey(KeyCode.Space) || GetKey(KeyCode.JoystickButton0) : name == "Fire1" && GetKey(KeyCode.LeftControl); }
		public static bool GetButtonDown(string name) { return name == "Jump" ? GetKeyDown(KeyCode.Space) || GetKeyDown(KeyCode.JoystickButton0) : name == "Fire1" && GetKeyDown(KeyCode.LeftControl); }

		internal static void BeginFrame() {
			foreach (KeyCode k in pressedOnce) held.Add(k);
			// A finger new this frame began, one that moved since the last frame moved, one lifted ends.
			List<Touch> now = new List<Touch>();
			foreach (KeyValuePair<int, Vector2> f in fingers) {
				Vector2 last;
				bool was = lastFingers.TryGetValue(f.Key, out last);
				Vector2 delta = was ? f.Value - last : Vector2.zero;
				now.Add(new Touch { fingerId = f.Key, position = f.Value, deltaPosition = delta, deltaTime = Time.deltaTime,
					phase = !was ? TouchPhase.Began : delta == Vector2.zero ? TouchPhase.Stationary : TouchPhase.Moved });
			}
			foreach (KeyValuePair<int, Vector2> f in lastFingers)
				if (!fingers.ContainsKey(f.Key)) now.Add(new Touch { fingerId = f.Key, position = f.Value, deltaTime = Time.deltaTime, phase = TouchPhase.Ended });
			_touches = now.OrderBy(t => t.fingerId).ToArray();
			lastFingers.Clear();
			foreach (KeyValuePair<int, Vector2> f in fingers) lastFingers.Add(f.Key, f.Value);
		}
		internal static void EndFrame() {
			foreach (KeyCode k in pressedOnce) held.Remove(k);
			pressedOnce.Clear();
			previous.Clear();
			foreach (KeyCode k in held) previous.Add(k);
			foreach (Gamepad j in Gamepad.all) j.EndFrame();
		}
		internal static void Reset() {
			held.Clear(); previous.Clear(); pressedOnce.Clear(); Gamepad.all.Clear();
			fingers.Clear(); lastFingers.Clear(); _touches = new Touch[0]; mousePosition = Vector3.zero;
		}
	}

	// A game pad as the host plugs it in: buttons and axes set by the host, read by Input and Rewired.
	public class Gamepad {
		public static readonly List<Gamepad> all = new List<Gamepad>();
		public static event Action<Gamepad> connected, disconnected;
		public readonly int id;
		public readonly string name;
		public const int buttonCount = 20, axisCount = 8;
		public readonly bool[] buttons = new bool[buttonCount], previousButtons = new bool[buttonCount];
		public readonly float[] axes = new float[axisCount];
		internal readonly HashSet<int> pressedOnce = new HashSet<int>();
		static int _nextId;
		Gamepad(string name) { id = _nextId++; this.name = name; }
		public static Gamepad Connect(string name = "Generic Gamepad") {
			Gamepad j = new Gamepad(name);
			all.Add(j);
			if (connected != null) connected(j);
			return j;
		}
		public void Disconnect() { all.Remove(this); if (disconnected != null) disconnected(this); }
		public bool GetButtonDown(int b) { return buttons[b] && !previousButtons[b]; }
		public bool GetButtonUp(int b) { return !buttons[b] && previousButtons[b]; }
		public void Press(int b) { pressedOnce.Add(b); buttons[b] = true; }
		internal void EndFrame() {
			foreach (int b in pressedOnce) buttons[b] = false;
			pressedOnce.Clear();
			Array.Copy(buttons, previousButtons, buttonCount);
		}
	}
}
