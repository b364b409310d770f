/*
 * Runs the level's parts end to end through `Level`, one scenario per test, and checks what the
 * player would see. Each test builds the level with `Level.Start`, `Boot` or `Play`; extra objects
 * come from the callback, which runs after the player, camera, HUD and spawns exist and before the
 * first `Host.Frame`. Time moves only through `Host.Frame`, `Host.Run`, `Level.Until` and key
 * presses. `Level.Until` returns false on timeout rather than throwing, so each wait is wrapped in
 * `Assert.True`. Every test ends by checking that `TestGame.errors` stayed empty.
 */
using System.Linq;
using Engine.Audio;
using Engine.Utility;
using UnityEngine;
using Xunit;

// The jobs in a level up to the pickups: level content from Level, driven from GameState by
// messages, key presses and by moving the player into triggers.
public class LevelTests {
	/// <summary>
	/// `Level.Player` puts its only `UISprite` on the grandchild `Art/Sprite`, so the first one
	/// found in the player's hierarchy is the player's sprite.
	/// </summary>
	static UISprite Sprite(Player player) { return player.GetComponentInChildren<UISprite>(); }

	// No save.
	[Fact]
	public void WithoutASaveTheTitleTypesOutThenTheGameInits() {
		// `Start` resets the saved data first, so the game takes the no-save path: the level
		// title, then character select.
		Level.Start();
		Assert.True(Level.Until(() => TestGame.Dialog<ChatDialog>() != null));
		ChatDialog title = TestGame.Dialog<ChatDialog>();
		// After half a second the title must be partly typed: it starts with "LEV" but is not yet
		// the full line, which the next wait then reaches.
		Host.Run(0.5f);
		Assert.StartsWith("LEV", title.label.text);
		Assert.NotEqual("LEVEL 1 - WHO CARES?", title.label.text);
		Assert.True(Level.Until(() => title.label.text == "LEVEL 1 - WHO CARES?"));
		Assert.True(Level.Until(() => Level.Top() is CharacterSelectState));
		Assert.Empty(TestGame.errors);
	}

	// A checkpoint's save.
	[Fact]
	public void ASaveBringsBackLivesHealthPlanetPointsAndItsSpawn() {
		// `Boot`, unlike `Start`, does not reset, so resetting here and then saving makes these
		// values the only save the game loads.
		TestGame.Reset();
		SaveLoad.Save(GameData.HAS_SAVE, true);
		SaveLoad.Save(GameData.CURRENT_LIVES, 4);
		SaveLoad.Save(GameData.CURRENT_HEALTH, 2);
		// The saved points are the string "1"; the asserts below expect the second pickup (index
		// 1) consumed, the first not, and the HUD count at 01.
		SaveLoad.Save(GameData.CURRENT_PLANETPOINTS, "1");
		// Spawn index 1 is the second name passed to `Boot`, "Checkpoint", which `Level.Build`
		// places at x = 1 × 20 = 20; hence the x check near 20 after play starts.
		SaveLoad.Save(GameData.CURRENT_SPAWN, 1);
		PlanetPoint[] points = null;
		// Both pickups are made in the callback, so they exist before the first frame, when the
		// save is applied.
		Level.Content level = Level.Boot(l => points = new[] { Level.Pickup<PlanetPoint>(new Vector3(5f, 0f, 0f)), Level.Pickup<PlanetPoint>(new Vector3(6f, 0f, 0f)) }, "Start", "Checkpoint");
		Assert.True(Level.Until(() => TestGame.Dialog<CharacterSelect>() != null));
		Assert.Equal("04", level.hud.lives.text);
		// Saved health 2 against the player's `maxHealth` of 3 gives two full hearts and one
		// outline.
		Assert.Equal(new[] { "heart", "heart", "heart outline" }, Level.Hearts(level));
		Assert.Equal("01", level.hud.ppAmount.text);
		Assert.True(points[1].IsConsumed && !points[0].IsConsumed);
		Host.Press(KeyCode.Space);
		Assert.True(Level.Until(() => Level.Top() == null));
		Assert.Same(level.Spawn("Checkpoint"), Rennomex.GetInstance().GetLastPlayerSpawn());
		Assert.Equal(20f, level.player.transform.position.x, 0.5f);
		Assert.Empty(TestGame.errors);
	}

	[Fact]
	public void TheControlRoomIntroPlaysThenCharacterSelectOpens() {
		// Each object is found later only by its name, so the asserts after the intro show that it
		// removed them or turned them off.
		Level.Start(l => { new GameObject("Control Room Scene"); new GameObject("HUD"); });
		Assert.True(Level.Until(() => Level.Top() is CinemaState));
		Assert.True(Level.Until(() => TestGame.Dialog<ChatDialog>() != null && TestGame.Dialog<ChatDialog>().label.text == "Systems check complete. Pick a hero and head out."));
		Assert.True(Level.Until(() => Level.Top() is CharacterSelectState));
		Assert.Null(GameObject.Find("Control Room Scene"));
		Assert.Null(GameObject.Find("HUD"));
		Assert.Empty(TestGame.errors);
	}

	// Once the title intro was watched, Jump skips the control room intro (and does nothing
	// during the level title before it).
	[Fact]
	public void JumpSkipsTheControlRoomIntroOnceTheTitleIntroWasWatched() {
		Level.Start(l => { new GameObject("Control Room Scene"); Rennomex.GlobalData.watchedIntroAnimation = true; });
		Assert.True(Level.Until(() => TestGame.Dialog<ChatDialog>() != null));
		TestGame.Press(KeyCode.Space);
		// The second Space comes during the control room's first line; the next assert checks the
		// state right after it, with no wait.
		Assert.True(Level.Until(() => Level.Top() is CinemaState && TestGame.Dialog<ChatDialog>() != null && TestGame.Dialog<ChatDialog>().label.text.StartsWith("Sys")));
		TestGame.Press(KeyCode.Space);
		Assert.IsType<CharacterSelectState>(Level.Top());
		Assert.Empty(TestGame.errors);
	}

	[Fact]
	public void CharacterSelectPicksAHeroSwapsItsAtlasAndStartsPlay() {
		// The player object stays inactive while the character select dialog is open and turns on
		// once play starts.
		Level.Content level = Level.Start();
		Assert.True(Level.Until(() => TestGame.Dialog<CharacterSelect>() != null));
		Assert.False(level.player.gameObject.activeSelf);
		// From the first hero (index 0): right, right, left ends on index 1, which the test
		// expects to be Collin.
		TestGame.Press(KeyCode.RightArrow);
		TestGame.Press(KeyCode.RightArrow);
		TestGame.Press(KeyCode.LeftArrow);
		Host.Press(KeyCode.Space);
		Assert.True(Level.Until(() => Level.Top() == null));
		Assert.Equal("Collin", level.player.name);
		// The player's own atlas is the empty one made in `Level.Player`; picking a hero sets that
		// atlas's replacement to the hero's atlas from Resources.
		Assert.Same(Resources.Load<UIAtlas>("Atlas/PlayerAtlas_Collin"), Sprite(level.player).atlas.replacement);
		Assert.True(level.player.gameObject.activeSelf && level.hud.gameObject.activeSelf);
		Assert.Empty(TestGame.errors);
	}

	// Spawn.
	[Fact]
	public void ASpawnLightsItsAreaTakesTheCameraPlaysItsMusicAndWalksThePlayerIn() {
		Light lamp = null;
		GameObject area = null, gate = null;
		Level.Content level = Level.Play(l => {
			PlayerSpawn start = l.Spawn("Start");
			lamp = new GameObject("Afternoon").AddComponent<Light>();
			area = new GameObject("Area");
			// The area starts inactive and the gate active, so the asserts below show the spawn
			// switched each of them.
			area.SetActive(false);
			gate = new GameObject("Gate");
			start.lightsToEnable.Add(lamp);
			start.gameObjectsToEnable.Add(area);
			start.gameObjectsToDisable.Add(gate);
			start.musicKey = "whocares_8bit";
			start.distanceToWalk = 3f;
		});
		PlayerSpawn spawn = level.Spawn("Start");
		SimpleCharacterInput2 input = level.player.GetComponent<SimpleCharacterInput2>();
		Assert.True(lamp.enabled && area.activeSelf && !gate.activeSelf);
		Assert.Same(spawn.cameraNode, level.camera.GetComponent<CameraVisitor>().currentNode);
		Assert.Contains(AudioManager.GetInstance().GetPlayingAudio(AudioId.MUSIC), a => a.name == "whocares_8bit");
		// Holding Left during the walk-in changes nothing: input is off and the player still moves
		// right, the `directionToWalk` that `Level.Spawn` sets, past x = 1.
		Host.Hold(KeyCode.LeftArrow);
		Host.Run(0.5f);
		Assert.False(input.EnableInput);
		Assert.True(level.player.transform.position.x > 1f);
		Host.Release(KeyCode.LeftArrow);
		// After the 3-unit walk, input returns and the camera settles on the spawn's camera node,
		// past x = 2.
		Host.Run(1f);
		Assert.True(input.EnableInput);
		Assert.Equal(spawn.cameraNode.transform.position.x, level.camera.transform.position.x, 0.1f);
		Assert.True(level.camera.transform.position.x > 2f);
		Assert.Empty(TestGame.errors);
	}

	// Respawn after a death, at the spawn the last checkpoint named.
	[Fact]
	public void AfterADeathThePlayerRespawnsAtTheCheckpointsSpawn() {
		CheckPoint checkpoint = null;
		InstaDeath pit = null;
		Level.Content level = Level.Play(l => {
			checkpoint = new GameObject("Checkpoint").AddComponent<CheckPoint>();
			// The checkpoint at x = 4 and the pit at x = 8 are separate triggers, and each `Move`
			// runs one frame, so the player enters the checkpoint first and then the pit.
			checkpoint.transform.position = new Vector3(4f, 0f, 0f);
			checkpoint.spawn = l.Spawn("Checkpoint");
			GameObject go = new GameObject("Pit");
			go.transform.position = new Vector3(8f, 0f, 0f);
			go.AddComponent<BoxCollider>().isTrigger = true;
			pit = go.AddComponent<InstaDeath>();
		}, "Start", "Checkpoint");
		Host.Run(1f);
		Level.Move(level.player, checkpoint);
		Level.Move(level.player, pit);
		Assert.True(Level.Until(() => Level.Top() is CharacterSelectState && TestGame.Dialog<CharacterSelect>() != null));
		// A fresh run shows 05 lives (see the planet point test); the death leaves 04.
		Assert.Equal("04", level.hud.lives.text);
		Host.Press(KeyCode.Space);
		Assert.True(Level.Until(() => Level.Top() == null));
		// The player respawns at the checkpoint's spawn, x = 20, with health back at 3.
		Assert.Equal(20f, level.player.transform.position.x, 0.5f);
		Assert.Equal(3, level.player.GetComponent<Health>().health);
		Assert.Empty(TestGame.errors);
	}

	[Fact]
	public void RunningJumpingAndLandingSwitchTheAnimations() {
		Level.Content level = Level.Play();
		Player player = level.player;
		UISpriteAnimation animation = player.GetComponentInChildren<UISpriteAnimation>();
		Host.Run(1f);
		Assert.Equal("player_a1_idle", animation.namePrefix);
		float x = player.transform.position.x;
		Host.Hold(KeyCode.RightArrow);
		Host.Run(0.5f);
		Assert.Equal("player_a1_run", animation.namePrefix);
		// Half a second of running moves the player about 3 units, roughly 6 units a second.
		Assert.Equal(x + 3f, player.transform.position.x, 0.2f);
		Host.Release(KeyCode.RightArrow);
		Host.Press(KeyCode.Space);
		Host.Run(0.2f);
		// 0.2 s after the jump the fall animation already shows while the player is still above y
		// = 0.5.
		Assert.Equal("player_a1_fall", animation.namePrefix);
		Assert.True(player.transform.position.y > 0.5f);
		Host.Run(1f);
		Assert.Equal(0f, player.transform.position.y);
		Assert.Equal("player_a1_idle", animation.namePrefix);
		Assert.Empty(TestGame.errors);
	}

	[Fact]
	public void AJumpPadAndAConveyorTakeTheInputAndGiveItBack() {
		JumpPad pad = null;
		Conveyor conveyor = null;
		Level.Content level = Level.Play(l => {
			// The pad's Up node is local (0, 4, 5), world (3, 4, 5). The conveyor starts at (6, 4,
			// 5) with its end at world x = 12. Its belt box (centre local x 3, width 7) spans
			// world x 5.5 to 12.5.
			pad = Level.JumpPad(new Vector3(3f, 0f, 0f), new Vector3(0f, 4f, 5f));
			conveyor = Level.Conveyor(new Vector3(6f, 4f, 5f), new Vector3(6f, 0f, 0f));
		});
		Player player = level.player;
		SimpleCharacterInput2 input = player.GetComponent<SimpleCharacterInput2>();
		Host.Run(1f);
		Level.Move(player, pad);
		Host.Hold(KeyCode.UpArrow);
		TestGame.Press(KeyCode.Space);
		Host.Release(KeyCode.UpArrow);
		Assert.False(input.EnableInput);
		Assert.True(Level.Until(() => input.EnableInput));
		// Launching takes the input away until the player lands exactly on the pad's Up node.
		Assert.Equal(new Vector3(3f, 4f, 5f), player.transform.position);
		Host.Hold(KeyCode.RightArrow);
		Assert.True(Level.Until(() => !input.EnableInput, 1f));
		Host.Release(KeyCode.RightArrow);
		Host.Hold(KeyCode.LeftArrow);
		// Holding Left on the belt does nothing: the conveyor carries the player to its end node
		// at x = 12.
		Host.Run(1.5f);
		Assert.False(input.EnableInput);
		Assert.Equal(12f, player.transform.position.x, 0.01f);
		Host.Release(KeyCode.LeftArrow);
		// x = 14 is past the belt's right edge at 12.5, so leaving the belt gives the input back.
		Level.Move(player, new Vector3(14f, 4f, 5f));
		Assert.True(input.EnableInput);
		Assert.Empty(TestGame.errors);
	}

	// A conveyor with no end node pushes what rests on it along its own direction, turned or not.
	[Fact]
	public void AConveyorWithoutAnEndNodePushesATurnedCrateAlongTheBelt() {
		Conveyor belt = null;
		Rigidbody crate = null;
		Level.Play(l => {
			// The belt at x = 12 with width 8 spans x 8 to 16; the crate starts outside it at x =
			// 30, so moving it to x = 10 is an entry.
			belt = new GameObject("Belt").AddComponent<BoxCollider>().gameObject.AddComponent<Conveyor>();
			belt.transform.position = new Vector3(12f, 0f, 0f);
			belt.GetComponent<BoxCollider>().size = new Vector3(8f, 1f, 1f);
			crate = new GameObject("Crate").AddComponent<BoxCollider>().gameObject.AddComponent<Rigidbody>();
			crate.isKinematic = true;
			crate.transform.position = new Vector3(30f, 0f, 0f);
			crate.transform.eulerAngles = new Vector3(0f, 90f, 0f);
		});
		Level.Move(crate, new Vector3(10f, 0f, 0f));
		Host.Run(0.5f);
		// Turned 90 degrees about y, the crate still moves along x: from 10 to about 12.5 in half
		// a second, with z unchanged.
		Assert.Equal(12.5f, crate.transform.position.x, 0.2f);
		Assert.Equal(0f, crate.transform.position.z, 0.01f);
		Assert.Empty(TestGame.errors);
	}

	// A conveyor whose collider a pause leaves on (the Environment layer's): after it, the next
	// ride is counted again.
	[Fact]
	public void AConveyorRiddenThroughAPauseCountsTheNextRide() {
		Conveyor conveyor = null;
		Level.Content level = Level.Play(l => {
			// The belt box is centred at world x = 6 with width 7, spanning x 2.5 to 9.5, so x =
			// 14 is off it.
			conveyor = Level.Conveyor(new Vector3(3f, 0f, 0f), new Vector3(6f, 0f, 0f));
			conveyor.gameObject.layer = LayerMask.NameToLayer("Environment");
		});
		Player player = level.player;
		Host.Run(1f);
		Level.Move(player, conveyor);
		// Two Return presses pause the game and then resume it while the player is still on the
		// belt.
		TestGame.Press(KeyCode.Return);
		TestGame.Press(KeyCode.Return);
		Host.Run(2f);
		Level.Move(player, new Vector3(14f, 0f, 0f));
		Level.Move(player, conveyor);
		Assert.True(player.IsOnConveyor);
		Assert.Empty(TestGame.errors);
	}

	// A slope (the player tilted past 10 degrees) speeds the run and takes the input; levelling
	// out again, from either side, gives them back.
	[Fact]
	public void LevellingOutFromASlopeGivesTheInputBack() {
		Level.Content level = Level.Play();
		Player player = level.player;
		SimpleCharacterInput2 input = player.GetComponent<SimpleCharacterInput2>();
		float run = player.GetComponent<RaycastCharacterController>().movement.runSpeed;
		Host.Run(1f);
		// A 20-degree tilt is past the 10-degree limit: the input goes off and the run speed
		// becomes 2.5 times its base.
		player.transform.rotation = Quaternion.Euler(0f, 0f, 20f);
		Host.Frame();
		Assert.False(input.EnableInput);
		Assert.Equal(run * 2.5f, player.GetComponent<RaycastCharacterController>().movement.runSpeed);
		// The player levels out from the side opposite the 20-degree tilt, just below zero, and
		// still counts as level.
		player.transform.rotation = Quaternion.Euler(0f, 0f, -0.0005f);
		Host.Run(0.5f);
		Assert.True(input.EnableInput);
		Assert.Equal(run, player.GetComponent<RaycastCharacterController>().movement.runSpeed);
		Assert.Empty(TestGame.errors);
	}

	// A ladder (LadderRB over its rungs) is climbed with Up, snaps the player to its depth, and
	// climbing past its top lets go.
	[Fact]
	public void UpClimbsALadderAtItsDepthAndTheTopLetsGo() {
		LadderRB ladder = null;
		Level.Content level = Level.Play(l => {
			GameObject go = new GameObject("Ladder");
			// The rung box is centred on the ladder at y = 3 with height 6, so it spans y 0 to 6.
			// The ladder's depth is z = 1.
			go.transform.position = new Vector3(4f, 3f, 1f);
			ladder = go.AddComponent<LadderRB>();
			ladder.snapZDistance = 0.5f;
			GameObject rungs = new GameObject("Rungs");
			rungs.transform.SetParent(go.transform, false);
			GameObject step = new GameObject("Step1");
			step.transform.SetParent(rungs.transform, false);
			step.AddComponent<BoxCollider>().size = new Vector3(1f, 6f, 1f);
			step.AddComponent<Ladder>();
		});
		Player player = level.player;
		UISpriteAnimation animation = player.GetComponentInChildren<UISpriteAnimation>();
		Host.Run(1f);
		Level.Move(player, new Vector3(4f, 0.5f, 0f));
		Host.Hold(KeyCode.UpArrow);
		Host.Run(0.5f);
		Assert.Equal("player_a1_climb", animation.namePrefix);
		Assert.True(player.IsClimbing);
		// The player, at z = 0, is snapped to z = 0.5 while climbing.
		Assert.Equal(0.5f, player.transform.position.z, 0.01f);
		Assert.True(Level.Until(() => !player.IsClimbing, 3f));
		Host.Release(KeyCode.UpArrow);
		Host.Run(0.5f);
		// Letting go past the top leaves the player at the box's top, y = 6, and back at depth 0.
		Assert.Equal(6f, player.transform.position.y, 0.1f);
		Assert.Equal(0f, player.transform.position.z, 0.01f);
		Assert.Empty(TestGame.errors);
	}

	[Fact]
	public void RightControlSwingsTheGuitarWithTheAttackColliderOnForTheSwing() {
		Level.Content level = Level.Play();
		Player player = level.player;
		Host.Run(1f);
		TestGame.Press(KeyCode.RightControl);
		// The swing's first sprite and the attack collider are both on right after the press; half
		// a second later the collider is off and idle shows again.
		Assert.Equal("guitar_swing01", Sprite(player).spriteName);
		Assert.True(player.attackCollider.enabled);
		Host.Run(0.5f);
		Assert.False(player.attackCollider.enabled);
		Assert.Equal("player_a1_idle", player.GetComponentInChildren<UISpriteAnimation>().namePrefix);
		Assert.Empty(TestGame.errors);
	}

	// The swing hits a green little brother (one guarding its single node at a walking speed)
	// and one with no walk path that faces the player.
	[Fact]
	public void TheSwingBlowsUpAGreenLittleBrother() {
		GreenLittleBrother brother = null, facing = null;
		Level.Content level = Level.Play(l => {
			brother = Level.GreenLittleBrother(new Vector3(4f, 0f, 0f));
			brother.GetComponent<WalkPath>().speed = 2f;
			facing = Level.GreenLittleBrother(new Vector3(4f, 0f, 0f), false);
		});
		Host.Run(1f);
		// Both brothers stand at x = 4; from x = 2.8 they are 1.2 units away, inside the swing's
		// reach without the player touching them.
		Level.Move(level.player, new Vector3(2.8f, 0f, 0f));
		TestGame.Press(KeyCode.RightControl);
		Assert.False(brother.GetComponentInChildren<UISprite>().enabled || facing.GetComponentInChildren<UISprite>().enabled);
		Assert.NotNull(GameObject.Find("Spark particles(Clone)"));
		// The swing hurts neither side's attacker: health stays 3 while both sprites go off and
		// sparks spawn, and a second later both brothers are inactive.
		Assert.Equal(3, level.player.GetComponent<Health>().health);
		Host.Run(1f);
		Assert.False(brother.gameObject.activeSelf || facing.gameObject.activeSelf);
		Assert.Empty(TestGame.errors);
	}

	[Fact]
	public void PlanetPointsCountOnTheHudAndTheHundredthGivesALife() {
		PlanetPoint[] points = null;
		// 99 points sit between x = 5 and about 5.49, 0.005 apart, and the hundredth sits alone at
		// x = 8.
		Level.Content level = Level.Play(l => points = Enumerable.Range(0, 100).Select(i => Level.Pickup<PlanetPoint>(new Vector3(i < 99 ? 5f + i * 0.005f : 8f, 0f, 0f))).ToArray());
		Host.Run(1f);
		// At x = 5.25 the player takes all 99 at once, which leaves the lives at 05.
		Level.Move(level.player, new Vector3(5.25f, 0f, 0f));
		Host.Run(0.1f);
		Assert.Equal("99", level.hud.ppAmount.text);
		Assert.Equal("05", level.hud.lives.text);
		Level.Move(level.player, points[99]);
		Host.Run(0.1f);
		// The hundredth point adds a life and switches the HUD to its three-digit icon.
		Assert.Equal("100", level.hud.ppAmount.text);
		Assert.True(level.hud.ppIcon3digit.gameObject.activeSelf);
		Assert.Equal("06", level.hud.lives.text);
		Assert.Empty(TestGame.errors);
	}

	[Fact]
	public void AHeartHealsAnExtraLifeCountsAndANoteIsSavedForTheLevel() {
		Heart heart = null;
		ExtraLife life = null;
		Note note = null;
		GreenLittleBrother brother = null;
		Level.Content level = Level.Play(l => {
			heart = Level.Pickup<Heart>(new Vector3(3f, 0f, 0f));
			life = Level.Pickup<ExtraLife>(new Vector3(5f, 0f, 0f));
			note = Level.Pickup<Note>(new Vector3(7f, 0f, 0f));
			brother = Level.GreenLittleBrother(new Vector3(9f, 0f, 0f));
		});
		Player player = level.player;
		Host.Run(1f);
		// Walking into the brother costs one of the three hearts; the heart pickup fills it again.
		Level.Move(player, brother);
		Host.Run(0.1f);
		Assert.Equal(new[] { "heart", "heart", "heart outline" }, Level.Hearts(level));
		Level.Move(player, heart);
		Level.Move(player, life);
		Level.Move(player, note);
		Host.Run(0.1f);
		Assert.Equal(new[] { "heart", "heart", "heart" }, Level.Hearts(level));
		Assert.Equal("06", level.hud.lives.text);
		Assert.Equal("note", level.hud.notes[0].spriteName);
		// The note is stored in the game data under the level's name and the pickup's name,
		// "Note1".
		Assert.True(Rennomex.GetInstance().MyGameData.HasCollectedNote(Level.Name, "Note1"));
		Assert.Empty(TestGame.errors);
	}

	// A PlayerSpawnOverride starts play at once at its spawn, as its hero, in god mode.
	[Fact]
	public void ASpawnOverrideStartsAtItsSpawnAsItsHeroInGodMode() {
		GreenLittleBrother brother = null;
		// Uses `Start`, not `Play`: the override skips character select itself.
		Level.Content level = Level.Start(l => {
			PlayerSpawnOverride spawn = l.Spawn("Boss").gameObject.AddComponent<PlayerSpawnOverride>();
			spawn.enableGodMode = true;
			spawn.player = PlayerSpawnOverride.Character.Marc;
			// The brother at x = 24 is near the Boss spawn (index 1, x = 20); god mode keeps
			// health at 3 when the player is moved onto it.
			brother = Level.GreenLittleBrother(new Vector3(24f, 0f, 0f));
		}, "Start", "Boss");
		Assert.True(Level.Until(() => level.player.gameObject.activeSelf && Level.Top() == null));
		Assert.Equal("Marc", level.player.name);
		Assert.Equal(20f, level.player.transform.position.x, 0.5f);
		Level.Move(level.player, brother);
		Assert.Equal(3, level.player.GetComponent<Health>().health);
		Assert.Empty(TestGame.errors);
	}

	// [map_text:KEY] in a cinema script (test data) shows the text map's text, through GameState,
	// from the map GameState loads and from a mapper the scene holds that names the map.
	[Fact]
	public void ACinemaLineShowsTheTextTheTextMapGives() {
		// Each pass calls `Level.Play`, which resets through `Start`, so the second pass does not
		// see the first pass's level.
		foreach (bool sceneMapper in new[] { false, true }) {
			Engine.Utility.CinemaTrigger trigger = null;
			Level.Content level = Level.Play(l => {
				trigger = new GameObject("Tip").AddComponent<Engine.Utility.CinemaTrigger>();
				trigger.transform.position = new Vector3(4f, 0f, 0f);
				trigger.gameObject.AddComponent<BoxCollider>().isTrigger = true;
				trigger.cinemaKey = "Jump tip";
				// Only the second pass adds a scene mapper; both passes must show the same mapped
				// text.
				if (sceneMapper) new GameObject("Text Map").AddComponent<TextReplaceMapper>().mappingFilename = "Cinema Events/text_map";
			});
			// Holding Right walks the player into the trigger at x = 4, which plays the "Jump tip"
			// cinema.
			Host.Hold(KeyCode.RightArrow);
			Assert.True(Level.Until(() => TestGame.Dialog<ChatDialog>() != null && TestGame.Dialog<ChatDialog>().label.text == "Press SPACE to jump."));
			Host.Release(KeyCode.RightArrow);
			Assert.Empty(TestGame.errors);
		}
	}
}
