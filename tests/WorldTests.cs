using System.Collections.Generic;
using System.Linq;
using Engine.Audio;
using Engine.Cameras;
using Engine.Messaging;
using Engine.Utility;
using UnityEngine;
using Xunit;

// The world of a level (jobs 36-42): HUD, camera, proximity loading, enemies, hazards and props,
// audio and lights, built from the game's own components and driven by messages and triggers.
public class WorldTests {
	static bool Chat(string text) { ChatDialog chat = TestGame.Dialog<ChatDialog>(); return chat != null && chat.label.text == text; }

	// 36
	[Fact]
	public void TheHudFlashesThenHidesLivesAndNotesAndTheTallyCountsUp() {
		PlanetPoint[] points = null;
		ExtraLife life = null;
		Note note = null;
		CinemaTrigger tally = null;
		Level.Content level = Level.Play(l => {
			points = Enumerable.Range(0, 3).Select(i => Level.Pickup<PlanetPoint>(new Vector3(2f + i, 0f, 0f))).ToArray();
			life = Level.Pickup<ExtraLife>(new Vector3(6f, 0f, 0f));
			note = Level.Pickup<Note>(new Vector3(7f, 0f, 0f));
			note.type = Note.NoteType.Note2;
			tally = new GameObject("Tally").AddComponent<CinemaTrigger>();
			tally.cinemaKey = "Tally";
		});
		PlayerHUD hud = level.hud;
		Level.Touch(life, level.player);
		Host.Run(1f);
		Assert.True(hud.lives.enabled && hud.lives.GetComponent<FlashingSprite>().enabled);
		Assert.Equal("06", hud.lives.text);
		Host.Run(1.5f);
		Assert.True(hud.lives.enabled && !hud.lives.GetComponent<FlashingSprite>().enabled);
		Host.Run(2f);
		Assert.False(hud.lives.enabled || hud.playerHead.enabled);
		Level.Touch(note, level.player);
		Host.Run(0.1f);
		Assert.True(hud.notes[1].enabled && hud.unlockedText.enabled);
		Assert.Equal(new[] { "note_empty", "note" }, hud.notes.Select(n => n.spriteName));
		Host.Run(4f);
		Assert.False(hud.notes[1].enabled || hud.unlockedText.enabled);
		Level.Touch(points[0], level.player);
		Level.Touch(points[1], level.player);
		Level.Touch(tally, level.player);
		Assert.True(Level.Until(() => hud.collectedNotesParent.gameObject.activeSelf));
		Assert.Equal("1 / 2 MUSIC NOTES COLLECTED", hud.numCollectedNotesText.text);
		Assert.Equal("00 / 3 PLANET POINTS COLLECTED", hud.numCollectedPPText.text);
		Assert.False(hud.numCollectedPPPointsText.gameObject.activeSelf);
		Assert.True(Level.Until(() => Chat("Tally done.")));
		Assert.Equal("02 / 3 PLANET POINTS COLLECTED", hud.numCollectedPPText.text);
		Assert.Equal("COLLECT ALL PLANET POINTS\nTO UNLOCK CHALLENGE MODE.", hud.collectedPPrewardText.text);
		Assert.True(hud.collectedPPrewardText.enabled && hud.numCollectedPPPointsText.gameObject.activeSelf);
		Assert.Empty(TestGame.errors);
	}

	static CameraNode Node(string name, Vector3 at, Vector3 offset) {
		GameObject go = new GameObject(name);
		go.transform.position = at;
		CameraNode node = go.AddComponent<CameraNode>();
		node.offsetPos = offset;
		return node;
	}

	// 37: the spawn's node follows inside its limit; leaving a trigger on its blue side blends to a
	// node whose path blends its offset; a stop cancels the blend and holds the camera until a start.
	[Fact]
	public void CameraNodesFollowInsideLimitsTriggersSwitchAndPathsBlend() {
		CameraTrigger trigger = null;
		CameraNode hall = null;
		Level.Content level = Level.Play(l => {
			l.Spawn("Start").cameraNode.limitPosMax = new Vector3(6f, 0f, 0f);
			trigger = new GameObject("Camera Trigger").AddComponent<CameraTrigger>();
			trigger.transform.position = new Vector3(8f, 0f, 0f);
			trigger.redCameraNode = l.Spawn("Start").cameraNode;
			hall = Node("Hall", Vector3.zero, Vector3.zero);
			hall.gameObject.AddComponent<CameraNodePath>().path = new[] { Node("Hall A", new Vector3(10f, 0f, 0f), new Vector3(0f, 2f, -10f)), Node("Hall B", new Vector3(30f, 0f, 0f), new Vector3(0f, 8f, -10f)) };
			trigger.blueCameraNode = hall;
		});
		Transform camera = level.camera.transform, player = level.player.transform;
		Host.Hold(KeyCode.RightArrow);
		Assert.True(Level.Until(() => player.position.x > 9f));
		Host.Release(KeyCode.RightArrow);
		Host.Run(5f);
		Assert.Equal(6f, camera.position.x, 0.05f);
		Vector3 before = camera.position;
		Level.Leave(trigger, level.player);
		Host.Run(0.5f);
		Assert.Same(hall, level.camera.GetComponent<CameraVisitor>().currentNode);
		Assert.True(camera.position.x > before.x + 0.5f && camera.position.x < hall.transform.position.x - 0.5f);
		MessageSubscription.GetInstance().Dispatch(CameraVisitor.OnStopVisiting, true);
		Host.Run(0.2f);
		Assert.Null(level.camera.GetComponent<CameraSwitch>());
		Vector3 held = camera.position;
		Host.Hold(KeyCode.RightArrow);
		Assert.True(Level.Until(() => player.position.x > 20f));
		Host.Release(KeyCode.RightArrow);
		Assert.Equal(held, camera.position);
		MessageSubscription.GetInstance().Dispatch(CameraVisitor.OnStartVisiting, null);
		Host.Run(5f);
		Assert.True((hall.transform.position - camera.position).magnitude < 0.05f);
		Assert.Equal(player.position.x, camera.position.x, 0.2f);
		Assert.Equal(player.position.y + 2f + 6f * (player.position.x - 10f) / 20f, camera.position.y, 0.2f);
		Assert.Empty(TestGame.errors);
	}

	static GameObject Make(string name, Vector3 at, Transform parent = null) {
		GameObject go = new GameObject(name);
		go.transform.parent = parent;
		go.transform.position = at;
		return go;
	}

	// An enemy's object in its own proximity group, as a level holds its enemies, with its sprite on a
	// child; built inactive, so that its Awake runs at activation with every field set.
	static GameObject Body(string name, Vector3 at, string sprite = "") {
		GameObject group = Make(name + " Group", at);
		group.AddComponent<LoadByProximity>();
		GameObject go = Make(name, at, group.transform);
		go.SetActive(false);
		GameObject art = Make("Sprite", at, go.transform);
		art.AddComponent<UISprite>().spriteName = sprite;
		art.AddComponent<UISpriteAnimation>();
		go.AddComponent<BoxCollider>();
		return go;
	}

	static JumpPath Jumps(GameObject go, float visitTime, params Vector3[] nodes) {
		JumpPath jump = go.AddComponent<JumpPath>();
		jump.path = nodes.Select(n => Make("Node", n).transform).ToArray();
		jump.time = 1f;
		jump.visitTime = visitTime;
		return jump;
	}

	static void Dispatcher(GameObject go, Actor to, string message) {
		TriggerMessageDispatcher trigger = go.AddComponent<TriggerMessageDispatcher>();
		trigger.actorMsgReceiver = to;
		trigger.msgOnTriggerEnter = message;
	}

	static T Activate<T>(T enemy) where T : Component { enemy.gameObject.SetActive(true); return enemy; }

	static Enemy MakeEnemy(string kind) {
		GameObject go;
		switch (kind) {
		case "GreenLittleBrother":
			GreenLittleBrother green = Level.GreenLittleBrother(new Vector3(8f, 0f, 0f));
			green.GetComponent<WalkPath>().path = new[] { Make("Node", new Vector3(8f, 0f, 0f)).transform, Make("Node", new Vector3(12f, 0f, 0f)).transform };
			green.GetComponent<WalkPath>().speed = 2f;
			return green;
		case "BlueLittleBrother":
			Jumps(go = Body(kind, new Vector3(16f, 0f, 0f)), 1f, new Vector3(16f, 0f, 0f), new Vector3(18f, 0f, 0f));
			return Activate(go.AddComponent<BlueLittleBrother>());
		case "PinkLittleBrother":
			Jumps(go = Body(kind, new Vector3(20f, 0f, 0f)), 1f, new Vector3(20f, 0f, 0f), new Vector3(22f, 0f, 0f));
			return Activate(go.AddComponent<PinkLittleBrother>());
		case "Spyder":
			go = Body(kind, new Vector3(14f, 6f, 0f));
			Make("Web", new Vector3(14f, 6f, 0f), go.transform.parent);
			Spyder spyder = go.AddComponent<Spyder>();
			Dispatcher(Make("Drop Trigger", new Vector3(14f, 0f, 0f), go.transform.parent), spyder, "OnTriggered");
			return Activate(spyder);
		case "Fisheye":
			Jumps(go = Body(kind, new Vector3(10f, -2f, 0f)), -1f, new Vector3(10f, -2f, 0f));
			Fisheye fish = go.AddComponent<Fisheye>();
			fish.rotateTime = 0.2f;
			Dispatcher(Make("Leap Trigger", new Vector3(10f, 0f, 0f), go.transform.parent), fish, "OnTriggerEnter");
			return Activate(fish);
		case "FlyingDelilah":
			go = Body(kind, new Vector3(12f, 4f, 0f));
			FlyingDelilah delilah = go.AddComponent<FlyingDelilah>();
			delilah.flyDestination = Make("Landing", new Vector3(20f, 0f, 0f)).transform;
			Dispatcher(Make("Wall Trigger", new Vector3(10f, 0f, 0f), go.transform.parent), delilah, FlyingDelilah.OnPlayerEnteredTrigger);
			return Activate(delilah);
		case "BouncyBeachBall":
			return Activate(Body(kind, new Vector3(12f, 0f, 0f), "beach_ball_1").AddComponent<BouncyBeachBall>());
		default:
			// Rock, paper and scissors each jump between two nodes of their own, one after another.
			go = Body(kind, new Vector3(10f, 0f, 0f));
			RockPaperScissors rps = go.AddComponent<RockPaperScissors>();
			rps.visitTime = 0.5f;
			Transform[][] nodes = new[] { "Rock", "Paper", "Scissors" }.Select((name, i) => {
				GameObject item = Make(name, new Vector3(10f + 4f * i, 0f, 0f), go.transform);
				GameObject thing = Make("Object", item.transform.position, item.transform);
				thing.AddComponent<BoxCollider>().size = Vector3.one * 2f;
				thing.AddComponent<JumpPath>().time = 1f;
				Dispatcher(thing, rps, "OnPlayerInCollider");
				GameObject path = Make("Path", item.transform.position, item.transform);
				return new[] { Make(name + " 0", item.transform.position, path.transform).transform, Make(name + " 1", item.transform.position + Vector3.right * 2f, path.transform).transform };
			}).ToArray();
			rps.jumpOrder = new[] { nodes[0][1], nodes[1][1], nodes[2][1], nodes[0][0], nodes[1][0], nodes[2][0] };
			return Activate(rps);
		}
	}

	static bool Playing(string clip) { return AudioManager.GetInstance().GetPlayingAudio(clip).Count > 0; }

	// 38: a far group starts unloaded; the loader's sphere entering loads it (an enemy in it back at
	// its start), leaving unloads it.
	[Fact]
	public void AProximityGroupLoadsAsTheLoaderEntersAndUnloadsAsItLeaves() {
		GameObject rock = null, moss = null;
		PinkLittleBrother pink = null;
		Level.Content level = Level.Play(l => {
			GameObject go = Body("Pink", new Vector3(100f, 0f, 0f));
			Jumps(go, 0.5f, new Vector3(100f, 0f, 0f), new Vector3(102f, 0f, 0f));
			pink = Activate(go.AddComponent<PinkLittleBrother>());
			rock = Make("Rock", new Vector3(96f, 0f, 0f), pink.transform.parent);
			moss = Make("Moss", new Vector3(96f, 1f, 0f), rock.transform);
		});
		LoadByProximity group = pink.GetComponentInParent<LoadByProximity>();
		Collider loader = level.camera.GetComponent<ProximityLoaderCollider>().collider;
		Assert.False(rock.activeSelf || pink.gameObject.activeSelf);
		group.SendMessage("OnTriggerEnter", loader);
		Host.Frame();
		Assert.True(rock.activeSelf && moss.activeInHierarchy && pink.gameObject.activeSelf);
		Assert.Equal(new Vector3(100f, 0f, 0f), pink.transform.position);
		Assert.True(Level.Until(() => pink.transform.position.y > 0.3f, 2f));
		group.SendMessage("OnTriggerExit", loader);
		Host.Frame();
		Assert.False(rock.activeSelf || pink.gameObject.activeSelf);
		group.SendMessage("OnTriggerEnter", loader);
		Host.Frame();
		Assert.Equal(new Vector3(100f, 0f, 0f), pink.transform.position);
		Assert.Empty(TestGame.errors);
	}

	// 39: each enemy does its move, then its touch costs the player a heart.
	[Theory]
	[InlineData("GreenLittleBrother")]
	[InlineData("BlueLittleBrother")]
	[InlineData("PinkLittleBrother")]
	[InlineData("Spyder")]
	[InlineData("Fisheye")]
	[InlineData("FlyingDelilah")]
	[InlineData("BouncyBeachBall")]
	[InlineData("RockPaperScissors")]
	public void EachEnemyDoesItsMoveAndHurtsThePlayerOnTouch(string kind) {
		Enemy enemy = null;
		Level.Content level = Level.Play(l => enemy = MakeEnemy(kind));
		Host.Run(0.5f);
		Player player = level.player;
		Transform body = enemy.transform;
		Vector3 start = body.position;
		UISprite sprite = enemy.GetComponentInChildren<UISprite>();
		TriggerMessageDispatcher trigger = Object.FindObjectsOfType<TriggerMessageDispatcher>().FirstOrDefault(d => d.actorMsgReceiver == enemy);
		Component touch = enemy;
		Assert.True(enemy.gameObject.activeInHierarchy);
		switch (kind) {
		case "GreenLittleBrother":
			Host.Run(1f);
			Assert.Equal(start.x + 2f, body.position.x, 0.1f);
			Assert.Equal(UIBasicSprite.Flip.Horizontally, sprite.flip);
			break;
		case "BlueLittleBrother":
		case "PinkLittleBrother":
			string colour = kind == "BlueLittleBrother" ? "blue" : "pink";
			Assert.True(Level.Until(() => body.position.y > 0.3f) && Level.Until(() => body.position.y == 0f));
			float landed = body.position.x;
			Assert.True(Level.Until(() => body.position.y > 0.3f));
			Assert.Equal("spybot_" + colour + "_anim_1", sprite.spriteName);
			Assert.True(Level.Until(() => body.position.y == 0f));
			Assert.Equal((colour == "blue" ? 34f : 42f) - landed, body.position.x, 0.01f);
			if (colour == "pink") Assert.Equal("spybot_pink_anim_2", sprite.spriteName);
			else Assert.Equal(11f, enemy.GetComponentInChildren<UISpriteAnimation>().framesPerSecond);
			break;
		case "Spyder":
			Level.Touch(trigger, player);
			Host.Run(1.25f);
			Assert.Equal(start.y - 2.5f, body.position.y, 0.1f);
			Assert.True(GameObject.Find("Web").activeSelf);
			break;
		case "Fisheye":
			Assert.True(Level.Until(() => body.position.y == -2f));
			Level.Touch(trigger, player);
			Host.Run(0.8f);
			Assert.True(body.position.y > -1.5f);
			Assert.Equal(180f, body.localRotation.eulerAngles.z, 1f);
			Assert.True(Level.Until(() => body.position.y == -2f));
			break;
		case "FlyingDelilah":
			Level.Touch(trigger, player);
			Assert.True(Playing("flying_delilah"));
			Host.Run(0.9f);
			Assert.Equal(start, body.position);
			Host.Run(1f);
			Assert.True(body.position.x > start.x + 1f && body.position.y < start.y);
			break;
		case "BouncyBeachBall":
			Host.Run(0.25f);
			Assert.True(body.position.y > 0.2f);
			Host.Run(0.75f);
			Assert.True(body.position.x < start.x - 0.5f);
			Assert.StartsWith("beach_ball_", sprite.spriteName);
			break;
		case "RockPaperScissors":
			Transform rock = body.Find("Rock/Object"), paper = body.Find("Paper/Object");
			Assert.True(Level.Until(() => rock.position.y > 0.3f) && Level.Until(() => rock.position.y == 0f));
			Assert.Equal(12f, rock.position.x, 0.01f);
			Assert.True(Playing("rock"));
			Assert.Equal(14f, paper.position.x);
			Assert.True(Level.Until(() => paper.position.y > 0.3f));
			touch = paper.GetComponent<TriggerMessageDispatcher>();
			break;
		}
		Level.Touch(touch, player);
		Host.Run(0.1f);
		Assert.Equal(2, player.GetComponent<Health>().health);
		Assert.Equal("heart outline", level.hud.hearts[2].spriteName);
		if (kind == "Spyder") {
			Assert.True(Playing("spyder_fall"));
			float x = body.position.x;
			Host.Run(1.5f);
			Assert.True(body.position.x < x - 1f);
		}
		Assert.Empty(TestGame.errors);
	}

	// 39: the swing knocks a beach ball into the distance, its collider off for a second.
	[Fact]
	public void TheSwingKnocksABeachBallAway() {
		Enemy ball = null;
		Level.Content level = Level.Play(l => ball = MakeEnemy("BouncyBeachBall"));
		TestGame.Press(KeyCode.RightControl, 0f);
		ball.SendMessage("OnTriggerEnter", level.player.attackCollider);
		float z = ball.transform.position.z;
		Host.Run(0.5f);
		Assert.True(ball.transform.position.z > z + 1f);
		Assert.False(ball.collider.enabled);
		Assert.Equal(3, level.player.GetComponent<Health>().health);
		Host.Run(0.6f);
		Assert.True(ball.collider.enabled);
		Assert.Empty(TestGame.errors);
	}

	// Something that is not the player touching a hazard: an actor that notes what it is told.
	class Kite : Actor {
		public readonly List<string> heard = new List<string>();
		public override void OnMessage(string message, object data) { heard.Add(message); }
	}

	static Kite MakeKite(Vector3 at) {
		GameObject go = Make("Kite", at);
		go.AddComponent<SphereCollider>();
		return go.AddComponent<Kite>();
	}

	static bool Near(Vector3 a, Vector3 b) { return (a - b).magnitude < 0.01f; }

	// 40: power lines shock an actor and spark, then rest; water splashes what falls in from above;
	// a kill zone passes anything but the player, whom it kills.
	[Fact]
	public void PowerLinesShockAndSparkWaterSplashesAndAKillZoneTakesOnlyThePlayer() {
		PowerLines lines = null;
		UltimateRope rope = null;
		WaterSplash water = null;
		InstaDeath pit = null;
		Level.Content level = Level.Play(l => {
			GameObject go = Make("Power Lines", new Vector3(6f, 3f, 0f));
			go.AddComponent<BoxCollider>();
			lines = go.AddComponent<PowerLines>();
			rope = Make("Line", new Vector3(6f, 4f, 0f), go.transform).AddComponent<UltimateRope>();
			rope.RopeNodes.Add(new UltimateRope.RopeNode { fLength = 2f });
			lines.ropes = new List<UltimateRope> { rope };
			go = Make("Water", new Vector3(2f, -1f, 0f));
			go.AddComponent<BoxCollider>().size = new Vector3(10f, 2f, 1f);
			water = go.AddComponent<WaterSplash>();
			water.splashTemplate = Resources.Load("Prefabs/Splash") as GameObject;
			pit = Make("Pit", new Vector3(30f, -5f, 0f)).AddComponent<InstaDeath>();
		});
		Kite kite = MakeKite(new Vector3(6f, 3f, 0f));
		lines.SendMessage("OnTriggerEnter", level.player.attackCollider);
		Host.Run(0.1f);
		Assert.Equal(2f, rope.RopeNodes[0].fLength);
		lines.SendMessage("OnTriggerEnter", kite.collider);
		Assert.Equal(new[] { PowerLines.OnHitPowerLines }, kite.heard);
		Host.Run(0.1f);
		Assert.Equal(0.5f, rope.RopeNodes[0].fLength);
		Assert.False(lines.collider.enabled);
		Assert.Equal(lines.transform.position, GameObject.Find("Spark particles(Clone)").transform.position);
		Host.Run(2f);
		Assert.Equal(2f, rope.RopeNodes[0].fLength);
		Host.Run(1.5f);
		Assert.Null(GameObject.Find("Spark particles(Clone)"));
		Host.Run(1.5f);
		Assert.True(lines.collider.enabled);

		water.SendMessage("OnTriggerEnter", Make("Sunk Rock", new Vector3(2f, -2f, 0f)).AddComponent<SphereCollider>());
		Level.Touch(water, level.player);
		Host.Frame();
		Transform splash = water.transform.Find("Splash(Clone)");
		Assert.Equal(1, water.transform.childCount);
		Assert.Equal(new Vector3(level.player.transform.position.x, 0f, 0f), splash.position);
		Assert.True(Playing("splash"));
		Assert.Equal("splash_1", splash.GetComponent<UISprite>().spriteName);
		Host.Run(0.3f);
		Assert.Equal("splash_4", splash.GetComponent<UISprite>().spriteName);
		Host.Run(0.3f);
		Assert.Null(water.transform.Find("Splash(Clone)"));

		pit.SendMessage("OnTriggerEnter", kite.collider);
		Assert.Equal(3, level.player.GetComponent<Health>().health);
		Level.Touch(pit, level.player);
		Host.Run(0.1f);
		Assert.Equal(0, level.player.GetComponent<Health>().health);
		Assert.True(Playing("died"));
		Assert.Equal("heart outline", level.hud.hearts[0].spriteName);
		Assert.True(Level.Until(() => Level.Top() is DeathState, 1f));
		Assert.Empty(TestGame.errors);
	}

	// 40: a switch opens a door and closes a wall for the player only; a room that disables itself on
	// waking stays findable and comes back by stealth; a timed message through an interceptor hurts
	// the player every delay.
	[Fact]
	public void TriggerTogglesAndTheMessageHelpersDoTheirPart() {
		TriggerEnableDisableObjects toggle = null;
		GameObject door = null, wall = null, room = null;
		Level.Content level = Level.Play(l => {
			door = Make("Door", new Vector3(8f, 0f, 0f));
			door.SetActive(false);
			wall = Make("Wall", new Vector3(9f, 0f, 0f));
			GameObject go = Make("Switch", new Vector3(7f, 0f, 0f));
			go.AddComponent<BoxCollider>();
			toggle = go.AddComponent<TriggerEnableDisableObjects>();
			toggle.enableObjects = new[] { door };
			toggle.disableObjects = new[] { wall };
			room = Make("Secret Room", new Vector3(40f, 0f, 0f));
			room.AddComponent<DisableOnAwake>();
		});
		toggle.SendMessage("OnTriggerEnter", MakeKite(new Vector3(7f, 0f, 0f)).collider);
		Assert.True(!door.activeSelf && wall.activeSelf);
		Level.Touch(toggle, level.player);
		Assert.True(door.activeSelf && !wall.activeSelf);

		Assert.False(room.activeSelf);
		Assert.Same(room, Misc.FindGameObjectExt("Secret Room"));
		StealthReactivateGO.StealhReactivate(room);
		Assert.False(room.activeSelf);
		Host.Frame();
		Assert.True(room.activeSelf);
		Assert.Null(GameObject.Find("StealthReactivateGO"));

		GameObject vent = Make("Steam Vent", Vector3.zero);
		vent.AddComponent<MessageReceiverInterceptor>().SetReceiver(level.player.gameObject, Player.OnTakeDamage);
		TweenTimedMessage timer = vent.AddComponent<TweenTimedMessage>();
		timer.receiver = vent;
		timer.messages = new[] { "OnInterceptMessage" };
		timer.delay = 2.5f;
		Health health = level.player.GetComponent<Health>();
		Host.Frame();
		Assert.Equal(2, health.health);
		Host.Run(2.4f);
		Assert.Equal(2, health.health);
		Host.Run(0.2f);
		Assert.Equal(1, health.health);
		Assert.Empty(TestGame.errors);
	}

	// 40: a scrolling material wraps and is reset when it goes; signs face the camera; children's
	// meshes are combined, one mesh per material.
	[Fact]
	public void ScrollingBillboardsAndCombinedMeshesLookRight() {
		TestGame.Reset();
		Camera camera = Make("Main Camera", new Vector3(0f, 2f, -10f)).AddComponent<Camera>();
		camera.tag = "MainCamera";
		camera.transform.rotation = Quaternion.Euler(20f, 30f, 0f);
		Material stone = new Material(Shader.Find("Diffuse")), moss = new Material(Shader.Find("Diffuse"));
		ScrollMaterial river = Make("River", Vector3.zero).AddComponent<ScrollMaterial>();
		river.mat = stone;
		river.scrollSpeed = 0.6f;
		Transform sign = Make("Sign", new Vector3(3f, 0f, 0f)).AddComponent<CameraFacing>().transform;
		CameraFacingBillboard board = Make("Board", new Vector3(-3f, 0f, 0f)).AddComponent<CameraFacingBillboard>();
		board.m_Camera = camera;
		GameObject rocks = Make("Rocks", Vector3.zero), ruins = Make("Ruins", Vector3.zero);
		MeshRenderer[] parts = new[] { rocks, rocks, ruins, ruins }.Select((root, i) => {
			GameObject part = Make("Part", Vector3.right * i, root.transform);
			part.AddComponent<MeshFilter>().sharedMesh = new Mesh();
			MeshRenderer renderer = part.AddComponent<MeshRenderer>();
			renderer.sharedMaterials = new[] { i == 3 ? moss : stone };
			return renderer;
		}).ToArray();
		rocks.AddComponent<CombineChildren>();
		ruins.AddComponent<CombineChildren>();
		Host.Run(1f);
		Assert.Equal(0.6f, stone.mainTextureOffset.y, 0.02f);
		Host.Run(1f);
		Assert.Equal(0.2f, stone.mainTextureOffset.y, 0.02f);
		Object.DestroyImmediate(river);
		Assert.Equal(Vector2.zero, stone.mainTextureOffset);
		Assert.True(Near(-camera.transform.forward, sign.forward));
		Assert.True(Near(camera.transform.forward, board.transform.forward) && Near(camera.transform.up, board.transform.up));
		Assert.True(parts.All(p => !p.enabled));
		Assert.Same(stone, rocks.renderer.material);
		Assert.NotNull(rocks.GetComponent<MeshFilter>().mesh);
		Assert.Equal(new[] { stone, moss }, ruins.GetComponentsInChildren<MeshRenderer>().Where(r => r.name == "Combined mesh").Select(r => r.material).OrderBy(m => m == moss));
		Assert.Empty(TestGame.errors);
	}
}
