/*
 * Plays the front end with keys and time: TestGame boots and resets the game, Press sends a key,
 * and Host.Run advances the clock so dialogs, fades and level loads can finish. ToTitle gives a
 * game already at the title menu, while ToIntro asks for the title with its intro, the way a
 * level's exit does. Most tests end by checking that nothing was logged to TestGame.errors, so an
 * exception raised inside a lifecycle call fails the test even when the screen looks right.
 */
using System.IO;
using System.Linq;
using Engine.Audio;
using Engine.Utility;
using UnityEngine;
using Xunit;

// The front end of the scene "Game Start", driven by keys as a player would.
public class FrontEndTests {
	static Rennomex ToTitle() {
		TestGame.Reset();
		return TestGame.ToTitle(TestGame.Boot());
	}

	static Rennomex ToIntro() {
		TestGame.Reset();
		// Resources.Load looks for what the build lacks in a Resources folder under this scenes
		// folder, which is where the scene's own files are found.
		Host.scenesFolder = Path.Combine(System.AppContext.BaseDirectory, "Data", "Scenes");
		Rennomex game = TestGame.Boot();
		// A level's exit asks for the title with its intro.
		game.OnMessage(GameState.OnGameExit, true);
		// A level asked for is finished at the end of a frame, so time must run before the loaded
		// level and the intro are checked.
		Host.Run(0.5f);
		return game;
	}

	[Fact]
	public void BootLoadsTheListsAndOpensTheTutorialWhenNothingIsSaved() {
		TestGame.Reset();
		Rennomex game = TestGame.Boot();
		// With nothing saved, boot goes to the tutorial rather than the title menu.
		Assert.IsType<TutorialState>(TestGame.TopState(game));
		Assert.Equal("Tutorial(Clone)", TestGame.Dialog<Engine.Dialog.StaticDialog>().name);
		Assert.NotNull(AudioManager.GetInstance().GetClip("gamestart_loop"));
		Assert.Empty(TestGame.errors);
	}

	[Fact]
	public void TheTutorialTakesJumpAfterASecondAndGoesOnByItselfAtTen() {
		TestGame.Reset();
		Rennomex game = TestGame.Boot();
		// This first Space comes before the tutorial takes Jump, so the tutorial stays; the second
		// one below opens the main menu.
		TestGame.Press(KeyCode.Space, 1.2f);
		Assert.IsType<TutorialState>(TestGame.TopState(game));
		TestGame.Press(KeyCode.Space, 2f);
		Assert.IsType<MainMenuState>(TestGame.TopState(game));
		Assert.Equal(new[] { "GAME START", "OPTIONS", "JUKEBOX", "QUIT" }, TestGame.Menu());

		TestGame.Reset();
		game = TestGame.Boot();
		// With no input, 12 s passes the ten seconds after which the tutorial moves on by itself.
		Host.Run(12f);
		Assert.IsType<MainMenuState>(TestGame.TopState(game));
	}

	[Fact]
	public void TheTitleIntroPlaysWhenTheSceneHasOneAndStartSkipsIt() {
		Rennomex game = ToIntro();
		Assert.Equal("Game Start", Application.loadedLevelName);
		Assert.IsType<IntroSceneState>(TestGame.TopState(game));
		TestGame.Press(KeyCode.Return, 2f);
		Assert.IsType<MainMenuState>(TestGame.TopState(game));
		// Skipping must not leave the intro scene and the control room scene loaded together.
		Assert.False(GameObject.Find("Intro Scene") != null && GameObject.Find("Control Room Scene") != null);
		Assert.Empty(TestGame.errors);
	}

	[Fact]
	public void TheCheatCodeDuringTheIntroSavesEveryUnlockAndPlays1up() {
		ToIntro();
		// Up, down, left, right twice, then Space, each followed by 0.1 s, all entered while the
		// intro is still up.
		foreach (KeyCode key in new[] { KeyCode.UpArrow, KeyCode.DownArrow, KeyCode.LeftArrow, KeyCode.RightArrow, KeyCode.UpArrow, KeyCode.DownArrow, KeyCode.LeftArrow, KeyCode.RightArrow, KeyCode.Space })
			TestGame.Press(key, 0.1f);
		Assert.True(SaveLoad.HasData(GameData.CHALLENGE_MODE_UNLOCKED));
		Assert.True(SaveLoad.HasData(GameData.DEBUG_MODE_UNLOCKED));
		Assert.True(SaveLoad.HasData(Rennomex.GlobalData.level1WhoCares + GameData.NOTE1));
		Assert.NotEmpty(AudioManager.GetInstance().GetPlayingAudio("1up"));
	}

	[Fact]
	public void TheTitleMenuMovesSelectsAndCancels() {
		ToTitle();
		// One DownArrow moves from GAME START, row 0, to OPTIONS, row 1; Space opens it and Return
		// goes back to the title menu.
		TestGame.Press(KeyCode.DownArrow);
		Assert.Equal(1, TestGame.Dialog<SelectionMenu>().CurrentSelection);
		TestGame.Press(KeyCode.Space, 1.5f);
		Assert.Equal(new[] { "OPTIONS", "DISPLAY", "CONTROLS", "SOUND", "BACK" }, TestGame.Menu());
		TestGame.Press(KeyCode.Return, 1.5f);
		Assert.Equal(new[] { "GAME START", "OPTIONS", "JUKEBOX", "QUIT" }, TestGame.Menu());
		Assert.Empty(TestGame.errors);
	}

	[Fact]
	public void GameStartOffersTheRunsAndNewGameLoadsTheLevel() {
		ToTitle();
		TestGame.Press(KeyCode.Space, 1.5f);
		Assert.Equal(new[] { "GAME START", "NEW GAME", "BACK" }, TestGame.Menu());
		// Space picks NEW GAME, the selected row, which loads the first level and puts the game
		// state on top.
		TestGame.Press(KeyCode.Space, 1.5f);
		Assert.Equal(Rennomex.GlobalData.level1WhoCares, Application.loadedLevelName);
		Assert.IsType<GameState>(TestGame.TopState(Rennomex.GetInstance()));

		SaveLoad.Save(GameData.HAS_SAVE, true);
		SaveLoad.Save(GameData.CHALLENGE_MODE_UNLOCKED, true);
		Rennomex game = TestGame.Restart();
		Host.Run(1f);
		Assert.IsType<MainMenuState>(TestGame.TopState(game));
		TestGame.Press(KeyCode.Space, 1.5f);
		Assert.Equal(new[] { "GAME START", "CONTINUE", "NEW GAME", "CHALLENGE", "BACK" }, TestGame.Menu());
		// With a save, CONTINUE comes first, so one DownArrow reaches NEW GAME, which now asks YES
		// or NO before overwriting.
		TestGame.Press(KeyCode.DownArrow);
		TestGame.Press(KeyCode.Space, 0.5f);
		Assert.Equal(new[] { "YES", "NO" }, TestGame.Menu().Skip(TestGame.Menu().Length - 2));
	}

	[Fact]
	public void QuitFromTheTitleFadesAndEndsTheProgram() {
		ToTitle();
		// Three DownArrows reach QUIT, the fourth row; quitting waits for a fade, so it is
		// requested only after another second.
		for (int i = 0; i < 3; i++) TestGame.Press(KeyCode.DownArrow, 0.3f);
		TestGame.Press(KeyCode.Space, 0.5f);
		Assert.False(Host.quitRequested);
		Host.Run(1f);
		Assert.True(Host.quitRequested);
	}
}
