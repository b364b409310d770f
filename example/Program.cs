// The start: plays Unity's part and no more. It names the prefs file and the platform (a desktop
// player unless `--platform NAME` names another), loads the scene "Game Start" (from a folder of
// scene files when one is given), creates the Rennomex game object, then runs the
// commands read from standard input, one a line, until `quit` or the end of input. A press is down
// for one frame and up for the next, so presses in a row each count.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Engine.Audio;
using Engine.Dialog;
using UnityEngine;

static class Program {
	static int Main(string[] args) {
		Host.Reset(Path.Combine(Environment.CurrentDirectory, "PlayerPrefs.txt"));
		for (int i = 0; i < args.Length; i++)
			if (args[i] == "--platform" && i + 1 < args.Length) Host.platform = (RuntimePlatform)Enum.Parse(typeof(RuntimePlatform), args[++i], true);
			else Host.scenesFolder = args[i];
		Host.LoadFirstScene("Game Start");
		new GameObject("Rennomex").AddComponent<Rennomex>();
		Host.Frame();
		string line;
		while (!Host.quitRequested && (line = Console.ReadLine()) != null) {
			string[] words = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0) continue;
			try {
				if (!Run(words)) break;
			} catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException) {
				Console.WriteLine("? " + line + " (press KEY, hold KEY, release KEY, pad connect, pad press N, pad axis N VALUE, pad disconnect, finger N X Y, lift N, click X Y, wait SECONDS, screen, quit)");
			}
		}
		return 0;
	}

	static bool Run(string[] words) {
		switch (words[0]) {
			case "quit": return false;
			case "press": Host.Press(Key(words[1])); Host.Frames(2); break;
			case "hold": Host.Hold(Key(words[1])); break;
			case "release": Host.Release(Key(words[1])); break;
			case "wait": Host.Run(float.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture)); break;
			case "screen": Screen(); break;
			case "finger": Host.Finger(int.Parse(words[1]), Number(words[2]), Number(words[3])); Host.Frame(); break;
			case "lift": Host.Lift(int.Parse(words[1])); Host.Frames(2); break;
			case "click": Host.Click(Number(words[1]), Number(words[2])); Host.Frames(2); break;
			case "pad":
				if (words[1] == "connect") { Host.ConnectPad(); Host.Frame(); break; }
				Gamepad pad = Host.Pad() ?? throw new ArgumentException("no pad");
				if (words[1] == "disconnect") { pad.Disconnect(); Host.Frame(); }
				else if (words[1] == "press") { pad.Press(int.Parse(words[2])); Host.Frames(2); }
				else if (words[1] == "axis") pad.axes[int.Parse(words[2])] = float.Parse(words[3], System.Globalization.CultureInfo.InvariantCulture);
				else throw new ArgumentException(words[1]);
				break;
			default: throw new ArgumentException(words[0]);
		}
		return true;
	}

	static KeyCode Key(string name) { return (KeyCode)Enum.Parse(typeof(KeyCode), name, true); }
	static float Number(string text) { return float.Parse(text, System.Globalization.CultureInfo.InvariantCulture); }

	// The open dialogs with their labels (the highlighted option of a menu marked ">") and sprites, the
	// other visible labels, the HUD's sprites, the player, the camera and the clips playing: only what
	// NGUI would draw.
	static void Screen() {
		List<UILabel> shown = new List<UILabel>();
		foreach (DialogBase dialog in UnityEngine.Object.FindObjectsOfType<DialogBase>().Where(d => Visible(d.GetComponentsInChildren<UIWidget>()).Any())) {
			Console.WriteLine("[dialog " + dialog.name.Replace("(Clone)", "") + "]");
			SelectionMenu menu = dialog as SelectionMenu;
			foreach (UILabel label in Visible(dialog.GetComponentsInChildren<UILabel>())) {
				bool current = menu != null && menu.labelList.IndexOf(label) == menu.CurrentSelection;
				Console.WriteLine((current ? "  > " : "    ") + label.text);
				shown.Add(label);
			}
			Sprites("  sprites:", dialog);
		}
		foreach (UILabel label in Visible(UnityEngine.Object.FindObjectsOfType<UILabel>()).Except(shown))
			Console.WriteLine("  " + label.text);
		foreach (PlayerHUD hud in UnityEngine.Object.FindObjectsOfType<PlayerHUD>()) Sprites("[hud]", hud);
		Player player = UnityEngine.Object.FindObjectOfType<Player>();
		if (player != null) {
			UISprite sprite = player.GetComponentInChildren<UISprite>();
			Console.WriteLine("[player " + player.name + " at " + player.transform.position + (sprite != null ? " " + sprite.spriteName : "") + "]");
		}
		if (Camera.main != null) Console.WriteLine("[camera at " + Camera.main.transform.position + "]");
		if (AudioManager.DoesSingletonExist()) {
			AudioManager audio = AudioManager.GetInstance();
			string[] clips = new[] { AudioId.MUSIC, AudioId.EFFECTS, AudioId.AMBIENCE }.SelectMany(t => audio.GetPlayingAudio(t)).Select(c => audio.GetAudioName(c)).ToArray();
			if (clips.Length > 0) Console.WriteLine("[playing " + string.Join(", ", clips) + "]");
		}
		// A phone's touch controls with their screen areas (points from the bottom left); a web
		// player's window or full screen.
		TouchControllerExample touch = Rennomex.GetInstance().TouchInput;
		if (touch != null) {
			Console.WriteLine(touch.gameObject.activeInHierarchy ? "[touch controls]" : "[touch controls hidden]");
			foreach (TouchControl c in touch.joysticks.Cast<TouchControl>().Concat(touch.buttons)) {
				Rect a = c.screenArea;
				Console.WriteLine("  " + c.name + ": x " + a.xMin + " to " + a.xMax + ", y " + a.yMin + " to " + a.yMax);
			}
		}
		if (Application.isWebPlayer) Console.WriteLine(UnityEngine.Screen.fullScreen ? "[full screen]" : "[window]");
	}

	static void Sprites(string title, Component root) {
		string[] names = Visible(root.GetComponentsInChildren<UISprite>()).Select(s => s.spriteName).Where(n => !string.IsNullOrEmpty(n)).ToArray();
		if (names.Length > 0) Console.WriteLine(title + " " + string.Join(" ", names));
	}

	// Drawn as NGUI would: enabled, active in the hierarchy, shown, with alpha and its panel's above zero.
	static IEnumerable<T> Visible<T>(IEnumerable<T> widgets) where T : UIWidget {
		return widgets.Where(w => {
			UIPanel panel = w.GetComponentInParent<UIPanel>();
			return w.enabled && w.gameObject.activeInHierarchy && w.Visible && w.alpha > 0f && (panel == null || panel.alpha > 0f)
				&& (!(w is UILabel) || !string.IsNullOrEmpty((w as UILabel).text));
		});
	}
}
