// Stand-in for the Rewired input package (no Rewired code): a player reading its actions through its
// controller maps. Values: a button element gives +1 or -1 by its pole while pressed, an axis element
// its value (inverted when asked, cut to its range, negated by a Negative pole); an action's value is
// the sum over the keyboard and the pads plugged in, clamped to -1..1. No dead zones, no
// sensitivity curves, no enabling or disabling of maps, no input behaviours (repeat, double-press).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rewired {
	public class Player {
		internal readonly int id;
		readonly List<ControllerMap> _maps = new List<ControllerMap>();
		readonly ControllerHelper _controllers;

		internal Player(int id) {
			this.id = id;
			_controllers = new ControllerHelper(this);
		}

		public ControllerHelper controllers { get { return _controllers; } }

		public float GetAxis(string actionName) { return Value(actionName, false); }
		// An axis action counts as pressed while its value is not zero.
		public bool GetButton(string actionName) { return Value(actionName, false) != 0f; }
		public bool GetButtonDown(string actionName) { return Value(actionName, false) != 0f && Value(actionName, true) == 0f; }

		float Value(string actionName, bool previous) {
			InputAction action = ReInput.ActionByName(actionName);
			if (action == null) return 0f;
			float sum = 0f;
			foreach (ControllerMap map in _maps) {
				Joystick joystick = null;
				if (map.controllerType == ControllerType.Joystick) {
					joystick = ReInput.JoystickById(map.controllerId);
					if (joystick == null) continue;
				} else if (map.controllerType != ControllerType.Keyboard) continue;
				foreach (ActionElementMap m in map.AllMaps)
					if (m.actionId == action.id) sum += Contribution(m, map.controllerType, joystick, previous);
			}
			return Mathf.Clamp(sum, -1f, 1f);
		}

		static float Contribution(ActionElementMap m, ControllerType type, Joystick joystick, bool previous) {
			float sign = m.axisContribution == Pole.Negative ? -1f : 1f;
			if (type == ControllerType.Keyboard) return KeyHeld(m.keyCode, previous) ? sign : 0f;
			if (m.elementType == ControllerElementType.Button) return joystick.ButtonState(m.elementIdentifierId, previous) ? sign : 0f;
			float v = joystick.AxisValue(m.elementIdentifierId, previous);
			if (m.invert) v = -v;
			if (m.axisRange == AxisRange.Positive) v = Mathf.Max(v, 0f);
			else if (m.axisRange == AxisRange.Negative) v = Mathf.Min(v, 0f);
			return v * sign;
		}

		static bool KeyHeld(KeyCode key, bool previous) {
			if (key == KeyCode.None) return false;
			if (!previous) return UnityEngine.Input.GetKey(key);
			return UnityEngine.Input.GetKey(key) ? !UnityEngine.Input.GetKeyDown(key) : UnityEngine.Input.GetKeyUp(key);
		}

		internal void AddMap(ControllerMap map) { _maps.Add(map); }
		internal ControllerMap FindMap(ControllerType type, int controllerId, int categoryId, int layoutId) {
			return _maps.FirstOrDefault(m => m.controllerType == type && m.controllerId == controllerId && m.categoryId == categoryId && m.layoutId == layoutId);
		}

		public sealed class ControllerHelper {
			readonly MapHelper _maps;
			readonly PollingHelper _polling;
			internal ControllerHelper(Player player) { _maps = new MapHelper(player); _polling = new PollingHelper(); }
			public MapHelper maps { get { return _maps; } }
			public PollingHelper polling { get { return _polling; } }

			public sealed class MapHelper {
				readonly Player _player;
				internal MapHelper(Player player) { _player = player; }

				public ControllerMap GetFirstMapInCategory(ControllerType controllerType, int controllerId, int categoryId) {
					return _player._maps.FirstOrDefault(m => m.controllerType == controllerType && m.controllerId == controllerId && m.categoryId == categoryId);
				}
				public ControllerMap GetMap(ControllerType controllerType, int controllerId, int categoryId, int layoutId) {
					return _player.FindMap(controllerType, controllerId, categoryId, layoutId);
				}
				// Returns the map of those ids, adding an empty one when there is none.
				public ControllerMap AddEmptyMap(ControllerType controllerType, int controllerId, int categoryId, int layoutId) {
					ControllerMap map = GetMap(controllerType, controllerId, categoryId, layoutId);
					if (map == null) _player.AddMap(map = new ControllerMap(ReInput.NewMapId(), controllerType, controllerId, categoryId, layoutId));
					return map;
				}
			}

			public sealed class PollingHelper {
				internal PollingHelper() {}
				// The first element of the pad that went down this frame: buttons by index, then axes
				// pushed past half way. Joysticks only; anything else gives an unsuccessful result.
				public ControllerPollingInfo PollControllerForFirstElementDown(ControllerType controllerType, int controllerId) {
					if (controllerType != ControllerType.Joystick) return new ControllerPollingInfo();
					Joystick j = ReInput.JoystickById(controllerId);
					return j == null ? new ControllerPollingInfo() : j.PollFirstElementDown();
				}
			}
		}
	}
}
