using System;
using System.Collections.Generic;
using System.Linq;
using Engine.Audio;
using Engine.Dialog;
using Engine.Messaging;
using Engine.Utility;
using UnityEngine;
using Xunit;
using D = Rennomex.CommonDialogs;

// The dialog prefabs under Resources/Prefabs/Dialogs and the atlases under Resources/Atlas.
public class ResourcesTests {
	class Observer : IMessageReceiver {
		public readonly List<string> messages = new List<string>();
		public void OnMessage(string message, object data) { messages.Add(message); }
	}

	// The component each registered dialog's opener expects on its root.
	static readonly Dictionary<D, Type> expected = new Dictionary<D, Type> {
		{ D.YesNo, typeof(YesNoDialog) },
		{ D.Gameover, typeof(SelectionMenu) },
		{ D.Chat, typeof(ChatDialog) },
		{ D.CharacterSelect, typeof(CharacterSelect) },
		{ D.CinemaFrame, typeof(CinemaFrame) },
		{ D.TheyShallComeToUs, typeof(ChatDialog) },
		{ D.MainMenu, typeof(SelectionMenu) },
		{ D.GameStartMenu, typeof(SelectionMenu) },
		{ D.DisplayMenu, typeof(DisplayMenu) },
		{ D.ControlsMenu, typeof(SelectionMenu) },
		{ D.OptionsMenu, typeof(SelectionMenu) },
		{ D.ResolutionMenu, typeof(ScreenResolutionIndexer) },
		{ D.InputDeviceMenu, typeof(SelectionMenu) },
		{ D.SoundsMenu, typeof(SoundMenu) },
		{ D.SettingsMenu, typeof(SettingsMenu) },
		{ D.ControlConfigMenu, typeof(ControlConfigMenu) },
		{ D.GenericMenu3, typeof(SelectionMenu) },
		{ D.GenericMenu4, typeof(SelectionMenu) },
		{ D.TutorialDialog, typeof(DialogBase) },
		{ D.CenteredTransparentDialog, typeof(ChatDialog) },
		{ D.Jukebox, typeof(Jukebox) },
		{ D.SkipTip, typeof(DialogBase) },
		{ D.NewGameQuestion, typeof(SelectionMenu) },
		{ D.DebugMenu, typeof(DebugMenu) },
		{ D.Credits, typeof(CreditsMenu) },
		{ D.GamepadDetection, typeof(DialogBase) },
	};

	static IEnumerable<int> Registered() {
		var field = typeof(DialogManager).GetField("_dialogs", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
		return ((Dictionary<int, DialogBase>)field.GetValue(DialogManager.GetInstance())).Keys.ToList();
	}

	// Opens the dialog as its opener does, runs a few frames, closes it; the error lines it caused.
	static void OpenAndClose(D id, List<string> failures) {
		TestGame.errors.Clear();
		DialogBase dialog = DialogManager.GetInstance().OpenDialog((int)id, new Observer());
		if (dialog == null) { failures.Add(id + ": not opened"); return; }
		if (dialog.gameObject.GetComponent(expected[id]) == null) failures.Add(id + ": no " + expected[id].Name + " on the root");
		if (dialog.gameObject.layer != LayerMask.NameToLayer("Dialogs")) failures.Add(id + ": not on layer Dialogs");
		Host.Run(0.2f);
		dialog.Close();
		Host.Run(1f);
		if (dialog != null) failures.Add(id + ": still open a second after Close");
		foreach (string e in TestGame.errors) failures.Add(id + ": " + e);
	}

	[Fact]
	public void EveryRegisteredDialogLoadsAndOpensWithItsComponent() {
		TestGame.Reset();
		TestGame.Boot();
		Assert.Empty(TestGame.errors);
		Assert.Equal(expected.Keys.Select(k => (int)k).OrderBy(k => k), Registered().OrderBy(k => k));

		List<string> failures = new List<string>();
		foreach (D id in expected.Keys)
			if (id != D.DebugMenu) OpenAndClose(id, failures);

		// The debug menu opens from the pause screen during play: it reads the player and the HUD's
		// FPS text, so it is opened where both exist (a mockup scene finds its player in the scene;
		// the player is held still, as under the pause screen, since it has no level around it).
		TestGame.Restart("Mockups");
		GameObject player = new GameObject("Player");
		new GameObject("Sprite").transform.parent = player.transform;
		player.transform.GetChild(0).gameObject.AddComponent<UISprite>();
		player.AddComponent<Player>().enabled = false;
		new GameObject("FPS text");
		Host.Frame();
		Assert.True(TestGame.errors.Count == 0, string.Join("\n", TestGame.errors));
		OpenAndClose(D.DebugMenu, failures);

		Assert.True(failures.Count == 0, string.Join("\n", failures));
	}

	// Closing every dialog closes each one once; the cinema bars slide out first.
	[Fact]
	public void CloseAllDialogsClosesEachOpenDialog() {
		TestGame.Reset();
		TestGame.Boot();
		DialogBase bars = DialogManager.GetInstance().OpenDialog((int)D.CinemaFrame, new Observer());
		DialogBase box = DialogManager.GetInstance().OpenDialog((int)D.YesNo, new Observer());
		Host.Frame();
		DialogManager.GetInstance().CloseAllDialogs();
		Host.Run(1f);
		Assert.True(bars == null && box == null);
		Assert.Empty(TestGame.errors);
	}

	[Fact]
	public void SoundMenuSavesTheMusicVolumeWhenItsSliderMoves() {
		TestGame.Reset();
		TestGame.Boot();
		DialogBase dialog = DialogManager.GetInstance().OpenDialog((int)D.SoundsMenu, new Observer());
		SoundMenu sound = dialog.GetComponent<SoundMenu>();
		Host.Frame();

		sound.sliderMusic.value = 0.25f;
		float saved;
		SaveLoad.Load(GameData.AUDIO_MUSIC_KEY, out saved);
		Assert.Equal(0.25f, saved);
		Assert.Equal(0.25f, sound.sliderMusic.foregroundWidget.GetComponent<UISprite>().fillAmount);

		// As the menu does when MUSIC is highlighted: the stick then moves the slider.
		sound.sliderMusic.enabled = true;
		Host.Hold(KeyCode.LeftArrow);
		Host.Run(0.1f);
		Host.Release(KeyCode.LeftArrow);
		Assert.True(sound.sliderMusic.value < 0.25f);
		SaveLoad.Load(GameData.AUDIO_MUSIC_KEY, out saved);
		Assert.Equal(sound.sliderMusic.value, saved);
		Assert.Empty(TestGame.errors);

		// The next run starts with the saved music volume and the effects volume untouched.
		TestGame.Restart();
		Assert.Equal(saved, AudioManager.GetInstance().GetTypeMasterVolume(AudioId.MUSIC));
		Assert.Equal(1f, AudioManager.GetInstance().GetTypeMasterVolume(AudioId.EFFECTS));
	}
}
