using System.Linq;
using Engine.Audio;
using Engine.Utility;
using UnityEngine;
using Xunit;

// The display, controls and jukebox menus, reached from the title menu by key presses.
public class MenuTests {
	// Moves down the open menu by rows, selects, and waits for what opens (sub-menus open after 1 s).
	static void Choose(int rows, float wait = 1.5f) {
		for (int i = 0; i < rows; i++) TestGame.Press(KeyCode.DownArrow, 0.2f);
		TestGame.Press(KeyCode.Space, wait);
	}

	static void Step(KeyCode key, int rowsDown = 0) {
		for (int i = 0; i < rowsDown; i++) TestGame.Press(KeyCode.DownArrow, 0.2f);
		TestGame.Press(key, 0.3f);
	}

	static int SavedInt(string key) { int v; SaveLoad.Load(key, out v); return v; }
	static string SavedString(string key) { string v; SaveLoad.Load(key, out v); return v; }

	[Fact]
	public void DisplayMenuChangesAndSavesShadowsResolutionAndAntiAliasing() {
		TestGame.Reset();
		TestGame.ToTitle(TestGame.Boot());
		Choose(1);                              // OPTIONS
		Choose(0, 0.5f);                        // DISPLAY
		Assert.Equal(new[] { "OFF", "1920x1080", "OFF" }, TestGame.Dialog<DisplayMenu>().optionValues.Select(l => l.text));

		Step(KeyCode.RightArrow);               // shadows ON: the warning box covers the menu
		Assert.Null(TestGame.Dialog<DisplayMenu>());
		SelectionMenu box = TestGame.Dialog<SelectionMenu>();
		Assert.Equal("SHADOWS", box.title.text);
		Assert.Equal("SHADOWS MAY CAUSE WEIRDNESS. STILL WORKING ON IT.", box.transform.FindChild("text").GetComponent<UILabel>().text);
		Step(KeyCode.Space);
		Assert.True(box == null);
		Assert.Equal(1, SavedInt(GameData.SHADOWS_KEY));

		Step(KeyCode.LeftArrow, 1);             // resolution one down
		Assert.Equal(1600, Screen.width);
		Assert.Equal(3, SavedInt(GameData.RESOLUTION_KEY));

		Step(KeyCode.RightArrow, 1);            // anti-aliasing 2X: the graphics-card hint until OK
		Assert.Equal(2, QualitySettings.antiAliasing);
		Assert.Equal(1, SavedInt(GameData.ANTIALIAS_KEY));
		Assert.Contains("CHECK GFX SETTING", TestGame.Menu());
		Step(KeyCode.Space);
		Assert.Equal(new[] { "ON", "1600x900", "2X" }, TestGame.Dialog<DisplayMenu>().optionValues.Select(l => l.text));
		Assert.Empty(TestGame.errors);

		// The next run's display menu starts from the saved values.
		TestGame.ToTitle(TestGame.Restart());
		Choose(1);
		Choose(0, 0.5f);
		Assert.Equal(new[] { "ON", "1600x900", "2X" }, TestGame.Dialog<DisplayMenu>().optionValues.Select(l => l.text));
		Assert.Equal(1600, Screen.width);
		Assert.Empty(TestGame.errors);
	}

	// A display listing more modes than the menu holds offers its seven largest, smallest first.
	[Fact]
	public void TheDisplayMenuOffersTheLargestModesOfALongList() {
		TestGame.Reset();
		int[] w = { 640, 800, 1024, 1152, 1280, 1280, 1366, 1600, 1920 }, h = { 480, 600, 768, 864, 720, 800, 768, 900, 1080 };
		Host.resolutions = w.Select((x, i) => new Resolution { width = x, height = h[i], refreshRate = 60 }).ToArray();
		TestGame.ToTitle(TestGame.Boot());
		Choose(1);                              // OPTIONS
		Choose(0, 0.5f);                        // DISPLAY
		Assert.Equal("1920x1080", TestGame.Dialog<DisplayMenu>().optionValues[1].text);
		Assert.Equal(1920, Screen.width);
		Step(KeyCode.DownArrow);
		for (int i = 0; i < 7; i++) Step(KeyCode.LeftArrow);
		Assert.Equal("1024x768", TestGame.Dialog<DisplayMenu>().optionValues[1].text);
		Assert.Empty(TestGame.errors);
	}

	[Fact]
	public void ControlsMenuBindsTheNextPadButtonSavesItAndItIsAppliedAgainOnTheNextRun() {
		TestGame.Reset();
		Gamepad pad = Host.ConnectPad();
		TestGame.ToTitle(TestGame.Boot());
		Choose(1);                              // OPTIONS
		Choose(1, 0.5f);                        // CONTROLS
		Assert.Equal(new[] { "BUTTON 10", "BUTTON 0" }, new[] { 2, 4 }.Select(i => TestGame.Dialog<ControlConfigMenu>().buttonLables[i].text));

		Choose(4, 0.5f);                        // JUMP: waits for a pad button
		Assert.Contains("WAITING...", TestGame.Menu());
		pad.Press(5);
		Host.Run(1f);
		Assert.Contains("BUTTON 5", TestGame.Menu());
		Assert.Equal("Button,Positive,Positive,5,0,2", SavedString(GameData.GAMEPAD_A));

		TestGame.Press(KeyCode.UpArrow, 0.2f);
		TestGame.Press(KeyCode.UpArrow, 0.2f);  // UP
		TestGame.Press(KeyCode.Space, 0.5f);
		pad.Press(4);
		Host.Run(1f);
		Assert.Equal("BUTTON 4", TestGame.Dialog<ControlConfigMenu>().buttonLables[2].text);
		Assert.Equal("Button,Positive,Positive,4,0,1", SavedString(GameData.GAMEPAD_UP));
		Assert.False(SaveLoad.HasData(GameData.GAMEPAD_DOWN));
		Assert.Empty(TestGame.errors);

		// The next run: the pad plugged in gets the saved buttons.
		Rennomex game = TestGame.Restart();
		pad = Host.ConnectPad();
		pad.buttons[5] = pad.buttons[4] = true;
		Host.Frame();
		Assert.True(game.JumpButton);
		Assert.Equal(1f, game.JoypadVertical);
		Assert.Empty(TestGame.errors);
	}

	[Fact]
	public void JukeboxPlaysOnlyWhenCollectedNotesUnlockedTheTracks() {
		TestGame.Reset();
		TestGame.ToTitle(TestGame.Boot());
		Choose(2);                              // JUKEBOX
		Choose(1, 0.2f);                        // PLAY, no notes: only the refusal sound
		Assert.False(TestGame.Playing("whocares_8bit") || TestGame.Playing("whocares_album"));
		Assert.True(TestGame.Playing("player_damage"));
		TestGame.Press(KeyCode.UpArrow, 0.2f);
		TestGame.Press(KeyCode.Space, 1.5f);    // BACK

		SaveLoad.Save(Rennomex.GlobalData.level1WhoCares + GameData.NOTE1, true);
		SaveLoad.Save(Rennomex.GlobalData.level1WhoCares + GameData.NOTE2, true);
		Choose(0);                              // JUKEBOX again (the title keeps its row)
		Choose(1, 0.2f);                        // PLAY: both tracks run, the first one heard
		Assert.Contains("PAUSE", TestGame.Menu());
		Assert.Equal(1f, AudioManager.GetInstance().GetPlayingAudio("whocares_8bit").Single().Volume);
		Assert.Equal(0f, AudioManager.GetInstance().GetPlayingAudio("whocares_album").Single().Volume);
		TestGame.Press(KeyCode.DownArrow, 0.2f); // the second track
		Assert.Equal(0f, AudioManager.GetInstance().GetPlayingAudio("whocares_8bit").Single().Volume);
		Assert.Equal(1f, AudioManager.GetInstance().GetPlayingAudio("whocares_album").Single().Volume);
		Assert.Empty(TestGame.errors);
	}
}
