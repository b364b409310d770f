// Stand-in for the Rewired input package (no Rewired code): the static entry point. Ready once an
// InputManager has awoken (players, controllers and mapping throw before that). One player (id 0),
// the pads the engine stand-in's host plugs in (UnityEngine.Gamepad) as joysticks, the mouse, and
// touch passed through from UnityEngine.Input. No configuration options, no custom controllers, no
// controller templates or hardware maps, no player-to-joystick assignment rules: every pad belongs
// to player 0.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rewired {
	public static class ReInput {
		static InputManager _manager;
		static readonly List<Player> _players = new List<Player>();
		static readonly List<Joystick> _joysticks = new List<Joystick>();
		static readonly HashSet<string> _unknownActions = new HashSet<string>();
		static Mouse _mouse;
		static bool _hooked;
		static int _nextMapId, _nextElementMapId;

		public static event Action<ControllerStatusChangedEventArgs> ControllerConnectedEvent;
		public static event Action<ControllerStatusChangedEventArgs> ControllerDisconnectedEvent;
		public static event Action<ControllerStatusChangedEventArgs> ControllerPreDisconnectEvent;

		static readonly PlayerHelper _playerHelper = new PlayerHelper();
		static readonly ControllerHelper _controllerHelper = new ControllerHelper();
		static readonly MappingHelper _mappingHelper = new MappingHelper();
		static readonly TouchInputHelper _touchHelper = new TouchInputHelper();

		public static PlayerHelper players { get { Ready(); return _playerHelper; } }
		public static ControllerHelper controllers { get { Ready(); return _controllerHelper; } }
		public static MappingHelper mapping { get { Ready(); return _mappingHelper; } }
		public static TouchInputHelper touch { get { return _touchHelper; } }

		public sealed class PlayerHelper {
			internal PlayerHelper() {}
			// Player 0 only; other ids give null.
			public Player GetPlayer(int playerId) { return _players.FirstOrDefault(p => p.id == playerId); }
		}

		public sealed class ControllerHelper {
			internal ControllerHelper() {}
			public int joystickCount { get { return _joysticks.Count; } }
			// By index in plug-in order; null when out of range. Ids are the lowest free number, so with
			// one pad the index and the id are both 0.
			public Joystick GetJoystick(int index) { return index >= 0 && index < _joysticks.Count ? _joysticks[index] : null; }
			public Mouse Mouse { get { return _mouse; } }
		}

		public sealed class MappingHelper {
			internal MappingHelper() {}
			// In the order of InputManager.actions.
			public IEnumerable<InputAction> ActionsInCategory(int categoryId) {
				return _manager.actions.Where(a => a != null && a.categoryId == categoryId).ToList();
			}
			public IEnumerable<InputMapCategory> UserAssignableMapCategories {
				get { return _manager.mapCategories.Where(c => c != null && c.userAssignable).ToList(); }
			}
			public InputCategory GetActionCategory(string name) {
				return _manager.actionCategories.FirstOrDefault(c => c != null && c.name == name);
			}
		}

		public sealed class TouchInputHelper {
			internal TouchInputHelper() {}
			public int touchCount { get { return UnityEngine.Input.touchCount; } }
			public Touch[] touches { get { return UnityEngine.Input.touches; } }
			public Touch GetTouch(int index) { return UnityEngine.Input.GetTouch(index); }
		}

		static void Ready() {
			if (!Live) throw new InvalidOperationException("Rewired: ReInput is not ready: no InputManager has awoken (instantiate the \"Rewired Input Manager\" prefab first).");
		}

		// ---- stand-in internals ----

		internal static bool IsSource(InputManager m) { return Live && _manager == m; }
		// The source is live while neither it nor its game object is destroyed (Host.Reset marks the
		// objects of the old scene only).
		static bool Live { get { return _manager != null && _manager.gameObject != null; } }

		// Called by InputManager.Awake: a fresh start from its data (a destroyed earlier source, as after
		// Host.Reset, is dropped with everything hanging on it, event subscribers included).
		internal static bool Initialize(InputManager manager) {
			if (Live && _manager != manager) return false;
			if (!_hooked) {
				_hooked = true;
				Gamepad.connected += OnPadConnected;
				Gamepad.disconnected += OnPadDisconnected;
			}
			_manager = manager;
			if (manager.actions == null) manager.actions = new List<InputAction>();
			if (manager.actionCategories == null) manager.actionCategories = new List<InputCategory>();
			if (manager.mapCategories == null) manager.mapCategories = new List<InputMapCategory>();
			ControllerConnectedEvent = null;
			ControllerDisconnectedEvent = null;
			ControllerPreDisconnectEvent = null;
			_players.Clear();
			_joysticks.Clear();
			_unknownActions.Clear();
			_mouse = new Mouse();
			Player player = new Player(0);
			_players.Add(player);
			player.AddMap(NewMap(ControllerType.Keyboard, 0, manager.keyboardMap));
			foreach (Gamepad pad in Gamepad.all) AddJoystick(pad);
			return true;
		}

		static ControllerMap NewMap(ControllerType type, int controllerId, List<ActionElementMap> defaults) {
			ControllerMap map = new ControllerMap(NewMapId(), type, controllerId, _manager.mapCategoryId, 0);
			if (defaults != null)
				foreach (ActionElementMap d in defaults)
					if (d != null) map.Add(d.Copy());
			return map;
		}
		internal static int NewMapId() { return _nextMapId++; }
		internal static int NextElementMapId() { return _nextElementMapId++; }

		static Joystick AddJoystick(Gamepad pad) {
			int id = 0;
			while (_joysticks.Any(j => j.id == id)) id++;
			Joystick joystick = new Joystick(pad, id);
			_joysticks.Add(joystick);
			// A pad plugged in under an id seen before gets back the maps it had (remaps included).
			foreach (Player p in _players)
				if (p.FindMap(ControllerType.Joystick, id, _manager.mapCategoryId, 0) == null)
					p.AddMap(NewMap(ControllerType.Joystick, id, _manager.joystickMap));
			return joystick;
		}

		static void OnPadConnected(Gamepad pad) {
			if (!Live) return;
			Joystick j = AddJoystick(pad);
			Action<ControllerStatusChangedEventArgs> e = ControllerConnectedEvent;
			if (e != null) e(new ControllerStatusChangedEventArgs(j.id));
		}

		static void OnPadDisconnected(Gamepad pad) {
			if (!Live) return;
			Joystick j = _joysticks.FirstOrDefault(x => x.pad == pad);
			if (j == null) return;
			ControllerStatusChangedEventArgs args = new ControllerStatusChangedEventArgs(j.id);
			Action<ControllerStatusChangedEventArgs> pre = ControllerPreDisconnectEvent;
			if (pre != null) pre(args);
			_joysticks.Remove(j);
			Action<ControllerStatusChangedEventArgs> e = ControllerDisconnectedEvent;
			if (e != null) e(args);
		}

		internal static void SampleJoysticks() { foreach (Joystick j in _joysticks) j.Sample(); }

		internal static Joystick JoystickById(int id) { return _joysticks.FirstOrDefault(j => j.id == id); }
		internal static bool HasAction(int actionId) { return Live && _manager.actions.Any(a => a != null && a.id == actionId); }

		internal static InputAction ActionByName(string name) {
			InputAction a = !Live ? null : _manager.actions.FirstOrDefault(x => x != null && x.name == name);
			if (a == null && _unknownActions.Add(name ?? "")) Debug.LogError("Rewired: no action named \"" + name + "\".");
			return a;
		}
	}
}
