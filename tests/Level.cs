using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

// Level content as the scene "Level 1 - Who Cares" would hold it, built from the game's own
// components (engine scenes are not written), and the start of the game in that scene.
public static class Level {
	public const string Name = "Level 1 - Who Cares";
	// The folder the host names for the level: its own cinema scripts and prefabs under Resources/,
	// and the ending's "Mockups" scene (the level's content is built here, not read from a scene).
	public static readonly string Folder = System.IO.Path.Combine(AppContext.BaseDirectory, "Data", "Level");

	public class Content {
		public Player player;
		public Camera camera;
		public PlayerHUD hud;
		public readonly List<PlayerSpawn> spawns = new List<PlayerSpawn>();
		public PlayerSpawn Spawn(string name) { return spawns.First(s => s.name == name); }
	}

	// A fresh run (no saved data) started in the level.
	public static Content Start(Action<Content> more = null, params string[] spawns) {
		TestGame.Reset();
		return Boot(more, spawns);
	}

	// Starts the level on the saved data as it stands. As in Unity, the scene is loaded first; the
	// first Awake that asks for Rennomex creates it, and its Start finds the Player and pushes
	// GameState. (TestGame.Boot loads the scene again, which would destroy this content.)
	public static Content Boot(Action<Content> more = null, params string[] spawns) {
		Host.scenesFolder = Folder;
		Host.LoadFirstScene(Name);
		Content level = Build(spawns);
		if (more != null) more(level);
		Host.Frame();
		return level;
	}

	// Starts the level and plays through the title and character select (the first hero, Jump)
	// until free play begins: the player has just spawned and walks in.
	public static Content Play(Action<Content> more = null, params string[] spawns) {
		Content level = Start(more, spawns);
		Until(() => TestGame.Dialog<CharacterSelect>() != null);
		Host.Press(KeyCode.Space);
		Until(() => Top() == null);
		return level;
	}

	// The state on top of GameState's own stack (character select, cinema, death...); null in free play.
	public static object Top() {
		object game = TestGame.TopState(Rennomex.GetInstance());
		FieldInfo field = game.GetType().GetField("_stateMachine", BindingFlags.NonPublic | BindingFlags.Instance);
		return ((Engine.StateMachine.StateMachine)field.GetValue(game)).Peek();
	}

	// Runs frames until the condition holds (true) or the seconds run out (false).
	public static bool Until(Func<bool> condition, float seconds = 15f) {
		for (float t = 0f; !condition(); t += Time.frameLength) {
			if (t > seconds) return false;
			Host.Frame();
		}
		return true;
	}

	// The player, a spawn for each name ("Start" when none is given), the main camera (its visitor, the
	// pause blur, the proximity loader) and the HUD.
	public static Content Build(params string[] spawns) {
		Content level = new Content();
		GameObject cam = new GameObject("Main Camera") { tag = "MainCamera" };
		level.camera = cam.AddComponent<Camera>();
		cam.AddComponent<CameraVisitor>();
		cam.AddComponent<BlurEffect>().enabled = false;
		cam.AddComponent<ProximityLoaderCollider>().GetComponent<SphereCollider>().radius = 50f;
		level.hud = UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Player HUD") as GameObject).GetComponent<PlayerHUD>();
		if (spawns.Length == 0) spawns = new[] { "Start" };
		for (int i = 0; i < spawns.Length; i++) level.spawns.Add(Spawn(spawns[i], new Vector3(i * 20f, 0f, 0f)));
		level.player = Player(Vector3.zero);
		return level;
	}

	// The player as a level holds it: controller and input before Player, whose Awake and OnEnable
	// use them; the sprite on a grandchild (animations zero its parent); the attack collider on a child;
	// its own collider a trigger on a kinematic body, so that it meets triggers and solid colliders
	// alike (the rock, paper and scissors' spheres are solid).
	public static Player Player(Vector3 at) {
		GameObject go = new GameObject("Player") { tag = "Player", layer = LayerMask.NameToLayer("Player") };
		go.transform.position = at;
		GameObject art = Child(go, "Art");
		GameObject sprite = Child(art, "Sprite");
		sprite.AddComponent<UISprite>().atlas = new GameObject("Player Atlas").AddComponent<UIAtlas>();
		sprite.AddComponent<UISpriteAnimation>();
		GameObject attack = Child(go, "Attack");
		attack.layer = LayerMask.NameToLayer("PlayerAttack");
		SphereCollider swing = attack.AddComponent<SphereCollider>();
		swing.isTrigger = true;
		go.AddComponent<RaycastCharacterController>();
		go.AddComponent<SimpleCharacterInput2>();
		Health health = go.AddComponent<Health>();
		health.health = health.maxHealth = 3;
		go.AddComponent<CapsuleCollider>().isTrigger = true;
		go.AddComponent<Rigidbody>().isKinematic = true;
		Player player = go.AddComponent<Player>();
		player.attackCollider = swing;
		return player;
	}

	// A spawn with its own camera node, walking the player in to the right.
	public static PlayerSpawn Spawn(string name, Vector3 at) {
		GameObject go = new GameObject(name);
		go.transform.position = at;
		PlayerSpawn spawn = go.AddComponent<PlayerSpawn>();
		spawn.cameraNode = new GameObject(name + " Camera").AddComponent<CameraNode>();
		spawn.cameraNode.offsetPos = new Vector3(0f, 2f, -10f);
		spawn.directionToWalk = Vector3.right;
		return spawn;
	}

	// A pickup as a level holds it: a trigger collider and the pickup on the root, its sprite on a child.
	public static T Pickup<T>(Vector3 at) where T : Component {
		GameObject go = new GameObject(typeof(T).Name) { layer = LayerMask.NameToLayer("Consumables") };
		go.transform.position = at;
		Child(go, "Sprite").AddComponent<UISprite>();
		go.AddComponent<SphereCollider>().isTrigger = true;
		return go.AddComponent<T>();
	}

	// A green little brother on a one-node walk path (or, with none, facing the player), in a proximity
	// group as a level holds its enemies.
	public static GreenLittleBrother GreenLittleBrother(Vector3 at, bool walks = true) {
		GameObject group = new GameObject("Enemies");
		group.AddComponent<LoadByProximity>();
		GameObject go = Child(group, "Green Little Brother");
		go.transform.position = at;
		GameObject sprite = Child(go, "Sprite");
		sprite.AddComponent<UISprite>();
		sprite.AddComponent<UISpriteAnimation>();
		go.AddComponent<BoxCollider>();
		go.AddComponent<Animation>();
		if (walks) go.AddComponent<WalkPath>().path = new[] { go.transform };
		else sprite.AddComponent<AlwaysFacePlayerViaXPosition>();
		return go.AddComponent<GreenLittleBrother>();
	}

	// A jump pad (a trigger) whose platform launches, at its clip's event, to a node up and back in depth.
	public static JumpPad JumpPad(Vector3 at, Vector3 up) {
		GameObject go = new GameObject("Jump Pad");
		go.transform.position = at;
		GameObject art = Child(Child(go, "Platform"), "Art");
		Child(art, "Sprite").AddComponent<UISprite>();
		Child(art, "Overlay").AddComponent<UISprite>();
		Child(go, "Up").transform.localPosition = up;
		go.AddComponent<Animation>().clip = new AnimationClip { name = "Launch", length = 0.6f, events = new[] { new AnimationEvent { time = 0.4f, functionName = "_OnLaunch" } } };
		JumpPad pad = go.AddComponent<JumpPad>();
		pad.GetComponent<BoxCollider>().isTrigger = true;
		return pad;
	}

	// A conveyor whose belt (its collider) runs to its end node, to the right, and carries what it takes there.
	public static Engine.Utility.Conveyor Conveyor(Vector3 at, Vector3 end) {
		GameObject go = new GameObject("Conveyor");
		go.transform.position = at;
		Child(go, "End").transform.localPosition = end;
		BoxCollider belt = go.AddComponent<BoxCollider>();
		belt.center = end * 0.5f;
		belt.size = end + Vector3.one;
		return go.AddComponent<Engine.Utility.Conveyor>();
	}

	// The HUD's heart sprites, as the player sees them.
	public static string[] Hearts(Content level) { return level.hud.hearts.Select(h => h.spriteName).ToArray(); }

	// Moves the thing (the player, a kite) to the place and runs a frame: it enters the triggers it
	// now overlaps and leaves those it no longer does.
	public static void Move(Component thing, Vector3 to) {
		thing.transform.position = to;
		Host.Frame();
	}
	public static void Move(Component thing, Component into) { Move(thing, into.transform.position); }

	static GameObject Child(GameObject parent, string name) {
		GameObject go = new GameObject(name);
		go.transform.SetParent(parent.transform, false);
		return go;
	}
}
