/*
 * Plays the story content end to end: each test builds level objects inside a Level.Play,
 * Level.Boot or Challenge callback, then drives the game with key presses and by moving the player
 * or props into colliders, waiting on conditions with Level.Until. Builders such as GateTour,
 * Wizard and Arena hand back the parts a test checks later. Shock, Defeat, BeatTheBoss, Credits
 * and Submit chain the shared steps of the boss fight and the credits form. Checks read the open
 * chat line, the top game state, the open dialogs, the audio playing and the saved keys, and most
 * tests end by asserting that no errors were logged.
 */
using System.Linq;
using Engine.Audio;
using Engine.Cameras;
using Engine.Dialog;
using Engine.Utility;
using UnityEngine;
using Xunit;

// The story jobs: cinema scripts, NPC chat, the wizard, the boss, the ending, the credits
// and challenge mode, in level content from Level (its own cinema scripts in Level.Folder), driven by
// key presses and by moving the player into triggers.
public class StoryTests {
	/// <summary>
	/// Gives null when no chat dialog is open and the label's text otherwise; tests compare it with
	/// whole lines and with "" for an emptied box.
	/// </summary>
	static string Chat() { ChatDialog d = TestGame.Dialog<ChatDialog>(); return d == null ? null : d.label.text; }
	// Jump once the line has ended (a line's end takes input after a second).
	static void Next() { Host.Run(1.5f); TestGame.Press(KeyCode.Space); }
	/// <summary>
	/// True when a clip of exactly this name plays as music, effects or ambience.
	/// </summary>
	static bool Playing(string clip) { return new[] { AudioId.MUSIC, AudioId.EFFECTS, AudioId.AMBIENCE }.Any(t => AudioManager.GetInstance().GetPlayingAudio(t).Any(a => a.name == clip)); }

	// A level with the gate tour: a cinema trigger, the gate it shuts and opens, the lookout node.
	static Level.Content GateTour(out CinemaTrigger trigger, out GameObject gate, string key = "Gate Tour") {
		// Locals stand in for the out parameters, because a C# lambda cannot assign an out
		// parameter; they are copied out after the callback has run.
		CinemaTrigger t = null;
		GameObject g = null;
		Level.Content level = Level.Play(l => {
			t = new GameObject("Tour").AddComponent<CinemaTrigger>();
			t.transform.position = new Vector3(4f, 0f, 0f);
			t.gameObject.AddComponent<BoxCollider>().isTrigger = true;
			t.cinemaKey = key;
			g = new GameObject("Gate");
			g.AddComponent<GameObjectBookkeeping>();
			new GameObject("Phone");            // the first line's speaker, a prop with no Actor
			CameraNode lookout = new GameObject("Lookout").AddComponent<CameraNode>();
			lookout.transform.position = new Vector3(40f, 5f, -10f);
			// With all three axes frozen, the first test expects the camera at exactly this node's
			// position.
			lookout.freezePosX = lookout.freezePosY = lookout.freezePosZ = true;
		});
		trigger = t;
		gate = g;
		Host.Run(1f);
		Level.Move(level.player, trigger);
		return level;
	}

	// The player walks right for half a second; true when it moved.
	static bool Walks(Player player) {
		float x = player.transform.position.x;
		Host.Hold(KeyCode.RightArrow);
		Host.Run(0.5f);
		Host.Release(KeyCode.RightArrow);
		// A gain of more than one unit is needed, so a player held by a script or chat reads
		// false.
		return player.transform.position.x > x + 1f;
	}

	[Fact]
	public void ACinemaScriptTypesItsLinesSwitchesObjectsPlaysSoundMovesTheCameraThenGivesControlBack() {
		CinemaTrigger trigger;
		GameObject gate;
		Level.Content level = GateTour(out trigger, out gate);
		Host.Run(0.5f);
		Assert.IsType<CinemaState>(Level.Top());
		Assert.StartsWith("The gate", Chat());
		// Half a second in, the first line is still being typed: its start is right but the line
		// is not yet whole.
		Assert.NotEqual("The gate is shut for now.", Chat());
		Assert.Contains("PRESS ESC/START TO SKIP", TestGame.Labels(TestGame.Dialog<StaticDialog>()));
		Assert.False(gate.activeSelf);
		Assert.True(Playing("cellphone_ring"));
		Assert.Equal(new Vector3(40f, 5f, -10f), level.camera.transform.position);
		// The script holds the player while it runs.
		Assert.False(Walks(level.player));
		Assert.True(Level.Until(() => Chat() == "The gate is shut for now."));
		// Two more seconds show the finished line waits for input instead of moving on.
		Host.Run(2f);
		Assert.Equal("The gate is shut for now.", Chat());
		// This Space runs the step that switches the gate back on and leaves the box blank; the
		// next Space starts the following line.
		TestGame.Press(KeyCode.Space);
		Assert.True(gate.activeSelf);
		Assert.Equal("", Chat());
		TestGame.Press(KeyCode.Space);
		Host.Run(0.2f);
		Assert.StartsWith("It", Chat());
		Assert.True(Level.Until(() => Chat() == "It is open again."));
		Next();
		Assert.True(Level.Until(() => Level.Top() == null));
		Assert.Null(TestGame.Dialog<ChatDialog>());
		Assert.True(Walks(level.player));
		// The trigger's collider is off after the script, so walking back in does not replay the
		// tour.
		Assert.False(trigger.collider.enabled);
		Assert.Empty(TestGame.errors);
	}

	[Fact]
	public void StartSkipsTheRestOfASkippableScript() {
		CinemaTrigger trigger;
		GameObject gate;
		Level.Content level = GateTour(out trigger, out gate);
		Host.Run(0.5f);
		// Return ends a skippable script, as the on-screen hint offers.
		TestGame.Press(KeyCode.Return);
		Assert.True(Level.Until(() => Level.Top() == null, 3f));
		Assert.Null(TestGame.Dialog<ChatDialog>());
		Assert.Null(TestGame.Dialog<StaticDialog>());
		// The gate stays shut: the skip does not run the later step that reopened it in the full
		// play.
		Assert.False(gate.activeSelf);
		Assert.True(Walks(level.player));
		Assert.Empty(TestGame.errors);
	}

	// A loosely written script (test data) still plays: the line before the box type is skipped
	// with its error, the wait of no time goes on, the line after a closed box opens a new one, the
	// sign turns in place and its bare flip clears; then Start ends it, no couch mark being left.
	[Fact]
	public void ALooselyWrittenScriptPlaysThroughAndItsCouchSkipWithNoMarkLeftEndsIt() {
		UISprite sign = null;
		Level.Content level = Level.Play(l => {
			CinemaTrigger trigger = new GameObject("Sign Post").AddComponent<CinemaTrigger>();
			trigger.transform.position = new Vector3(4f, 0f, 0f);
			trigger.gameObject.AddComponent<BoxCollider>().isTrigger = true;
			trigger.cinemaKey = "Sign Turn";
			sign = new GameObject("Sign").AddComponent<UISprite>();
			sign.transform.position = new Vector3(30f, 0f, 0f);
			sign.flip = UIBasicSprite.Flip.Horizontally;
		});
		Host.Run(1f);
		// The player is moved to the trigger's position rather than onto the trigger object.
		Level.Move(level.player, new Vector3(4f, 0f, 0f));
		Assert.True(Level.Until(() => Chat() == "The sign is about to turn."));
		Next();
		Assert.True(Level.Until(() => Chat() == "It has turned to the sea."));
		Assert.Equal(new Vector3(30f, 0f, 0f), sign.transform.position);
		// The sign turned 90 degrees about Y without moving, and its flip was cleared.
		Assert.Equal(90f, sign.transform.eulerAngles.y, 0.01f);
		Assert.Equal(UIBasicSprite.Flip.Nothing, sign.flip);
		TestGame.Press(KeyCode.Return);
		Assert.True(Level.Until(() => Level.Top() == null, 3f));
		// Exactly one error is logged: the one for the line that came before the box type.
		Assert.StartsWith("No dialog type", Assert.Single(TestGame.errors));
	}

	// A snap_text line shows whole at once, is not typed again and waits for Jump.
	[Fact]
	public void ASnapTextLineShowsWholeOnceAndWaitsForJump() {
		CinemaTrigger trigger;
		GameObject gate;
		// The Notice script runs on the same gate tour props, with only its key changed.
		GateTour(out trigger, out gate, "Notice");
		// Within 0.2 s the whole line shows, so it is not typed out.
		Assert.True(Level.Until(() => Chat() == "Shown at once.", 0.2f));
		Host.Run(2f);
		Assert.Equal("Shown at once.", Chat());
		Assert.IsType<CinemaState>(Level.Top());
		TestGame.Press(KeyCode.Space);
		Assert.True(Level.Until(() => Level.Top() == null));
		Assert.Empty(TestGame.errors);
	}

	[Fact]
	public void JumpNearAnNpcWalksToTheChatPointPlaysTheChatThenGivesInputBack() {
		ChattableNPC npc = null;
		TriggerMessageDispatcher zone = null;
		Level.Content level = Level.Play(l => {
			GameObject go = new GameObject("Neighbour");
			// Unity runs no Awake or OnEnable on an inactive object, so the NPC's own callbacks
			// first run after its sprite, alert box and chat points are set.
			go.SetActive(false);
			go.transform.position = new Vector3(8f, 0f, 0f);
			GameObject sprite = new GameObject("Sprite");
			sprite.transform.SetParent(go.transform, false);
			sprite.AddComponent<UISprite>();
			sprite.AddComponent<UISpriteAnimation>();
			GameObject alert = new GameObject("Alert");
			alert.transform.SetParent(go.transform, false);
			GameObject point = new GameObject("Chat Point");
			point.transform.position = new Vector3(6f, 0f, 0f);
			npc = go.AddComponent<ChattableNPC>();
			npc.sprite = sprite.GetComponent<UISprite>();
			npc.alertBox = alert.transform;
			npc.chatPoints = new[] { point.transform };
			npc.cinemaKey = "Neighbour Chat";
			go.SetActive(true);
			zone = new GameObject("Chat Zone").AddComponent<TriggerMessageDispatcher>();
			zone.transform.position = new Vector3(8f, 0f, 0f);
			BoxCollider box = zone.gameObject.AddComponent<BoxCollider>();
			// A box 6 wide centred at x 8 spans x 5 to 11: the chat point at 6 is inside it, and x
			// 14 is outside.
			box.size = new Vector3(6f, 1f, 1f);
			box.isTrigger = true;
			zone.actorMsgReceiver = npc;
			// The zone passes its enter and exit to the NPC under these message names.
			zone.msgOnTriggerEnter = "ChattableNPC.OnEnterTrigger";
			zone.msgOnTriggerExit = "ChattableNPC.OnExitTrigger";
		});
		Player player = level.player;
		UISpriteAnimation mouth = npc.GetComponentInChildren<UISpriteAnimation>();
		Host.Run(1f);
		Assert.False(npc.alertBox.gameObject.activeSelf);
		Level.Move(player, zone);
		Assert.True(npc.alertBox.gameObject.activeSelf);
		Assert.False(mouth.enabled);
		TestGame.Press(KeyCode.Space);
		Assert.IsType<CinemaState>(Level.Top());
		// Space started the chat, not a jump: the player is still on the ground.
		Assert.Equal(0f, player.transform.position.y);
		Assert.True(Level.Until(() => Chat() == "Nice day for a walk."));
		// Before the line shows, the player has walked to the chat point at x 6.
		Assert.Equal(6f, player.transform.position.x, 0.2f);
		// The mouth animation runs only while the chat plays.
		Assert.True(mouth.enabled);
		Next();
		Assert.True(Level.Until(() => Level.Top() == null));
		Assert.False(mouth.enabled);
		Assert.True(Walks(player));
		Level.Move(player, new Vector3(14f, 0f, 0f));
		Assert.False(npc.alertBox.gameObject.activeSelf);
		Assert.Empty(TestGame.errors);
	}

	// A wizard's landing spot, as a level holds it: the trigger, the sky and ground points, the
	// wizard prefab (halo animation, halo, sparkles) and the Items parent a heart goes under.
	static WizardController Wizard(Level.Content l) {
		l.Spawn("Start").musicKey = "whocares_8bit";
		new GameObject("Items");
		GameObject wizard = new GameObject("Wizard Prefab");
		wizard.SetActive(false);
		wizard.AddComponent<Animation>().clip = new AnimationClip { name = "Halo", length = 0.5f };
		wizard.AddComponent<Halo>();
		GameObject sparkles = new GameObject("Sparkles");
		sparkles.transform.SetParent(wizard.transform, false);
		sparkles.AddComponent<ParticleSystem>();
		GameObject go = new GameObject("Wizard Spot");
		go.transform.position = new Vector3(10f, 0f, 0f);
		go.AddComponent<BoxCollider>();
		WizardController controller = go.AddComponent<WizardController>();
		controller.wizardPrefab = wizard;
		controller.cinemaKey = "Wizard Visit";
		// The sky and ground points share x 12, so the wizard descends 20 units straight down over
		// the 2 s flight.
		controller.flyTime = 2f;
		controller.wizardSkyPoint = new GameObject("Sky").transform;
		controller.wizardSkyPoint.position = new Vector3(12f, 20f, 0f);
		controller.wizardGroundLocation = new GameObject("Ground").transform;
		controller.wizardGroundLocation.position = new Vector3(12f, 0f, 0f);
		return controller;
	}

	[Fact]
	public void TheWizardComesDownGivesAHeartOnceAndFliesAway() {
		WizardController spot = null;
		GreenLittleBrother brother = null;
		Level.Content level = Level.Play(l => { spot = Wizard(l); brother = Level.GreenLittleBrother(new Vector3(30f, 0f, 0f)); });
		Host.Run(1f);
		Level.Move(level.player, brother);
		Level.Move(level.player, spot);
		Assert.IsType<WizardState>(Level.Top());
		Assert.True(Level.Until(() => Chat() == "Take this heart, traveller."));
		Assert.Equal(new Vector3(12f, 0f, 0f), spot.Wizard.transform.position);
		// The halo behaviour is off once the wizard stands on the ground.
		Assert.False(((Behaviour)spot.Wizard.GetComponent("Halo")).enabled);
		// The visit is saved while the wizard is still talking.
		Assert.True(PlayerPrefs.HasKey(GameData.VISITED_WIZARD));
		Next();
		// Up to 20 s are allowed for the wizard to fly away and the heart to land.
		Assert.True(Level.Until(() => Level.Top() == null, 20f));
		Heart heart = GameObject.Find("Items").GetComponentInChildren<Heart>();
		// The heart lands about five units to the right of the player.
		Assert.Equal(level.player.transform.position.x + 5f, heart.transform.position.x, 0.5f);
		Assert.Null(spot.Wizard);
		Assert.Null(heart.transform.parent.GetComponent<JumpPath>());
		Assert.False(spot.gameObject.activeSelf);
		// Before the pickup, the third of three heart slots shows only an outline.
		Assert.Equal(new[] { "heart", "heart", "heart outline" }, level.hud.hearts.Select(h => h.spriteName));
		Level.Move(level.player, heart);
		Host.Run(0.1f);
		Assert.Equal(new[] { "heart", "heart", "heart" }, level.hud.hearts.Select(h => h.spriteName));
		Assert.True(Walks(level.player));
		Assert.Empty(TestGame.errors);

		// A new run keeps the saved visit, so the spot starts inactive and no heart is made.
		TestGame.NewRun();
		level = Level.Boot(l => spot = Wizard(l));
		Assert.True(Level.Until(() => TestGame.Dialog<CharacterSelect>() != null));
		// Space confirms character select and hands control to the player.
		Host.Press(KeyCode.Space);
		Assert.True(Level.Until(() => Level.Top() == null));
		Assert.False(spot.gameObject.activeSelf);
		Assert.Null(GameObject.Find("Items").GetComponentInChildren<Heart>());
		Assert.Empty(TestGame.errors);
	}

	/// <summary>
	/// Holds the arena parts that Arena builds and that the boss tests drive and check.
	/// </summary>
	class Boss {
		public Nate nate;
		public NatesKite kite;
		public BossTrigger trigger;
		public TriggerMessageDispatcher pacing;
		public PowerLines lines;
	}

	/// <summary>
	/// SetParent with false keeps the local values, so the child sits at the given local position
	/// under the parent.
	/// </summary>
	static GameObject Child(GameObject parent, string name, Vector3 at) {
		GameObject go = new GameObject(name);
		go.transform.SetParent(parent.transform, false);
		go.transform.localPosition = at;
		return go;
	}

	// The boss arena as a level holds it: Nate (pacing in the background, behind the player's depth)
	// and his kite on a rope in one proximity group, the zone where he starts pacing, the boss trigger
	// with its camera node, and the power lines.
	static Boss Arena(int kiteHealth, string postDeathKey) {
		Boss b = new Boss();
		GameObject group = new GameObject("Boss");
		// The group is built inactive and switched on once complete, so its components start with
		// every reference set.
		group.SetActive(false);
		group.AddComponent<LoadByProximity>();
		GameObject nate = Child(group, "Nate", new Vector3(30f, 0f, 2f));
		nate.AddComponent<BoxCollider>();
		nate.AddComponent<BaseRaycastController>();
		nate.AddComponent<RaycastCharacterController>();
		b.nate = nate.AddComponent<Nate>();
		b.nate.sprite = Child(nate, "Sprite", Vector3.zero).AddComponent<UISprite>();
		b.nate.sprite.gameObject.AddComponent<UISpriteAnimation>();
		b.nate.hitSprite = Child(nate, "Hit Sprite", Vector3.zero).AddComponent<UISprite>();
		b.nate.leftBorder = Child(group, "Left Border", new Vector3(10f, 0f, 0f)).transform;
		b.nate.rightBorder = Child(group, "Right Border", new Vector3(50f, 0f, 0f)).transform;
		GameObject kite = Child(group, "Kite", new Vector3(30f, 2f, 0f));
		kite.AddComponent<CapsuleCollider>();
		kite.AddComponent<Rigidbody>();
		Health health = kite.AddComponent<Health>();
		// Each shock takes one point, so the value is the number of shocks the fight needs; for
		// example, 3 gives 2, 1 and 0.
		health.health = health.maxHealth = kiteHealth;
		b.kite = kite.AddComponent<NatesKite>();
		b.kite.sprite = Child(kite, "Sprite", Vector3.zero).AddComponent<UISprite>();
		b.kite.sprite.gameObject.AddComponent<UISpriteAnimation>();
		b.kite.hitSprite = Child(kite, "Hit Sprite", Vector3.zero).AddComponent<UISprite>();
		b.kite.ropeSprite = Child(Child(group, "Rope Line", Vector3.zero), "Sprite", Vector3.zero).AddComponent<UISprite>();
		b.kite.rope = Child(group, "Rope", Vector3.zero).AddComponent<UltimateRope>();
		b.kite.rope.RopeStart = nate;
		// The rope runs from Nate to the kite through a single node 2 units long.
		b.kite.rope.RopeNodes.Add(new UltimateRope.RopeNode { goNode = kite, fLength = 2f });
		group.SetActive(true);
		b.pacing = new GameObject("Pacing Zone").AddComponent<TriggerMessageDispatcher>();
		// The pacing zone at x 4 comes before the boss trigger at x 6, so a player walking right
		// starts Nate pacing first.
		b.pacing.transform.position = new Vector3(4f, 0f, 0f);
		b.pacing.gameObject.AddComponent<BoxCollider>().isTrigger = true;
		b.pacing.actorMsgReceiver = b.nate;
		b.pacing.msgOnTriggerEnter = Nate.OnTriggerPacing;
		b.trigger = new GameObject("Boss Trigger").AddComponent<BossTrigger>();
		b.trigger.transform.position = new Vector3(6f, 0f, 0f);
		b.trigger.gameObject.AddComponent<BoxCollider>();
		b.trigger.nate = b.nate;
		b.trigger.cinemaKey = "Boss Intro";
		b.trigger.postDeathCinemaKey = postDeathKey;
		b.trigger.cameraNode = new GameObject("Boss Camera").AddComponent<CameraNode>();
		b.lines = new GameObject("Power Lines").AddComponent<PowerLines>();
		b.lines.gameObject.AddComponent<BoxCollider>();
		b.lines.transform.position = new Vector3(25f, 4f, 0f);
		return b;
	}

	// Brings the power lines to the kite once it swoops low, flying, with the lines live again; it
	// hangs shocked, then falls.
	static void Shock(Boss boss) {
		Assert.True(Level.Until(() => boss.kite.transform.position.y < 2f && boss.kite.collider.enabled && boss.lines.collider.enabled, 20f));
		// Moving the lines onto the kite makes the contact that shocks it.
		Level.Move(boss.lines, boss.kite);
		Assert.True(boss.kite.hitSprite.enabled);
		Assert.True(Playing("electrocute"));
		Assert.NotNull(GameObject.Find("Spark particles(Clone)"));
		Host.Run(1.6f);
		Assert.True(Level.Until(() => !boss.kite.rigidbody.useGravity));
	}

	// The fight against a one-hit kite: the trigger, the intro line, one shock.
	static void Defeat(Boss boss, Player player) {
		Level.Move(player, boss.trigger);
		Assert.True(Level.Until(() => Chat() == "You made it this far? Meet my kite."));
		Next();
		Shock(boss);
	}

	[Fact]
	public void NatePacesThenHisKiteSwoopsAndThreeShocksFromThePowerLinesBeatHim() {
		Boss boss = null;
		// The planet point at x 60 lies beyond anywhere the player is moved, so this ending leaves
		// challenge mode locked.
		Level.Content level = Level.Play(l => { boss = Arena(3, "Boss Beaten"); Level.Pickup<PlanetPoint>(new Vector3(60f, 0f, 0f)); });
		Transform nate = boss.nate.transform;
		Health kite = boss.kite.GetComponent<Health>();
		Host.Run(1f);
		Level.Move(level.player, boss.pacing);
		// Nate paces left until he is more than 10 units behind the player, then turns back right.
		Assert.True(Level.Until(() => nate.position.x < level.player.transform.position.x - 10f));
		float turn = nate.position.x;
		Host.Run(0.5f);
		Assert.True(nate.position.x > turn);
		Assert.Equal("move_1", boss.nate.sprite.spriteName);
		Level.Move(level.player, boss.trigger);
		Assert.IsType<BossState>(Level.Top());
		Assert.True(Level.Until(() => Chat() == "You made it this far? Meet my kite."));
		// The player is held during the intro line and can walk again once the boss music starts.
		Assert.False(Walks(level.player));
		Next();
		Assert.True(Level.Until(() => Playing("Boss Music")));
		Assert.True(Walks(level.player));
		Shock(boss);
		Assert.Equal(2, kite.health);
		// The kite climbs above 8 before it can swoop for the next shock.
		Assert.True(Level.Until(() => boss.kite.transform.position.y > 8f));
		Shock(boss);
		Assert.Equal(1, kite.health);
		Shock(boss);
		Assert.Equal(0, kite.health);
		Assert.Equal("tornkite", boss.kite.sprite.spriteName);
		Assert.Equal("naked_talk_1", boss.nate.sprite.spriteName);
		Assert.True(Level.Until(() => Chat() == "All right, all right. You win."));
		float x = nate.position.x;
		Next();
		Host.Run(1f);
		// After his last line, Nate walks left more than 2 units and forward from z 2 to below -2.
		Assert.True(nate.position.x < x - 2f && nate.position.z < -2f);
		Assert.True(Level.Until(() => TestGame.Dialog<CreditsMenu>() != null));
		Assert.Null(Level.Top());
		Assert.False(PlayerPrefs.HasKey(GameData.CHALLENGE_MODE_UNLOCKED));
		Assert.Empty(TestGame.errors);
	}

	// A shock ends what the kite and Nate had pending: shocked while it lifts, the next swoop
	// still waits its 3 s after the last; shocked at the top of a dive, the far view holds until it
	// lands; shocked just before the reset that follows the player's death, it stays put.
	[Fact]
	public void AShockOrAResetEndsWhatTheKiteHadPending() {
		Boss boss = null;
		GameObject pit = null;
		Level.Content level = Level.Play(l => {
			boss = Arena(4, "Boss Beaten");
			pit = new GameObject("Pit");
			pit.transform.position = new Vector3(-30f, 0f, 0f);
			pit.AddComponent<BoxCollider>().isTrigger = true;
			pit.AddComponent<InstaDeath>();
		});
		// The kite has 4 health here, so the shocks in this test never end the fight.
		Transform kite = boss.kite.transform;
		Host.Run(1f);
		Level.Move(level.player, boss.trigger);
		Assert.True(Level.Until(() => Chat() == "You made it this far? Meet my kite."));
		Next();
		Shock(boss);
		// Lifted again, past Nate's first try at a swoop; the lines then go out of its way.
		Assert.True(Level.Until(() => kite.position.y > 6f && boss.kite.collider.enabled && boss.lines.collider.enabled));
		Level.Move(boss.lines, boss.kite);
		Level.Move(boss.lines, new Vector3(25f, 40f, 0f));
		// With the lines moved away, the kite rises, dives below 2 without contact, and rises
		// again.
		Assert.True(Level.Until(() => kite.position.y > 10f) && Level.Until(() => kite.position.y < 2f) && Level.Until(() => kite.position.y > 10f));
		// For 3 s after that it stays above 8: the next swoop still waits its delay.
		Assert.False(Level.Until(() => kite.position.y < 8f, 3f));
		Assert.True(Level.Until(() => kite.position.y > 17f && boss.kite.collider.enabled, 20f));
		Level.Move(boss.lines, boss.kite);
		// Shocked at the top of a dive, the far camera offset of -40 holds past 2.6 s and returns
		// to -20 later.
		Host.Run(2.6f);
		Assert.Equal(-40f, boss.trigger.cameraNode.offsetPos.z);
		Assert.True(Level.Until(() => boss.trigger.cameraNode.offsetPos.z == -20f));
		Assert.True(Level.Until(() => boss.kite.collider.enabled && boss.lines.collider.enabled));
		// The pit at x -30 carries InstaDeath; two seconds after the player enters it, the kite is
		// shocked.
		Level.Move(level.player, pit.transform.position);
		Host.Run(2f);
		Level.Move(boss.lines, boss.kite);
		Assert.True(boss.kite.hitSprite.enabled);
		Host.Run(3f);
		// Three seconds on, the kite is back at its start point with gravity off, so the shock did
		// not make it fall.
		Assert.Equal(new Vector3(30f, 2f, 0f), kite.position);
		Assert.False(boss.kite.rigidbody.useGravity);
		Assert.Empty(TestGame.errors);
	}

	static bool Saved(string key) { bool v; SaveLoad.Load(key, out v); return v; }

	// Waits out the credits pages until the sign-up form shows.
	static CreditsMenu Credits() {
		Assert.True(Level.Until(() => TestGame.Dialog<CreditsMenu>() != null));
		CreditsMenu credits = TestGame.Dialog<CreditsMenu>();
		// The first form label turning active marks the sign-up form; the credits pages get up to
		// 20 s.
		Assert.True(Level.Until(() => credits.labels[0].gameObject.activeSelf, 20f));
		return credits;
	}

	[Fact]
	public void TheEndingRunsTheMockupsUnlocksChallengeModeThenCreditsAndTheLastGameOver() {
		Boss boss = null;
		PlanetPoint point = null;
		Level.Content level = Level.Play(l => { boss = Arena(1, "Boss Ending"); point = Level.Pickup<PlanetPoint>(new Vector3(9f, 0f, 0f)); });
		Host.Run(1f);
		// Picking up the only planet point before the fight is what unlocks challenge mode in this
		// ending.
		Level.Move(level.player, point);
		Defeat(boss, level.player);
		Assert.True(Level.Until(() => Chat() == "That kite was all I had."));
		Next();
		Assert.True(Level.Until(() => level.hud.collectedPPrewardText.enabled));
		Assert.Equal("ALL PLANET POINTS COLLECTED.\nCHALLENGE MODE UNLOCKED!", level.hud.collectedPPrewardText.text);
		// The ending loads the Mockups scene, while the boss state stays on top until the credits.
		Assert.True(Level.Until(() => Application.loadedLevelName == "Mockups"));
		Assert.True(Level.Until(() => Chat() == "Good evening. Tonight: a kite lands in the power lines."));
		Assert.True(Level.Until(() => GameObject.Find("Mockups/Space Shooter") != null));
		Assert.Null(GameObject.Find("Mockups/News"));
		Assert.IsType<BossState>(Level.Top());
		CreditsMenu credits = Credits();
		Assert.Null(Level.Top());
		Assert.True(Saved(GameData.CHALLENGE_MODE_UNLOCKED));
		TestGame.Press(KeyCode.RightArrow);
		TestGame.Press(KeyCode.RightArrow);
		TestGame.Press(KeyCode.Space);
		Assert.True(Level.Until(() => TestGame.Dialog<SelectionMenu>() != null && TestGame.Dialog<SelectionMenu>().name == "Gameover(Clone)"));
		Assert.Equal(new[] { "GAME OVER", "CONTINUE", "QUIT" }, TestGame.Labels(TestGame.Dialog<SelectionMenu>()));
		Assert.True(Level.Until(() => credits == null));
		Assert.Null(TestGame.Dialog<ChatDialog>());
		Assert.Null(TestGame.Dialog<CinemaFrame>());
		int lives;
		SaveLoad.Load(GameData.CURRENT_LIVES, out lives);
		// After the last game over, the saved lives are 3.
		Assert.Equal(3, lives);
		Assert.Empty(TestGame.errors);
	}

	// Types on the keyboard one key a frame, as the credits' form reads it ('@' is Shift+2).
	static void Type(string text) {
		foreach (char c in text) {
			if (c == '@') Host.Hold(KeyCode.LeftShift);
			// Unity's KeyCode values for letters and digits equal their lowercase characters, so
			// 'A' becomes 'a', which is KeyCode.A, and '7' becomes KeyCode.Alpha7.
			Host.Press(c == '@' ? KeyCode.Alpha2 : c == ' ' ? KeyCode.Space : c == '.' ? KeyCode.Period : (KeyCode)char.ToLower(c));
			Host.Frame();
			// Shift is released after every key, whether or not it was held for '@'.
			Host.Release(KeyCode.LeftShift);
		}
	}

	// Beats the boss in a level started on the saved data as it stands; the credits come next.
	static void BeatTheBoss() {
		Boss boss = null;
		// Level.Boot builds the level on top of whatever the last run saved, unlike Level.Play.
		Level.Content level = Level.Boot(l => boss = Arena(1, "Boss Tally"));
		Assert.True(Level.Until(() => TestGame.Dialog<CharacterSelect>() != null));
		Host.Press(KeyCode.Space);
		Assert.True(Level.Until(() => Level.Top() == null));
		Defeat(boss, level.player);
		Assert.True(Level.Until(() => Chat() == "Fine. Take the tally."));
		Next();
	}

	// Submit, then the form closes and the game is over.
	static void Submit(CreditsMenu credits) {
		// The selection must be on the third anchor, SUBMIT, before Space is pressed.
		Assert.Equal(credits.anchors[2].position, credits.selection.position);
		TestGame.Press(KeyCode.Space);
		Assert.True(Level.Until(() => credits == null, 3f));
		Assert.True(Level.Until(() => TestGame.Dialog<SelectionMenu>() != null && TestGame.Dialog<SelectionMenu>().name == "Gameover(Clone)"));
		Assert.False(Playing("bonus_area"));
	}

	// An address with a digit signs up; the sign-up list outlives the run, so the next run's
	// credits find the address listed.
	[Fact]
	public void TheCreditsPageThreeTimesThenANewAddressSignsUpNoneFlashesAndAListedOneAlsoCloses() {
		System.Collections.Generic.List<string> log = new System.Collections.Generic.List<string>();
		// Collects the text of every Debug message, so the sign-up results can be found; the
		// handler is removed before the test ends.
		System.Action<LogType, string> logged = (type, text) => log.Add(text);
		Debug.logged += logged;
		TestGame.Reset();
		BeatTheBoss();
		Assert.True(Level.Until(() => TestGame.Dialog<CreditsMenu>() != null));
		CreditsMenu credits = TestGame.Dialog<CreditsMenu>();
		Host.Run(0.1f);
		Assert.Equal("credits1", credits.background.spriteName);
		Assert.False(credits.labels[0].gameObject.activeSelf);
		Assert.True(Playing("bonus_area"));
		Assert.True(Level.Until(() => credits.background.spriteName == "credits2"));
		Assert.True(Level.Until(() => credits.background.spriteName == "credits3"));
		Assert.True(Level.Until(() => credits.labels[0].gameObject.activeSelf));
		Assert.Equal(new[] { "NAME", "E-MAIL", "SUBMIT", "NO THANKS" }, credits.labels.Select(l => l.text));
		TestGame.Press(KeyCode.Return);
		Type("ANN LEE");
		TestGame.Press(KeyCode.Return);
		Type("ann7@ex.com");
		TestGame.Press(KeyCode.Return);
		// The typed name and address show in capitals.
		Assert.Equal(new[] { "ANN LEE", "ANN7@EX.COM" }, credits.labels.Take(2).Select(l => l.text));
		Submit(credits);
		Assert.Contains("sign up success", log);

		TestGame.NewRun();
		BeatTheBoss();
		credits = Credits();
		TestGame.Press(KeyCode.Return);
		TestGame.Press(KeyCode.Return);
		TestGame.Press(KeyCode.Return);
		// Three Returns leave the e-mail field empty, and Space on it makes the field flash with
		// the damage sound.
		Assert.Equal("E-MAIL", credits.labels[1].text);
		TestGame.Press(KeyCode.Space);
		Assert.NotNull(credits.labels[1].GetComponent<FlashingSprite>());
		Assert.True(Playing("player_damage"));
		Host.Run(2.5f);
		// After 2.5 s, the flashing component has been removed from the label.
		Assert.Null(credits.labels[1].GetComponent<FlashingSprite>());
		TestGame.Press(KeyCode.LeftArrow);
		TestGame.Press(KeyCode.Return);
		Type("ann7@ex.com");
		TestGame.Press(KeyCode.Return);
		Submit(credits);
		Assert.Contains("Already registered", log);
		Debug.logged -= logged;
		Assert.Empty(TestGame.errors);
	}

	// A challenge run as a player starts one: the title (challenge unlocked), GAME START,
	// CHALLENGE; the level content is built once its scene has loaded. Stops at character select.
	static Level.Content Challenge(System.Action<Level.Content> more = null) {
		TestGame.Reset();
		// The unlock is saved before boot, so the title menu offers CHALLENGE.
		SaveLoad.Save(GameData.CHALLENGE_MODE_UNLOCKED, true);
		Host.scenesFolder = Level.Folder;
		TestGame.Boot();
		Host.Run(1.1f);
		TestGame.Press(KeyCode.Space, 2f);
		TestGame.Press(KeyCode.Space, 1.5f);
		// Down moves the selection from GAME START to CHALLENGE.
		TestGame.Press(KeyCode.DownArrow);
		Host.Press(KeyCode.Space);
		Assert.True(Level.Until(() => Application.loadedLevelName == Level.Name));
		// The level objects are built only after the challenge scene has loaded.
		Level.Content level = Level.Build("Start", "Checkpoint");
		if (more != null) more(level);
		Assert.True(Level.Until(() => TestGame.Dialog<CharacterSelect>() != null));
		return level;
	}

	// The countdown, its end, no saves.
	[Fact]
	public void TheChallengeCountdownRunsInFreePlayAndItsEndIsGameOverWithTryAgainAndNoSave() {
		CheckPoint checkpoint = null;
		Level.Content level = Challenge(l => {
			checkpoint = new GameObject("Checkpoint").AddComponent<CheckPoint>();
			checkpoint.transform.position = new Vector3(4f, 0f, 0f);
			checkpoint.spawn = l.Spawn("Checkpoint");
		});
		UILabel countdown = level.hud.challengeCountdownText;
		Host.Run(2f);
		// Before character select is confirmed, the countdown still reads 600.
		Assert.Equal("600", countdown.text);
		Host.Press(KeyCode.Space);
		Assert.True(Level.Until(() => Level.Top() == null));
		Host.Run(2.5f);
		Assert.Equal("597", countdown.text);
		TestGame.Press(KeyCode.Return);
		Host.Run(3f);
		// While the Return menu is open, the countdown holds at 597 for 3 s and moves on once it
		// is closed.
		Assert.Equal("597", countdown.text);
		TestGame.Press(KeyCode.Return);
		Host.Run(1f);
		Assert.Equal("596", countdown.text);
		Level.Move(level.player, checkpoint);
		// In challenge mode, reaching the checkpoint saves no spawn.
		Assert.False(PlayerPrefs.HasKey(GameData.CURRENT_SPAWN));
		// Up to 600 s are allowed for the countdown to reach 0.
		Assert.True(Level.Until(() => countdown.text == "0", 600f));
		Assert.True(Level.Until(() => Level.Top() is DeathState, 1f));
		Assert.True(Level.Until(() => TestGame.Dialog<SelectionMenu>() != null && TestGame.Dialog<SelectionMenu>().name == "Gameover(Clone)"));
		Assert.Equal(new[] { "GAME OVER", "TRY AGAIN", "QUIT" }, TestGame.Labels(TestGame.Dialog<SelectionMenu>()));
		Assert.False(PlayerPrefs.HasKey(GameData.HAS_SAVE) || PlayerPrefs.HasKey(GameData.CURRENT_LIVES));
		Assert.Empty(TestGame.errors);
	}

	// Finishing.
	[Fact]
	public void FinishingTheChallengeUnlocksTheDebugMenu() {
		Boss boss = null;
		Level.Content level = Challenge(l => boss = Arena(1, "Boss Tally"));
		Host.Press(KeyCode.Space);
		Assert.True(Level.Until(() => Level.Top() == null));
		Defeat(boss, level.player);
		Assert.True(Level.Until(() => Chat() == "Fine. Take the tally."));
		// The debug menu unlock is saved only after the last line is passed.
		Assert.False(PlayerPrefs.HasKey(GameData.DEBUG_MODE_UNLOCKED));
		Next();
		Assert.True(Level.Until(() => level.hud.collectedPPrewardText.enabled));
		Assert.Equal("CHALLENGE MODE FINISHED.\nTHANKS FOR PLAYING!", level.hud.collectedPPrewardText.text);
		Assert.True(Saved(GameData.DEBUG_MODE_UNLOCKED));
		Assert.True(Level.Until(() => TestGame.Dialog<CreditsMenu>() != null));
		Assert.False(PlayerPrefs.HasKey(GameData.HAS_SAVE));
		Assert.Empty(TestGame.errors);
	}
}
