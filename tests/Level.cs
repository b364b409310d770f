using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// Level content as the scene "Level 1 - Who Cares" would hold it, built from the game's own
// components (engine scenes are not written), and the start of the game in that scene.
public static class Level {
	public const string Name = "Level 1 - Who Cares";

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
		Host.LoadFirstScene(Name);
		Content level = Build(spawns);
		if (more != null) more(level);
		Host.Frame();
		return level;
	}

	// The player, a spawn for each name ("Start" when none is given), the main camera and the HUD.
	public static Content Build(params string[] spawns) {
		Content level = new Content();
		GameObject cam = new GameObject("Main Camera") { tag = "MainCamera" };
		level.camera = cam.AddComponent<Camera>();
		cam.AddComponent<CameraVisitor>();
		level.hud = UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Player HUD") as GameObject).GetComponent<PlayerHUD>();
		if (spawns.Length == 0) spawns = new[] { "Start" };
		for (int i = 0; i < spawns.Length; i++) level.spawns.Add(Spawn(spawns[i], new Vector3(i * 20f, 0f, 0f)));
		level.player = Player(Vector3.zero);
		return level;
	}

	// The player as a level holds it: controller and input before Player, whose Awake and OnEnable
	// use them; the sprite on a grandchild (animations zero its parent); the attack collider on a child.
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
		go.AddComponent<CapsuleCollider>();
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

	// Delivers the trigger Unity would report when the player touches the object.
	public static void Touch(Component thing, Player player) { thing.SendMessage("OnTriggerEnter", player.collider); }

	static GameObject Child(GameObject parent, string name) {
		GameObject go = new GameObject(name);
		go.transform.SetParent(parent.transform, false);
		return go;
	}
}
