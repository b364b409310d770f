using System.Collections.Generic;
using System.Linq;
using Engine.Audio;
using Engine.Cameras;
using Engine.Messaging;
using Engine.Utility;
using UnityEngine;
using Xunit;

// The world of a level: HUD, camera, proximity loading, enemies, hazards and props,
// audio and lights, built from the game's own components and driven by messages, keys and by moving
// things into triggers.
public class WorldTests {
	static Vector3 V(float x, float y = 0f) { return new Vector3(x, y, 0f); }

	[Fact]
	public void TheHudFlashesThenHidesLivesAndNotesAndTheTallyCountsUp() {
		PlanetPoint[] points = null;
		ExtraLife life = null;
		Note note = null;
		CinemaTrigger tally = null;
		Level.Content level = Level.Play(l => {
			points = Enumerable.Range(0, 3).Select(i => Level.Pickup<PlanetPoint>(V(3f + 2f * i))).ToArray();
			life = Level.Pickup<ExtraLife>(V(9f));
			note = Level.Pickup<Note>(V(11f));
			note.type = Note.NoteType.Note2;
			tally = Make("Tally", V(14f)).AddComponent<CinemaTrigger>();
			tally.gameObject.AddComponent<BoxCollider>().isTrigger = true;
			tally.cinemaKey = "Tally";
		});
		var hud = level.hud;
		Host.Run(1f);
		Level.Move(level.player, life);
		Host.Run(1f);
		Assert.True(hud.lives.enabled && hud.lives.GetComponent<FlashingSprite>().enabled);
		Host.Run(1.5f);
		Assert.True(hud.lives.enabled && !hud.lives.GetComponent<FlashingSprite>().enabled);
		Host.Run(2f);
		Assert.False(hud.lives.enabled || hud.playerHead.enabled);
		Level.Move(level.player, note);
		Host.Run(0.1f);
		Assert.True(hud.notes[1].enabled && hud.unlockedText.enabled);
		Assert.Equal(new[] { "note_empty", "note" }, hud.notes.Select(n => n.spriteName));
		Host.Run(4f);
		Assert.False(hud.notes[1].enabled || hud.unlockedText.enabled);
		Level.Move(level.player, points[0]);
		Level.Move(level.player, points[1]);
		Level.Move(level.player, tally);
		Assert.True(Level.Until(() => hud.collectedNotesParent.gameObject.activeSelf));
		Assert.Equal("1 / 2 MUSIC NOTES COLLECTED", hud.numCollectedNotesText.text);
		Assert.Equal("00 / 3 PLANET POINTS COLLECTED", hud.numCollectedPPText.text);
		Assert.False(hud.numCollectedPPPointsText.gameObject.activeSelf);
		Assert.True(Level.Until(() => TestGame.Dialog<ChatDialog>()?.label.text == "Tally done."));
		Assert.Equal("02 / 3 PLANET POINTS COLLECTED", hud.numCollectedPPText.text);
		Assert.Equal("COLLECT ALL PLANET POINTS\nTO UNLOCK CHALLENGE MODE.", hud.collectedPPrewardText.text);
		Assert.True(hud.collectedPPrewardText.enabled && hud.numCollectedPPPointsText.gameObject.activeSelf);
		Assert.Empty(TestGame.errors);
	}

	static CameraNode Node(string name, Vector3 at, Vector3 offset) {
		var node = Make(name, at).AddComponent<CameraNode>();
		node.offsetPos = offset;
		return node;
	}

	// The spawn's node follows inside its limit; leaving a trigger on its blue side blends to a
	// node whose path blends its offset (by axis or by ratio); a stop cancels the blend and holds the
	// camera until a start.
	[Fact]
	public void CameraNodesFollowInsideLimitsTriggersSwitchAndPathsBlend() {
		CameraTrigger trigger = null;
		CameraNode hall = null;
		Level.Content level = Level.Play(l => {
			l.Spawn("Start").cameraNode.limitPosMax = V(6f);
			trigger = new GameObject("Camera Trigger").AddComponent<CameraTrigger>();
			trigger.transform.position = V(8f);
			trigger.redCameraNode = l.Spawn("Start").cameraNode;
			hall = Node("Hall", Vector3.zero, Vector3.zero);
			hall.gameObject.AddComponent<CameraNodePath>().path = new[] { Node("Hall A", V(10f), new Vector3(0f, 2f, -10f)), Node("Hall B", V(30f), new Vector3(0f, 8f, -10f)) };
			trigger.blueCameraNode = hall;
		});
		Transform camera = level.camera.transform, player = level.player.transform;
		Host.Hold(KeyCode.RightArrow);
		Assert.True(Level.Until(() => player.position.x > 6.5f));
		Host.Release(KeyCode.RightArrow);
		Host.Run(5f);
		Assert.Equal(6f, camera.position.x, 0.05f);
		var before = camera.position;
		Host.Hold(KeyCode.RightArrow);
		Assert.True(Level.Until(() => level.camera.GetComponent<CameraVisitor>().currentNode == hall, 1f));
		Host.Release(KeyCode.RightArrow);
		Host.Run(0.5f);
		Assert.True(camera.position.x > before.x + 0.5f && camera.position.x < hall.transform.position.x - 0.5f);
		MessageSubscription.GetInstance().Dispatch(CameraVisitor.OnStopVisiting, true);
		Host.Run(0.2f);
		Assert.Null(level.camera.GetComponent<CameraSwitch>());
		var held = camera.position;
		Host.Hold(KeyCode.RightArrow);
		Assert.True(Level.Until(() => player.position.x > 20f));
		Host.Release(KeyCode.RightArrow);
		Assert.Equal(held, camera.position);
		MessageSubscription.GetInstance().Dispatch(CameraVisitor.OnStartVisiting, null);
		Host.Run(5f);
		Assert.True(Near(hall.transform.position, camera.position, 0.05f));
		Assert.Equal(player.position.x, camera.position.x, 0.2f);
		Assert.Equal(player.position.y + 2f + 6f * (player.position.x - 10f) / 20f, camera.position.y, 0.2f);
		// By the ratio of the distances to the ends, a straight path blends the same way.
		hall.GetComponent<CameraNodePath>().useDiffAsAxis = false;
		Host.Run(5f);
		Assert.Equal(player.position.y + 2f + 6f * (player.position.x - 10f) / 20f, camera.position.y, 0.2f);
		Assert.Empty(TestGame.errors);
	}

	// A teleport during a slow blend to the destination's own node puts the camera there at
	// once, and the camera follows the player on from there.
	[Fact]
	public void ATeleportDuringACameraBlendMovesTheCameraAtOnceAndItFollowsOn() {
		Level.Content level = Level.Play(l => {
			CameraTrigger trigger = new GameObject("Camera Trigger").AddComponent<CameraTrigger>();
			trigger.transform.position = V(2f);
			trigger.blueCameraNode = l.Spawn("Forest 1").cameraNode;
			trigger.blueSwitchCameraTime = 10f;
			Teleport teleport = new GameObject("Teleport").AddComponent<Teleport>();
			teleport.transform.position = V(5f);
			teleport.destination = l.Spawn("Forest 1");
			teleport.directionToWalk = Vector3.right;
		}, "Start", "Forest 1");
		Transform camera = level.camera.transform, player = level.player.transform;
		Host.Hold(KeyCode.RightArrow);
		Assert.True(Level.Until(() => Level.Top() is TeleportState, 2f));
		Host.Release(KeyCode.RightArrow);
		Assert.True(Level.Until(() => player.position.x > 19f));
		Host.Frame();
		Assert.Equal(player.position.x, camera.position.x, 0.5f);
		Assert.True(Level.Until(() => Level.Top() == null));
		Host.Hold(KeyCode.RightArrow);
		Host.Run(1f);
		Host.Release(KeyCode.RightArrow);
		Host.Run(5f);
		Assert.True(player.position.x > 25f);
		Assert.Equal(player.position.x, camera.position.x, 0.5f);
		Assert.Empty(TestGame.errors);
	}

	static GameObject Make(string name, Vector3 at, Transform parent = null) {
		var go = new GameObject(name);
		go.transform.parent = parent;
		go.transform.position = at;
		return go;
	}

	// An enemy's object in its own proximity group, as a level holds its enemies, with its sprite on a
	// child; built inactive, so that its Awake runs at activation with every field set.
	static GameObject Body(string name, Vector3 at, string sprite = "") {
		var group = Make(name + " Group", at);
		group.AddComponent<LoadByProximity>();
		var go = Make(name, at, group.transform);
		go.SetActive(false);
		var art = Make("Sprite", at, go.transform);
		art.AddComponent<UISprite>().spriteName = sprite;
		art.AddComponent<UISpriteAnimation>();
		go.AddComponent<BoxCollider>();
		return go;
	}

	static JumpPath Jumps(GameObject go, float visitTime, params Vector3[] nodes) {
		var jump = go.AddComponent<JumpPath>();
		jump.path = nodes.Select(n => Make("Node", n).transform).ToArray();
		jump.time = 1f;
		jump.visitTime = visitTime;
		return jump;
	}

	// A zone (its collider a trigger) that tells the actor when the player enters.
	static void Dispatcher(GameObject go, Actor to, string message) {
		(go.GetComponent<Collider>() ?? go.AddComponent<BoxCollider>()).isTrigger = true;
		var trigger = go.AddComponent<TriggerMessageDispatcher>();
		trigger.actorMsgReceiver = to;
		trigger.msgOnTriggerEnter = message;
	}

	static T Activate<T>(T enemy) where T : Component { enemy.gameObject.SetActive(true); return enemy; }

	static Enemy MakeEnemy(string kind) {
		GameObject go;
		switch (kind) {
		case "GreenLittleBrother":
			var green = Level.GreenLittleBrother(V(8f));
			// Turned about y, as a level may place it: it still walks its path.
			green.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
			green.GetComponent<WalkPath>().path = new[] { Make("Node", V(8f)).transform, Make("Node", V(12f)).transform };
			green.GetComponent<WalkPath>().speed = 2f;
			return green;
		case "BlueLittleBrother":
			Jumps(go = Body(kind, V(16f)), 1f, V(16f), V(18f));
			return Activate(go.AddComponent<BlueLittleBrother>());
		case "PinkLittleBrother":
			Jumps(go = Body(kind, V(20f)), 1f, V(20f), V(22f));
			return Activate(go.AddComponent<PinkLittleBrother>());
		case "Spyder":
			go = Body(kind, V(14f, 6f));
			Make("Web", V(14f, 6f), go.transform.parent);
			go.AddComponent<Rigidbody>().isKinematic = true;
			var spyder = go.AddComponent<Spyder>();
			Dispatcher(Make("Drop Trigger", V(14f), go.transform.parent), spyder, "OnTriggered");
			return Activate(spyder);
		case "Fisheye":
			Jumps(go = Body(kind, V(10f, -2f)), -1f, V(10f, -2f));
			var fish = go.AddComponent<Fisheye>();
			fish.rotateTime = 0.2f;
			Dispatcher(Make("Leap Trigger", V(10f), go.transform.parent), fish, "OnTriggerEnter");
			return Activate(fish);
		case "FlyingDelilah":
			go = Body(kind, V(12f, 4f));
			var delilah = go.AddComponent<FlyingDelilah>();
			delilah.flyDestination = Make("Landing", V(20f)).transform;
			Dispatcher(Make("Wall Trigger", V(10f), go.transform.parent), delilah, FlyingDelilah.OnPlayerEnteredTrigger);
			return Activate(delilah);
		case "BouncyBeachBall":
			return Activate(Body(kind, V(12f), "beach_ball_1").AddComponent<BouncyBeachBall>());
		default:
			// Rock, paper and scissors each jump between two nodes of their own, one after another.
			go = Body(kind, V(10f));
			var rps = go.AddComponent<RockPaperScissors>();
			rps.visitTime = 0.5f;
			Transform[][] nodes = new[] { "Rock", "Paper", "Scissors" }.Select((name, i) => {
				var item = Make(name, V(10f + 4f * i), go.transform);
				var thing = Make("Object", item.transform.position, item.transform);
				thing.AddComponent<BoxCollider>().size = Vector3.one * 2f;
				thing.AddComponent<JumpPath>().time = 1f;
				Dispatcher(thing, rps, "OnPlayerInCollider");
				var path = Make("Path", item.transform.position, item.transform);
				return new[] { Make(name + " 0", item.transform.position, path.transform).transform, Make(name + " 1", item.transform.position + Vector3.right * 2f, path.transform).transform };
			}).ToArray();
			rps.jumpOrder = new[] { nodes[0][1], nodes[1][1], nodes[2][1], nodes[0][0], nodes[1][0], nodes[2][0] };
			return Activate(rps);
		}
	}

	static int Health(Level.Content level) { return level.player.GetComponent<Health>().health; }

	// A far group starts unloaded; the loader's sphere (the camera's, on a kinematic body, following
	// the player) entering loads it (an enemy in it back at its start, a fish that leaps only at the
	// player staying down), leaving unloads it.
	[Fact]
	public void AProximityGroupLoadsAsTheLoaderEntersAndUnloadsAsItLeaves() {
		GameObject rock = null, moss = null, fish = null;
		PinkLittleBrother pink = null;
		Level.Content level = Level.Play(l => {
			l.camera.gameObject.AddComponent<Rigidbody>().isKinematic = true;
			var go = Body("Pink", V(100f));
			Jumps(go, 0.5f, V(100f), V(102f));
			pink = Activate(go.AddComponent<PinkLittleBrother>());
			rock = Make("Rock", V(96f), pink.transform.parent);
			moss = Make("Moss", V(96f, 1f), rock.transform);
			fish = Make("Fish", V(98f, -2f), rock.transform.parent);
			fish.AddComponent<BoxCollider>();
			Jumps(fish, -1f, V(98f, -2f));
			fish.AddComponent<Fisheye>();
		});
		Assert.False(rock.activeSelf || pink.gameObject.activeSelf);
		Level.Move(level.player, V(60f));
		Assert.True(Level.Until(() => rock.activeSelf, 5f));
		Assert.True(moss.activeInHierarchy && pink.gameObject.activeSelf);
		Assert.Equal(V(100f), pink.transform.position);
		Assert.True(Level.Until(() => pink.transform.position.y > 0.3f, 2f));
		Level.Move(level.player, V(0f));
		Assert.True(Level.Until(() => !rock.activeSelf, 5f));
		Assert.False(pink.gameObject.activeSelf);
		Level.Move(level.player, V(60f));
		Assert.True(Level.Until(() => rock.activeSelf, 5f));
		Assert.Equal(V(100f), pink.transform.position);
		Assert.False(Level.Until(() => fish.transform.position.y > -2f, 1f));
		Assert.Empty(TestGame.errors);
	}

	// Each enemy does its move, then its touch costs the player a heart; the swing hits the ball.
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
		var player = level.player;
		var body = enemy.transform;
		var start = body.position;
		var sprite = enemy.GetComponentInChildren<UISprite>();
		var trigger = Object.FindObjectsOfType<TriggerMessageDispatcher>().FirstOrDefault(d => d.actorMsgReceiver == enemy);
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
			Level.Move(player, trigger);
			Host.Run(1.25f);
			Assert.Equal(start.y - 2.5f, body.position.y, 0.1f);
			Assert.True(GameObject.Find("Web").activeSelf);
			break;
		case "Fisheye":
			Assert.True(Level.Until(() => body.position.y == -2f));
			Level.Move(player, trigger);
			Host.Run(0.8f);
			Assert.True(body.position.y > -1.5f);
			Assert.Equal(180f, body.localRotation.eulerAngles.z, 1f);
			Assert.True(Level.Until(() => body.position.y == -2f));
			break;
		case "FlyingDelilah":
			Level.Move(player, trigger);
			Assert.True(TestGame.Playing("flying_delilah"));
			Host.Run(1.9f);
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
			Assert.True(TestGame.Playing("rock"));
			Assert.Equal(14f, paper.position.x);
			Assert.True(Level.Until(() => paper.position.y > 0.3f));
			touch = paper.GetComponent<TriggerMessageDispatcher>();
			break;
		}
		// The player steps into it from the left (a spyder then chases that way).
		Level.Move(player, touch.transform.position + Vector3.left * 0.8f);
		Host.Run(0.1f);
		Assert.Equal(2, Health(level));
		Assert.Equal("heart outline", level.hud.hearts[2].spriteName);
		if (kind == "Spyder") {
			Assert.True(TestGame.Playing("spyder_fall"));
			float x = body.position.x;
			Host.Run(1.5f);
			Assert.True(body.position.x < x - 1f);
		}
		if (kind == "BouncyBeachBall") {
			// The swing knocks it away into the distance, its collider off for a second.
			float z = body.position.z;
			TestGame.Press(KeyCode.RightControl, 0f);
			Host.Run(0.5f);
			Assert.True(body.position.z > z + 1f && !enemy.collider.enabled);
			Host.Run(0.6f);
			Assert.True(enemy.collider.enabled);
		}
		Assert.Empty(TestGame.errors);
	}

	// Delilah's rope, zapped twice within a second, gets its own length back; set off just before
	// the player dies, she waits on her wall after the respawn for the next touch. She stands outside
	// a proximity group, so the game finds her at the start and resets her at a respawn; the camera's
	// sphere, on a kinematic body, loads her.
	[Fact]
	public void FlyingDelilahsRopeComesBackAndARespawnEndsHerPendingFlight() {
		FlyingDelilah delilah = null;
		UltimateRope rope = null;
		GameObject pit = null;
		Level.Content level = Level.Play(l => {
			l.camera.gameObject.AddComponent<Rigidbody>().isKinematic = true;
			delilah = (FlyingDelilah)MakeEnemy("FlyingDelilah");
			delilah.transform.parent = null;
			delilah.flyDelayWhenTriggered = 15f;
			rope = Make("Rope", V(12f, 8f)).AddComponent<UltimateRope>();
			rope.RopeNodes.Add(new UltimateRope.RopeNode { fLength = 4f });
			GameObject art = delilah.GetComponentInChildren<UISprite>().gameObject;
			art.AddComponent<FlyingDelilahAnimationController>().rope = rope;
			art.AddComponent<Animation>().clip = new AnimationClip { name = "Zap", length = 0.6f, events = new[] { 0.1f, 0.5f }.Select(t => new AnimationEvent { time = t, functionName = "OnZap" }).ToArray() };
			pit = Make("Pit", V(-5f));
			pit.AddComponent<BoxCollider>().isTrigger = true;
			pit.AddComponent<InstaDeath>();
		});
		delilah.GetComponentInChildren<Animation>().Play();
		Host.Run(0.3f);
		Assert.Equal(1f, rope.RopeNodes[0].fLength);
		Host.Run(2f);
		Assert.Equal(4f, rope.RopeNodes[0].fLength);

		var trigger = Object.FindObjectsOfType<TriggerMessageDispatcher>().First(d => d.actorMsgReceiver == delilah);
		Vector3 start = delilah.transform.position;
		Level.Move(level.player, trigger);
		Level.Move(level.player, pit.transform.position);
		Assert.True(Level.Until(() => TestGame.Dialog<CharacterSelect>() != null));
		Host.Press(KeyCode.Space);
		Assert.True(Level.Until(() => Level.Top() == null));
		Host.Run(15f);
		Assert.Equal(start, delilah.transform.position);
		Level.Move(level.player, trigger);
		Assert.True(TestGame.Playing("flying_delilah"));
		Assert.Empty(TestGame.errors);
	}

	// Jump paths that reuse their first arc (no recalculation): one between two nodes tells its
	// actor of the peak on the way back too; one on a single node hops again in place.
	[Fact]
	public void JumpPathsReusingTheirArcPeakBothWaysAndHopAgainInPlace() {
		Kite across = null, inPlace = null;
		Level.Play(l => {
			GameObject go;
			Jumps(go = Body("Across", V(16f)), 0.5f, V(16f), V(18f)).recalculatePath = false;
			across = Activate(go.AddComponent<Kite>());
			Jumps(go = Body("In Place", V(24f)), 0.5f, V(24f)).recalculatePath = false;
			inPlace = Activate(go.AddComponent<Kite>());
		});
		Assert.True(Level.Until(() => across.heard.Count(m => m == JumpPath.OnJump) == 3 && inPlace.heard.Count(m => m == JumpPath.OnJump) == 3));
		Assert.Equal(2, across.heard.Count(m => m == JumpPath.OnMaxHeight));
		Assert.Empty(TestGame.errors);
	}

	// Something that is not the player touching a hazard (or riding a jump path): an actor that notes
	// what it is told.
	class Kite : Actor {
		public readonly List<string> heard = new List<string>();
		public override void OnMessage(string message, object data) { heard.Add(message); }
	}

	static Kite MakeKite(Vector3 at) {
		var go = Make("Kite", at);
		go.AddComponent<SphereCollider>();
		go.AddComponent<Rigidbody>().isKinematic = true;
		return go.AddComponent<Kite>();
	}

	static bool Near(Vector3 a, Vector3 b, float by = 0.01f) { return (a - b).magnitude < by; }

	// Power lines shock an actor and spark, then rest; water splashes what falls in from above;
	// a kill zone passes anything but the player, whom it kills.
	[Fact]
	public void PowerLinesShockAndSparkWaterSplashesAndAKillZoneTakesOnlyThePlayer() {
		PowerLines lines = null;
		UltimateRope rope = null, high = null;
		WaterSplash water = null;
		InstaDeath pit = null;
		Level.Content level = Level.Play(l => {
			var go = Make("Power Lines", V(6f, 3f));
			go.AddComponent<BoxCollider>();
			lines = go.AddComponent<PowerLines>();
			rope = Make("Line", V(6f, 4f), go.transform).AddComponent<UltimateRope>();
			rope.RopeNodes.Add(new UltimateRope.RopeNode { fLength = 2f });
			high = Make("High Line", V(6f, 5f), go.transform).AddComponent<UltimateRope>();
			high.RopeNodes.Add(new UltimateRope.RopeNode { fLength = 3f });
			lines.ropes = new List<UltimateRope> { rope, high };
			go = Make("Water", V(20f, -1f));
			var surface = go.AddComponent<BoxCollider>();
			surface.size = new Vector3(10f, 2f, 1f);
			surface.isTrigger = true;
			water = go.AddComponent<WaterSplash>();
			water.splashTemplate = Resources.Load("Prefabs/Splash") as GameObject;
			go = Make("Pit", V(30f, -5f));
			go.AddComponent<BoxCollider>().isTrigger = true;
			pit = go.AddComponent<InstaDeath>();
		});
		var kite = MakeKite(V(6f, 8f));
		Level.Move(kite, lines);
		Assert.Equal(new[] { PowerLines.OnHitPowerLines }, kite.heard);
		Level.Move(kite, V(6f, 8f));
		Host.Run(0.1f);
		Assert.Equal(0.5f, rope.RopeNodes[0].fLength);
		Assert.False(lines.collider.enabled);
		Assert.Equal(lines.transform.position, GameObject.Find("Spark particles(Clone)").transform.position);
		Host.Run(2f);
		// Each line gets its own length back.
		Assert.Equal(2f, rope.RopeNodes[0].fLength);
		Assert.Equal(3f, high.RopeNodes[0].fLength);
		Host.Run(1.5f);
		Assert.Null(GameObject.Find("Spark particles(Clone)"));
		Host.Run(1.5f);
		Assert.True(lines.collider.enabled);

		var rock = Make("Sunk Rock", V(20f, -2f));
		rock.AddComponent<SphereCollider>();
		rock.AddComponent<Rigidbody>().isKinematic = true;
		Level.Move(level.player, V(20f));
		Host.Frame();
		var splash = water.transform.Find("Splash(Clone)");
		Assert.Equal(1, water.transform.childCount);
		Assert.Equal(V(level.player.transform.position.x), splash.position);
		Assert.True(TestGame.Playing("splash"));
		Assert.Equal("splash_1", splash.GetComponent<UISprite>().spriteName);
		Host.Run(0.3f);
		Assert.Equal("splash_4", splash.GetComponent<UISprite>().spriteName);
		Host.Run(0.3f);
		Assert.Null(water.transform.Find("Splash(Clone)"));

		Level.Move(kite, pit);
		Assert.Equal(3, Health(level));
		Level.Move(level.player, pit);
		Host.Run(0.1f);
		Assert.Equal(0, Health(level));
		Assert.True(TestGame.Playing("died"));
		Assert.True(Level.Until(() => Level.Top() is DeathState, 1f));
		Assert.Empty(TestGame.errors);
	}

	// A switch opens a door and closes a wall for the player only; a room that disables itself on
	// waking stays findable and comes back by stealth; a timed message through an interceptor hurts
	// the player every delay.
	[Fact]
	public void TriggerTogglesAndTheMessageHelpersDoTheirPart() {
		TriggerEnableDisableObjects toggle = null;
		GameObject door = null, wall = null, room = null;
		Level.Content level = Level.Play(l => {
			door = Make("Door", V(8f));
			door.SetActive(false);
			wall = Make("Wall", V(9f));
			var go = Make("Switch", V(7f));
			go.AddComponent<BoxCollider>();
			toggle = go.AddComponent<TriggerEnableDisableObjects>();
			toggle.enableObjects = new[] { door };
			toggle.disableObjects = new[] { wall };
			room = Make("Secret Room", V(40f));
			room.AddComponent<DisableOnAwake>();
		});
		Level.Move(MakeKite(V(7f, 8f)), toggle);
		Assert.True(!door.activeSelf && wall.activeSelf);
		Level.Move(level.player, toggle);
		Assert.True(door.activeSelf && !wall.activeSelf);

		Assert.False(room.activeSelf);
		Assert.Same(room, Misc.FindGameObjectExt("Secret Room"));
		StealthReactivateGO.StealhReactivate(room);
		Assert.False(room.activeSelf);
		Host.Frame();
		Assert.True(room.activeSelf);
		Assert.Null(GameObject.Find("StealthReactivateGO"));

		var vent = Make("Steam Vent", Vector3.zero);
		var interceptor = vent.AddComponent<MessageReceiverInterceptor>();
		interceptor.receiver = level.player.gameObject;
		interceptor.message = Player.OnTakeDamage;
		var timer = vent.AddComponent<TweenTimedMessage>();
		timer.receiver = vent;
		timer.messages = new[] { "OnInterceptMessage" };
		timer.delay = 2.5f;
		Host.Frame();
		Assert.Equal(2, Health(level));
		Host.Run(2.4f);
		Assert.Equal(2, Health(level));
		Host.Run(0.2f);
		Assert.Equal(1, Health(level));
		Assert.Empty(TestGame.errors);
	}

	// A scrolling material wraps and is reset when it goes; signs face the camera; children's
	// meshes are combined, one mesh per material.
	[Fact]
	public void ScrollingBillboardsAndCombinedMeshesLookRight() {
		TestGame.Reset();
		var camera = Make("Main Camera", new Vector3(0f, 2f, -10f)).AddComponent<Camera>();
		camera.tag = "MainCamera";
		camera.transform.rotation = Quaternion.Euler(20f, 30f, 0f);
		Material stone = new Material(Shader.Find("Diffuse")), moss = new Material(Shader.Find("Diffuse"));
		var river = Make("River", Vector3.zero).AddComponent<ScrollMaterial>();
		river.mat = stone;
		river.scrollSpeed = 0.6f;
		var sign = Make("Sign", V(3f)).AddComponent<CameraFacing>().transform;
		var board = Make("Board", V(-3f)).AddComponent<CameraFacingBillboard>();
		board.m_Camera = camera;
		GameObject rocks = Make("Rocks", Vector3.zero), ruins = Make("Ruins", Vector3.zero);
		MeshRenderer[] parts = new[] { rocks, rocks, ruins, ruins }.Select((root, i) => {
			var part = Make("Part", Vector3.right * i, root.transform);
			part.AddComponent<MeshFilter>().sharedMesh = new Mesh();
			var renderer = part.AddComponent<MeshRenderer>();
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
		Assert.Equal(new[] { stone, moss }, ruins.GetComponentsInChildren<MeshRenderer>().Where(r => r.name == "Combined mesh").Select(r => r.material).OrderBy(m => m == moss));
		Assert.Empty(TestGame.errors);
	}

	// The list names each clip with its type; an effect plays once, music loops; volumes follow
	// the type; a type pauses and resumes; intro then loop; fades out and in, and out for good.
	[Fact]
	public void TheAudioListPlaysLoopsSetsVolumesPausesAndFades() {
		TestGame.Reset();
		var audio = AudioManager.GetInstance();
		Assert.Equal(new[] { AudioId.MUSIC, AudioId.EFFECTS, AudioId.AMBIENCE, -1 }, new[] { "menu", "1up", "cellphone_ring", "kazoo" }.Select(audio.GetAudioType));
		AudioController pad = audio.PlayClip("jumppad"), music = audio.PlayClip("whocares_8bit", true);
		Host.Frame();
		Assert.True(pad.IsPlaying && music.IsPlaying);
		Host.Run(2.5f);
		Assert.True(pad == null && music.IsPlaying);

		audio.SetTypeMasterVolume(AudioId.MUSIC, 0.4f);
		audio.SetTypeVolume(AudioId.EFFECTS, 0.5f);
		AudioController life = audio.PlayClip("1up");
		Host.Frame();
		Assert.Equal(new[] { 0.4f, 0.5f }, new[] { music.Volume, life.Volume });
		audio.PauseAudio(AudioId.MUSIC);
		Host.Run(0.6f);
		Assert.False(music.IsPlaying);
		Assert.True(life == null);
		audio.ResumeAudio(AudioId.MUSIC);
		Assert.True(music.IsPlaying);

		var boss = audio.PlayClip("Boss Music", new List<string> { "bossfight_intro" }, new List<string> { "bossfight" });
		Host.Frame();
		Assert.Equal("bossfight_intro", boss.audio.clip.name);
		Assert.Equal(0.4f, boss.Volume);
		Host.Run(2f);
		Assert.Equal("bossfight", boss.audio.clip.name);
		Host.Run(2f);
		Assert.True(boss.IsPlaying && boss.audio.clip.name == "bossfight");
		audio.StopAudio("Boss Music");
		Host.Frame();
		Assert.True(boss == null);

		audio.FadeOut(AudioId.MUSIC, 1f);
		Host.Run(0.5f);
		Assert.Equal(0.2f, music.Volume, 0.02f);
		Host.Run(0.6f);
		Assert.True(music.Volume == 0f && music.IsPlaying);
		audio.FadeIn(AudioId.MUSIC, 1f);
		Host.Run(1.1f);
		Assert.Equal(0.4f, music.Volume, 0.001f);
		audio.FadeOut(AudioId.MUSIC, 1f, true);
		Host.Run(1.1f);
		Assert.True(music == null);
		Assert.Empty(audio.GetPlayingAudio(AudioId.MUSIC));

		// Two of one effect stop with their type; a clip that is not playing is left alone.
		AudioController one = audio.PlayClip("1up"), two = audio.PlayClip("1up");
		audio.StopAudio(AudioId.EFFECTS);
		Host.Frame();
		Assert.True(one == null && two == null);
		audio.PauseAudio("1up");
		audio.ResumeAudio("1up");
		audio.FadeOut("1up");
		audio.SetVolume("1up", 1f);
		audio.FadeIn("1up");
		Assert.Empty(TestGame.errors);
	}

	// The saved setting turns every light's shadows off but the one that ignores it; switching
	// shadows on in the display menu (pause, options) reaches the game, which gives them hard shadows.
	[Fact]
	public void TheSavedShadowSettingReachesTheLightsAndTheDisplayMenuChangesIt() {
		Light afternoon = null, cookie = null;
		Level.Content level = Level.Play(l => {
			SaveLoad.Save(GameData.SHADOWS_KEY, (int)GameData.ShadowSettings.OFF);
			afternoon = Make("Afternoon", Vector3.zero).AddComponent<Light>();
			cookie = Make("Cookie", Vector3.zero).AddComponent<Light>();
			cookie.gameObject.AddComponent<IgnoreSettingShadow>();
			afternoon.shadows = cookie.shadows = LightShadows.Soft;
		});
		Assert.Equal(new[] { LightShadows.None, LightShadows.Soft }, new[] { afternoon.shadows, cookie.shadows });
		TestGame.Press(KeyCode.Return, 0.5f);
		TestGame.Press(KeyCode.DownArrow);
		TestGame.Press(KeyCode.Space, 1.5f);
		TestGame.Press(KeyCode.Space, 1.5f);
		Assert.Equal("OFF", Object.FindObjectOfType<DisplayMenu>().optionValues[0].text);
		TestGame.Press(KeyCode.RightArrow, 0.5f);
		Assert.Equal(1, PlayerPrefs.GetInt(GameData.SHADOWS_KEY));
		Assert.Equal(new[] { LightShadows.Hard, LightShadows.Soft }, new[] { afternoon.shadows, cookie.shadows });
		Assert.Equal(150f, QualitySettings.shadowDistance);
		Assert.Contains("SHADOWS MAY CAUSE WEIRDNESS. STILL WORKING ON IT.", TestGame.Labels(TestGame.Dialog<SelectionMenu>()));
		Assert.Empty(TestGame.errors);
	}
}
