// The host side of the engine stand-in (not a Unity API): what Unity's player would do around the
// game's code. The start (example/) and the tests run frames, set keys and pads, name the platform
// (and the display's modes), put fingers on the screen and click the mouse, name the prefs file and
// the scenes folder, and reset everything between tests.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	public static class Host {
		public static string scenesFolder;
		public static string resourcesFolder = System.IO.Path.Combine(AppContext.BaseDirectory, "Resources");
		public static bool quitRequested { get { return Application.quitRequested; } }

		public static void Reset(string prefsFile) {
			ResetStatics();
			Scene.Reset();
			Time.Reset();
			Input.Reset();
			Application.Reset();
			Screen.Reset();
			QualitySettings.Reset();
			Resources.Reset();
			scenesFolder = null;
			PlayerPrefs.Open(prefsFile);
		}

		// A new run of the player starts the game's static fields afresh: they are put back to the
		// values they held at the first reset.
		static List<KeyValuePair<FieldInfo, object>> _statics;
		static void ResetStatics() {
			if (_statics == null) {
				_statics = new List<KeyValuePair<FieldInfo, object>>();
				Assembly game;
				try { game = Assembly.Load("Game"); } catch (System.IO.IOException) { return; }
				HashSet<System.Type> types = new HashSet<System.Type>();
				foreach (System.Type t in game.GetTypes())
					for (System.Type b = t; b != null && b != typeof(object); b = b.BaseType)
						if (!b.ContainsGenericParameters) types.Add(b);
				foreach (System.Type t in types)
					foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (!f.IsLiteral && (!f.IsInitOnly || f.GetValue(null) is IList || f.GetValue(null) is IDictionary))
							_statics.Add(new KeyValuePair<FieldInfo, object>(f, Copy(f.GetValue(null))));
				return;
			}
			foreach (var s in _statics) {
				if (!s.Key.IsInitOnly) { s.Key.SetValue(null, Copy(s.Value)); continue; }
				// A readonly collection gets its first contents back in place.
				object live = s.Key.GetValue(null);
				if (live is IList list && !(live is Array)) { list.Clear(); foreach (object x in (IList)s.Value) list.Add(x); }
				else if (live is IDictionary dict) { dict.Clear(); foreach (DictionaryEntry e in (IDictionary)s.Value) dict.Add(e.Key, e.Value); }
			}
		}
		// Collections are kept as copies, so what a run adds to them is not carried into the next.
		static object Copy(object value) {
			if (value is Array || !(value is IList || value is IDictionary) || value.GetType().GetConstructor(System.Type.EmptyTypes) == null) return value;
			object copy = Activator.CreateInstance(value.GetType());
			if (value is IList list) foreach (object x in list) ((IList)copy).Add(x);
			else foreach (DictionaryEntry e in (IDictionary)value) ((IDictionary)copy).Add(e.Key, e.Value);
			return copy;
		}

		// Unity's first scene: loaded before the first frame.
		public static void LoadFirstScene(string name) {
			Application.LoadLevel(name);
			Application.FinishLoad();
		}

		public static void Frame() {
			Input.BeginFrame();
			Time.unscaledTime += Time.frameLength;
			Time.time += Time.deltaTime;
			Time.frameCount++;
			Scene.Frame();
			Scene.RunGUI();
			Input.EndFrame();
		}
		public static void Frames(int count) { for (int i = 0; i < count && !Application.quitRequested; i++) Frame(); }
		// Runs frames for the given seconds of unscaled time.
		public static void Run(float seconds) { Frames(Mathf.Max(1, Mathf.RoundToInt(seconds / Time.frameLength))); }

		public static void Hold(KeyCode key) { Input.held.Add(key); }
		public static void Release(KeyCode key) { Input.held.Remove(key); }
		// Down for the next frame only.
		public static void Press(KeyCode key) { Input.pressedOnce.Add(key); }

		// A phone or a web player instead of the desktop player (set before the first scene loads).
		public static RuntimePlatform platform { get { return Application.platform; } set { Application.platform = value; } }
		// The modes the display offers, as Screen.resolutions lists them (set before the first scene loads).
		public static Resolution[] resolutions { get { return Screen.resolutions; } set { Screen.resolutions = value; } }
		// Screen points count from the bottom left, as Unity's do. A finger put down stays down, at the
		// point it was last moved to, until it is lifted.
		public static void Finger(int id, float x, float y) { Input.fingers[id] = new Vector2(x, y); }
		public static void Lift(int id) { Input.fingers.Remove(id); }
		// The left mouse button down at the point for the next frame only.
		public static void Click(float x, float y) { Input.mousePosition = new Vector3(x, y, 0f); Press(KeyCode.Mouse0); }

		public static Gamepad ConnectPad(string name = "Generic Gamepad") { return Gamepad.Connect(name); }
		public static Gamepad Pad(int index = 0) { return Gamepad.all.Count > index ? Gamepad.all[index] : null; }
	}
}
