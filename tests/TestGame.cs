using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Engine.Dialog;
using UnityEngine;

// Starts the game the way the start (example/) does, and reads back what the player would see.
public static class TestGame {
	public static readonly List<string> errors = new List<string>();
	static string _prefs;

	static TestGame() {
		Debug.logged += (type, text) => { if (type == LogType.Error || type == LogType.Exception) errors.Add(text); };
	}

	// A fresh run with no saved data.
	public static void Reset() {
		_prefs = Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid().ToString("N") + ".txt");
		Host.Reset(_prefs);
		errors.Clear();
	}

	// A new run of the program on the same prefs file.
	public static Rennomex Restart(string scene = "Game Start") {
		Host.Reset(_prefs);
		return Boot(scene);
	}

	// A new run of the program on the same prefs file, before its first scene loads.
	public static void NewRun() { Host.Reset(_prefs); }

	// Loads the scene and creates the Rennomex object, as Unity would start it.
	public static Rennomex Boot(string scene = "Game Start") {
		Host.LoadFirstScene(scene);
		Rennomex game = new GameObject("Rennomex").AddComponent<Rennomex>();
		Host.Frame();
		return game;
	}

	public static void Press(KeyCode key, float thenSeconds = 0.1f) { Host.Press(key); Host.Run(thenSeconds); }

	// From boot (no save: the tutorial first) to the title menu.
	public static Rennomex ToTitle(Rennomex game) {
		Host.Run(1.1f);
		Press(KeyCode.Space, 2f);
		return game;
	}

	// The newest open (active) object holding a T: what the player sees on top.
	public static T Dialog<T>() where T : Component { return UnityEngine.Object.FindObjectsOfType<T>().LastOrDefault(); }

	// The labels of the menu on top.
	public static string[] Menu() { return Labels(Dialog<SelectionMenu>()); }

	public static bool Playing(string clip) { return Engine.Audio.AudioManager.GetInstance().GetPlayingAudio(clip).Count > 0; }

	public static string[] Labels(Component root) {
		return root.GetComponentsInChildren<UILabel>().Select(l => l.text).Where(t => !string.IsNullOrEmpty(t)).ToArray();
	}

	public static object TopState(Rennomex game) {
		var machine = (Engine.StateMachine.StateMachine)typeof(Rennomex).GetField("_stateMachine", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(game);
		return machine.Peek();
	}
}
