using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Engine.Audio;
using Engine.Utility;
using UnityEngine;
using Xunit;

// The jobs in a level (damage, death, checkpoint, teleport, pause, quit, debug menu), on
// level content from Level, driven by key presses and by moving the player into triggers.
public class LevelJobsTests {
	static Health Health(Level.Content level) { return level.player.GetComponent<Health>(); }
	// The shade the screen fade lays over the picture (0 when there is none).
	static float Shade() { return ScreenFade.DoesSingletonExist() ? ScreenFade.GetInstance().guiTexture.color.a : 0f; }
	/// <summary>
	/// Only enabled labels count; an enabled empty one stays in as "".
	/// </summary>
	static string[] PauseMenu(Level.Content level) { return level.hud.menu.labelList.Where(l => l.enabled).Select(l => l.text).ToArray(); }
	/// <summary>
	/// The newest menu with that title, when an older one is still around.
	/// </summary>
	static SelectionMenu Menu(string title) { return UnityEngine.Object.FindObjectsOfType<SelectionMenu>().LastOrDefault(m => m.title != null && m.title.text == title); }
	static object TopState() { return TestGame.TopState(Rennomex.GetInstance()); }

	// Runs frames until the condition holds, noting each state that comes on top of Rennomex's stack.
	static List<Type> Follow(Func<bool> until) {
		List<Type> seen = new List<Type>();
		Level.Until(() => {
			object top = TopState();
			// A type is noted only when it differs from the last, so a state on top for many
			// frames is listed once.
			if (top != null && (seen.Count == 0 || seen[seen.Count - 1] != top.GetType())) seen.Add(top.GetType());
			return until();
		});
		return seen;
	}

	// The scene "Level 1 - Who Cares" as it loads again (no scene file holds it): its content
	// is built once the load is done, before GameState enters.
	static Level.Content Reloaded(Action<Level.Content> more = null, params string[] spawns) {
		int loads = Application.loadedLevel;
		// The load counter must rise, so a level already loaded under the same name does not end
		// the wait.
		Assert.True(Level.Until(() => Application.loadedLevel > loads && Application.loadedLevelName == Level.Name));
		// Built right after the load, so triggers and spawns exist before GameState enters.
		Level.Content level = Level.Build(spawns);
		if (more != null) more(level);
		return level;
	}

	// A pit behind the start, its kill zone a trigger.
	static InstaDeath Pit() {
		GameObject go = new GameObject("Pit");
		go.transform.position = new Vector3(-5f, 0f, 0f);
		// InstaDeath needs a trigger collider to notice the player.
		go.AddComponent<BoxCollider>().isTrigger = true;
		return go.AddComponent<InstaDeath>();
	}

	[Fact]
	public void AnEnemyTakesOneHeartThenTheFlashingHoldsOffMoreAndAPitKillsAtOnce() {
		GreenLittleBrother brother = null;
		InstaDeath pit = null;
		Level.Content level = Level.Play(l => { brother = Level.GreenLittleBrother(new Vector3(6f, 0f, 0f)); pit = Pit(); });
		UISprite sprite = level.player.GetComponentInChildren<UISprite>();
		Host.Run(1f);
		Level.Move(level.player, brother);
		Host.Run(0.1f);
		// One hit takes one of three hearts.
		Assert.Equal(2, Health(level).health);
		Assert.Equal(new[] { "heart", "heart", "heart outline" }, Level.Hearts(level));
		Assert.Contains(AudioManager.GetInstance().GetPlayingAudio("player_damage"), a => a.IsPlaying);
		bool blinked = false;
		for (int i = 0; i < 60; i++) {
			Host.Frame();
			// The flashing hides the sprite on some of these 60 frames.
			blinked |= !sprite.Visible;
		}
		Assert.True(blinked);
		Host.Run(0.7f); // still standing on it: the flashing holds off more until it ends
		Assert.Equal(2, Health(level).health);
		// Still on the brother, the second hit lands as the flashing ends, within 0.3 s.
		Assert.True(Level.Until(() => Health(level).health == 1, 0.3f));
		Level.Move(level.player, new Vector3(2f, 0f, 0f)); // off the brother
		Host.Run(2.1f);
		Level.Move(level.player, pit);
		// The pit takes the last heart at once.
		Assert.Equal(0, Health(level).health);
		Assert.IsType<DeathState>(Level.Top());
		Assert.Equal(new[] { "heart outline", "heart outline", "heart outline" }, Level.Hearts(level));
		Assert.NotEmpty(AudioManager.GetInstance().GetPlayingAudio("died"));
		Assert.Empty(TestGame.errors);
	}

	// Lives left.
	[Fact]
	public void ADeathRingsTheLivesLeftDownByOneThenThePlayerRespawns() {
		InstaDeath pit = null;
		Level.Content level = Level.Play(l => pit = Pit());
		Host.Run(1f);
		Level.Move(level.player, pit);
		// Lives show first as 05, then count down to 04.
		Assert.True(Level.Until(() => level.hud.centerLivesCamera.gameObject.activeSelf));
		Assert.IsType<ShowLivesLeftState>(Level.Top());
		Assert.Equal("05", level.hud.centerLives.text);
		Assert.True(Level.Until(() => level.hud.centerLives.text == "04"));
		Assert.True(Level.Until(() => TestGame.Dialog<CharacterSelect>() != null));
		// The lives view is gone by the time CharacterSelect opens; Space picks the hero and
		// respawns.
		Assert.False(level.hud.centerLivesCamera.gameObject.activeSelf);
		Host.Press(KeyCode.Space);
		Assert.True(Level.Until(() => Level.Top() == null));
		Assert.True(level.player.gameObject.activeSelf);
		// A respawn refills all three hearts.
		Assert.Equal(new[] { "heart", "heart", "heart" }, Level.Hearts(level));
		Assert.Empty(TestGame.errors);
	}

	// With no lives left a death ends the run: the save is cleared and GAME OVER offers CONTINUE and QUIT.
	static Level.Content GameOver() {
		TestGame.Reset();
		SaveLoad.Save(GameData.HAS_SAVE, true);
		// A save with no lives left, so the next death is game over.
		SaveLoad.Save(GameData.CURRENT_LIVES, 0);
		InstaDeath pit = null;
		Level.Content level = Level.Boot(l => pit = Pit());
		Assert.True(Level.Until(() => TestGame.Dialog<CharacterSelect>() != null));
		Host.Press(KeyCode.Space);
		Assert.True(Level.Until(() => Level.Top() == null));
		Assert.Equal("00", level.hud.lives.text);
		Host.Run(1f);
		Level.Move(level.player, pit);
		List<Type> states = new List<Type>();
		// The top state is sampled every frame to show ShowLivesLeftState never came up.
		Assert.True(Level.Until(() => { states.Add(Level.Top()?.GetType()); return Menu("GAME OVER") != null; }));
		Assert.DoesNotContain(typeof(ShowLivesLeftState), states);
		Assert.IsType<GameoverState>(Level.Top());
		Assert.Equal(new[] { "GAME OVER", "CONTINUE", "QUIT" }, TestGame.Labels(Menu("GAME OVER")));
		Assert.False(Rennomex.GetInstance().MyGameData.HasSavedGame());
		return level;
	}

	// Game over.
	[Fact]
	public void AfterGameOverContinueReloadsTheLevelAndQuitGoesToTheTitle() {
		GameOver();
		// Space on CONTINUE, the first row.
		Host.Press(KeyCode.Space);
		Level.Content level = Reloaded();
		Assert.True(Level.Until(() => TestGame.Dialog<ChatDialog>() != null && TestGame.Dialog<ChatDialog>().label.text == "LEVEL 1 - WHO CARES?"));
		Assert.True(Level.Until(() => TestGame.Dialog<CharacterSelect>() != null));
		// Continue starts again with five lives.
		Assert.Equal("05", level.hud.lives.text);

		GameOver();
		// Quit goes to the title, whose intro needs the scene file.
		Host.scenesFolder = Path.Combine(AppContext.BaseDirectory, "Data", "Scenes");
		TestGame.Press(KeyCode.DownArrow);
		Host.Press(KeyCode.Space);
		List<Type> states = Follow(() => TopState() is IntroSceneState);
		// Quitting leaves through LoadLevelState for the title intro.
		Assert.Equal(new[] { typeof(GameState), typeof(LoadLevelState), typeof(IntroSceneState) }, states);
		Assert.Equal("Game Start", Application.loadedLevelName);
		Assert.Empty(TestGame.errors);
	}

	// The checkpoint, its spawn, points and an extra life and an enemy on the way, as the level holds them.
	static CheckPoint Checkpoint(Level.Content level) {
		// Points at x 3, 5 and 7, an extra life at 9, the brother at 11 and the checkpoint at 13.
		for (int i = 0; i < 3; i++) Level.Pickup<PlanetPoint>(new Vector3(3f + 2f * i, 0f, 0f));
		Level.Pickup<ExtraLife>(new Vector3(9f, 0f, 0f));
		Level.GreenLittleBrother(new Vector3(11f, 0f, 0f));
		CheckPoint checkpoint = new GameObject("Checkpoint").AddComponent<CheckPoint>();
		checkpoint.transform.position = new Vector3(13f, 0f, 0f);
		checkpoint.spawn = level.Spawn("Checkpoint");
		return checkpoint;
	}

	[Fact]
	public void ACheckpointSavesTheRunAndContinueFromTheTitleResumesThere() {
		CheckPoint checkpoint = null;
		Level.Content level = Level.Play(l => checkpoint = Checkpoint(l), "Start", "Checkpoint");
		PlanetPoint[] points = UnityEngine.Object.FindObjectsOfType<PlanetPoint>();
		Host.Run(1f);
		// Only the first and third point are taken, so the save has to know which, not how many.
		Level.Move(level.player, points[0]);
		Level.Move(level.player, points[2]);
		Level.Move(level.player, UnityEngine.Object.FindObjectOfType<ExtraLife>());
		// The brother takes a heart: 3 to 2.
		Level.Move(level.player, UnityEngine.Object.FindObjectOfType<GreenLittleBrother>());
		Host.Run(0.1f);
		Level.Move(level.player, checkpoint);
		GameData saved = Rennomex.GetInstance().MyGameData;
		Assert.True(saved.HasSavedGame());
		// 5 lives plus the extra life is 6; 2 hearts; 2 points.
		Assert.Equal(new[] { 6, 2, 2 }, new[] { saved.SavedLives(), saved.SavedHealth(), saved.SavedPlanetPoints().Count });

		TestGame.Restart();
		Host.Run(1f);
		TestGame.Press(KeyCode.Space, 1.5f);
		Assert.Equal("CONTINUE", Menu("GAME START").labelList[0].text);
		Host.Press(KeyCode.Space);
		// The same pickups are built again, so the saved ones can be marked consumed.
		level = Reloaded(l => Checkpoint(l), "Start", "Checkpoint");
		Assert.True(Level.Until(() => TestGame.Dialog<CharacterSelect>() != null));
		Host.Press(KeyCode.Space);
		Assert.True(Level.Until(() => Level.Top() == null));
		// Back at the checkpoint's spawn, not at Start.
		Assert.Equal(20f, level.player.transform.position.x, 0.5f);
		Assert.Equal("06", level.hud.lives.text);
		Assert.Equal(new[] { "heart", "heart", "heart outline" }, Level.Hearts(level));
		Assert.Equal("02", level.hud.ppAmount.text);
		Assert.Equal(new[] { true, false, true }, UnityEngine.Object.FindObjectsOfType<PlanetPoint>().Select(p => p.IsConsumed));
		Assert.Empty(TestGame.errors);
	}

	// A save without a spawn in a level with no spawn named Start starts at its first spawn,
	// and a checkpoint without a spawn (an error) keeps that spawn for the respawn.
	[Fact]
	public void WithNoStartSpawnAndACheckpointWithoutOneThePlayerStillRespawns() {
		TestGame.Reset();
		SaveLoad.Save(GameData.HAS_SAVE, true);
		InstaDeath pit = null;
		CheckPoint checkpoint = null;
		Level.Content level = Level.Boot(l => {
			pit = Pit();
			checkpoint = new GameObject("Checkpoint").AddComponent<CheckPoint>();
			checkpoint.transform.position = new Vector3(4f, 0f, 0f);
		}, "Gate");
		Assert.True(Level.Until(() => TestGame.Dialog<CharacterSelect>() != null));
		Host.Press(KeyCode.Space);
		Assert.True(Level.Until(() => Level.Top() == null));
		// With no Start, the save without a spawn starts at Gate.
		Assert.Same(level.Spawn("Gate"), Rennomex.GetInstance().GetLastPlayerSpawn());
		Host.Run(1f);
		// This checkpoint has no spawn: it logs an error and leaves Gate as the last spawn.
		Level.Move(level.player, checkpoint);
		Level.Move(level.player, pit);
		Assert.True(Level.Until(() => TestGame.Dialog<CharacterSelect>() != null));
		Host.Press(KeyCode.Space);
		Assert.True(Level.Until(() => Level.Top() == null));
		Assert.Same(level.Spawn("Gate"), Rennomex.GetInstance().GetLastPlayerSpawn());
		// Gate sits near x 0.
		Assert.Equal(0f, level.player.transform.position.x, 0.5f);
		Assert.Equal(new[] { "No spawn attached to checkpoint." }, TestGame.errors);
	}

	[Fact]
	public void ATeleportFadesOutRespawnsAtItsDestinationFadesInAndSaves() {
		Teleport teleport = null;
		Level.Content level = Level.Play(l => {
			teleport = new GameObject("Teleport").AddComponent<Teleport>();
			teleport.transform.position = new Vector3(3f, 0f, 0f);
			teleport.destination = l.Spawn("Forest 1");
			teleport.directionToWalk = Vector3.right;
		}, "Start", "Forest 1");
		Host.Run(1f);
		Host.Hold(KeyCode.RightArrow);
		// Walking right reaches the teleport at x 3 within a second.
		Assert.True(Level.Until(() => Level.Top() is TeleportState, 1f));
		Host.Release(KeyCode.RightArrow);
		Assert.True(Level.Until(() => Shade() > 0.45f));
		// The fade-out runs before the player is moved.
		Assert.True(level.player.transform.position.x < 5f);
		Assert.True(Level.Until(() => level.player.transform.position.x > 19f));
		// The shade holds at half while the player is moved.
		Assert.Equal(0.5f, Shade());
		Assert.Equal(20f, level.player.transform.position.x, 0.5f);
		Assert.True(Level.Until(() => Shade() == 0f && Level.Top() == null));
		Assert.Same(level.Spawn("Forest 1"), Rennomex.GetInstance().GetLastPlayerSpawn());
		// The saved spawn is an index into Misc.FindObjectsOfType<PlayerSpawn>().
		Assert.Same(level.Spawn("Forest 1"), Misc.FindObjectsOfType<PlayerSpawn>()[Rennomex.GetInstance().MyGameData.SavedSpawn()]);
		// A teleport costs no life.
		Assert.Equal(5, Rennomex.GetInstance().MyGameData.SavedLives());
		Assert.Empty(TestGame.errors);
	}

	// Every clip playing but the pause sound, at the given share of its type's volume.
	static void Volumes(float share) {
		AudioManager audio = AudioManager.GetInstance();
		// The pause sound is left out, as it is not dimmed with the rest.
		List<AudioController> playing = new[] { AudioId.MUSIC, AudioId.EFFECTS, AudioId.AMBIENCE }.SelectMany(t => audio.GetPlayingAudio(t)).Where(a => a.name != "pause").ToList();
		Assert.Contains(playing, a => a.name == "whocares_8bit");
		Assert.Contains(playing, a => a.name == "cellphone_ring");
		// Within 0.001 of the share times its type's master volume.
		Assert.All(playing, a => Assert.Equal(share * audio.GetTypeMasterVolume(audio.GetAudioType(a)), a.Volume, 0.001f));
	}

	// A pause during the fade-in shades at once; a falling, swaying crate holds still.
	[Fact]
	public void StartPausesTimeAudioAndActorsAndThePauseMenuOpensOptionsAndResumes() {
		GreenLittleBrother brother = null;
		Animation sway = null;
		Level.Content level = Level.Play(l => {
			// The Start spawn sets the music, so a music clip plays.
			l.Spawn("Start").musicKey = "whocares_8bit";
			brother = Level.GreenLittleBrother(new Vector3(6f, 0f, 0f));
			sway = new GameObject("Crate").AddComponent<Animation>();
			// High up with a Rigidbody it falls while the level runs; its 0.7 s clip loops.
			sway.transform.position = new Vector3(-20f, 100f, 0f);
			sway.gameObject.AddComponent<Rigidbody>();
			sway.clip = new AnimationClip { name = "Sway", length = 0.7f, wrapMode = WrapMode.Loop };
			sway.Play();
		});
		Host.Run(0.3f);
		TestGame.Press(KeyCode.Return);
		// Paused 0.3 s in, during the fade-in, the shade is at 0.25 at once.
		Assert.Equal(0.25f, Shade());
		TestGame.Press(KeyCode.Return);
		// Started while unpaused, so the ring is among the clips the pause dims.
		AudioManager.GetInstance().PlayClip("cellphone_ring", true);
		Host.Run(1f);
		Level.Move(level.player, brother);
		Host.Run(1f);
		TestGame.Press(KeyCode.Return);
		Assert.Equal(new[] { "RESUME", "OPTIONS", "QUIT", "" }, PauseMenu(level));
		Assert.Equal(0.25f, Shade());
		Assert.True(level.camera.GetComponent<BlurEffect>().enabled);
		// A pause halves every clip.
		Volumes(0.5f);
		float x = level.player.transform.position.x, y = sway.transform.position.y, t = sway["Sway"].time;
		Host.Hold(KeyCode.RightArrow);
		Host.Run(2f);
		Host.Release(KeyCode.RightArrow);
		Assert.Equal(x, level.player.transform.position.x);
		// Two seconds of holding Right move neither the player, the crate, nor the clip's time.
		Assert.Equal(new[] { y, t }, new[] { sway.transform.position.y, sway["Sway"].time });

		TestGame.Press(KeyCode.DownArrow);
		TestGame.Press(KeyCode.Space, 0.5f);
		Assert.Equal(new[] { "OPTIONS", "DISPLAY", "CONTROLS", "SOUND", "BACK" }, TestGame.Labels(Menu("OPTIONS")));
		// Three Downs from DISPLAY reach BACK, which closes OPTIONS.
		for (int i = 0; i < 3; i++) TestGame.Press(KeyCode.DownArrow);
		TestGame.Press(KeyCode.Space, 0.5f);
		Assert.Null(Menu("OPTIONS"));
		Assert.Equal(new[] { "RESUME", "OPTIONS", "QUIT", "" }, PauseMenu(level));
		// Up from OPTIONS to RESUME.
		TestGame.Press(KeyCode.UpArrow);
		TestGame.Press(KeyCode.Space, 0.5f);
		Assert.Empty(PauseMenu(level));
		Assert.False(level.camera.GetComponent<BlurEffect>().enabled);
		Volumes(1f);
		Assert.Equal(2, Health(level).health);
		// Paused time does not count toward the flashing, so the brother hits again only after the
		// resume.
		Assert.True(Level.Until(() => Health(level).health == 1, 1.1f));
		Host.Hold(KeyCode.RightArrow);
		Host.Run(0.5f);
		Assert.True(level.player.transform.position.x > x + 1f);
		// After the resume the crate falls and the clip moves on.
		Assert.True(sway.transform.position.y < y && sway["Sway"].time != t);
		Host.Release(KeyCode.RightArrow);
		// Return opens the pause menu and closes it again.
		TestGame.Press(KeyCode.Return);
		Assert.NotEmpty(PauseMenu(level));
		TestGame.Press(KeyCode.Return);
		Assert.Empty(PauseMenu(level));
		Assert.Equal(0f, Shade());
		Assert.Empty(TestGame.errors);
	}

	// With the debug menu locked, Down past QUIT stays on QUIT (not on the blank DEBUG row)
	[Fact]
	public void QuitFromThePauseMenuSavesAndTheTitleOffersContinue() {
		GreenLittleBrother brother = null;
		Level.Content level = Level.Play(l => brother = Level.GreenLittleBrother(new Vector3(6f, 0f, 0f)));
		Host.Run(1f);
		Level.Move(level.player, brother);
		Host.Run(0.5f);
		TestGame.Press(KeyCode.Return);
		for (int i = 0; i < 3; i++) TestGame.Press(KeyCode.DownArrow);
		// Three Downs stop on QUIT, index 2.
		Assert.Equal(2, level.hud.menu.CurrentSelection);
		Host.Press(KeyCode.Space);
		List<Type> states = Follow(() => TopState() is MainMenuState && Shade() == 0f);
		Assert.Equal(new[] { typeof(GameState), typeof(LoadLevelState), typeof(MainMenuState) }, states);
		Assert.Null(UnityEngine.Object.FindObjectOfType<DebugMenu>());
		Assert.Equal("Game Start", Application.loadedLevelName);
		GameData saved = Rennomex.GetInstance().MyGameData;
		// Quitting saves the lives and the health left after the hit: 5 and 2.
		Assert.Equal(new[] { 5, 2 }, new[] { saved.SavedLives(), saved.SavedHealth() });
		TestGame.Press(KeyCode.Space, 1.5f);
		Assert.Equal(new[] { "GAME START", "CONTINUE", "NEW GAME", "BACK" }, TestGame.Labels(Menu("GAME START")));
		// The skipped blank row logs this one error.
		Assert.Equal(new[] { "SelectionMenu: Safe exit while searching for non-empty text." }, TestGame.errors);
	}

	[Fact]
	public void TheDebugMenuChangesTheHeroTurnsOnGodModeAndTeleportsToANamedSpawn() {
		GreenLittleBrother brother = null;
		Level.Content level = Level.Play(l => {
			// Saved before the level starts, so the pause menu shows DEBUG.
			SaveLoad.Save(GameData.DEBUG_MODE_UNLOCKED, true);
			brother = Level.GreenLittleBrother(new Vector3(24f, 0f, 0f));
		}, "Start", "Forest 1 (From Waterfall)");
		TestGame.Press(KeyCode.Return);
		Assert.Equal(new[] { "RESUME", "OPTIONS", "QUIT", "DEBUG" }, PauseMenu(level));
		// DEBUG is now the fourth row, reached by three Downs.
		for (int i = 0; i < 3; i++) TestGame.Press(KeyCode.DownArrow);
		TestGame.Press(KeyCode.Space, 0.5f);
		DebugMenu debug = UnityEngine.Object.FindObjectOfType<DebugMenu>();
		// Space on the first row changes the hero to Collin and swaps its atlas.
		TestGame.Press(KeyCode.Space);
		Assert.Equal("TOVI", debug.optionNames[0].text);
		Assert.Equal("Collin", level.player.name);
		Assert.Same(Resources.Load<UIAtlas>("Atlas/PlayerAtlas_Collin"), level.player.GetComponentInChildren<UISprite>().atlas.replacement);
		// Row 4 toggles god mode from NO to YES.
		for (int i = 0; i < 4; i++) TestGame.Press(KeyCode.DownArrow);
		Assert.Equal("NO", debug.optionNames[4].text);
		TestGame.Press(KeyCode.Space);
		Assert.Equal("YES", debug.optionNames[4].text);
		// Up to row 3; Right steps its spawn to "Forest 1", and Space goes there and closes both
		// menus.
		TestGame.Press(KeyCode.UpArrow);
		TestGame.Press(KeyCode.RightArrow);
		Assert.Equal("Forest 1", debug.optionNames[3].text);
		TestGame.Press(KeyCode.Space);
		Assert.Empty(PauseMenu(level));
		Assert.Null(UnityEngine.Object.FindObjectOfType<DebugMenu>());
		Assert.True(Level.Until(() => Level.Top() == null));
		// That spawn lies between x 19.5 and 23.
		Assert.InRange(level.player.transform.position.x, 19.5f, 23f);
		Level.Move(level.player, brother);
		// With god mode on, the brother at x 24 takes no heart.
		Assert.Equal(3, Health(level).health);
		Assert.Empty(TestGame.errors);
	}
}
