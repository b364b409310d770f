// The host side of the engine stand-in (not a Unity API): what Unity's player would do around the
// game's code. The start (example/) and the tests run frames, set keys and pads, name the prefs file
// and the scenes folder, and reset everything between tests.
using System;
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
				HashSet<Type> types = new HashSet<Type>();
				foreach (Type t in game.GetTypes())
					for (Type b = t; b != null && b != typeof(object); b = b.BaseType)
						if (!b.ContainsGenericParameters) types.Add(b);
				foreach (Type t in types)
					foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (!f.IsLiteral && !f.IsInitOnly) _statics.Add(new KeyValuePair<FieldInfo, object>(f, f.GetValue(null)));
				return;
			}
			foreach (var s in _statics) s.Key.SetValue(null, s.Value);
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
		public static void Type(string text) { Input.inputString += text; }
		public static void PressAndRun(KeyCode key, float seconds = 0.1f) { Press(key); Run(seconds); }

		public static Gamepad ConnectPad(string name = "Generic Gamepad") { return Gamepad.Connect(name); }
		public static Gamepad Pad(int index = 0) { return Gamepad.all.Count > index ? Gamepad.all[index] : null; }
	}
}
