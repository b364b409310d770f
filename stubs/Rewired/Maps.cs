// Stand-in for the Rewired input package (no Rewired code): controller maps and their element maps,
// element assignments and the conflict check. A map belongs to one controller (type and id), one map
// category and layout. No modifier keys, no map enabling, no saving of maps (the game saves its own
// remaps), no "replace conflicting assignments" pass: ReplaceOrCreateElementMap changes one element
// map and leaves the others as they are.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rewired {
	// One binding: an element of a controller drives an action. In InputManager's default maps a
	// keyboard entry names its key in keyCode, a joystick entry its pad button or axis index in
	// elementIdentifierId (by elementType); invert flips an axis element.
	[Serializable]
	public class ActionElementMap {
		public int id;
		public int actionId;
		public ControllerElementType elementType;
		public int elementIdentifierId;
		public KeyCode keyCode;
		public AxisRange axisRange;
		public Pole axisContribution;
		public bool invert;
		internal ControllerType controllerType;

		// A key's KeyCode name; "Button N" or "Axis N" for a pad element.
		public string elementIdentifierName {
			get {
				if (controllerType == ControllerType.Keyboard) return keyCode.ToString();
				return (elementType == ControllerElementType.Axis ? "Axis " : "Button ") + elementIdentifierId;
			}
		}

		internal ActionElementMap Copy() {
			ActionElementMap c = (ActionElementMap)MemberwiseClone();
			c.id = ReInput.NextElementMapId();
			return c;
		}
	}

	public sealed class ControllerMap {
		readonly int _id;
		internal readonly ControllerType controllerType;
		internal readonly int controllerId, categoryId, layoutId;
		readonly List<ActionElementMap> _elementMaps = new List<ActionElementMap>();

		internal ControllerMap(int id, ControllerType controllerType, int controllerId, int categoryId, int layoutId) {
			_id = id;
			this.controllerType = controllerType;
			this.controllerId = controllerId;
			this.categoryId = categoryId;
			this.layoutId = layoutId;
		}

		public int id { get { return _id; } }
		// Button element maps first, then axis ones, each in the order they were made.
		public IEnumerable<ActionElementMap> AllMaps {
			get { return _elementMaps.Where(m => m.elementType == ControllerElementType.Button).Concat(_elementMaps.Where(m => m.elementType != ControllerElementType.Button)).ToList(); }
		}
		public int buttonMapCount { get { return _elementMaps.Count(m => m.elementType == ControllerElementType.Button); } }
		public IEnumerable<ActionElementMap> ElementMapsWithAction(int actionId) { return AllMaps.Where(m => m.actionId == actionId).ToList(); }

		internal void Add(ActionElementMap m) { m.controllerType = controllerType; _elementMaps.Add(m); }

		// Changes the element map whose id is assignment.elementMapId, or adds a new one when there is
		// none. False (and nothing changed) for an unknown action or a pad element out of range.
		public bool ReplaceOrCreateElementMap(ElementAssignment assignment) {
			if (!ReInput.HasAction(assignment.actionId)) return false;
			if (controllerType == ControllerType.Joystick) {
				int count = assignment.elementType == ControllerElementType.Axis ? Gamepad.axisCount : Gamepad.buttonCount;
				if (assignment.elementIdentifierId < 0 || assignment.elementIdentifierId >= count) return false;
			}
			ActionElementMap m = assignment.elementMapId < 0 ? null : _elementMaps.FirstOrDefault(x => x.id == assignment.elementMapId);
			if (m == null) {
				m = new ActionElementMap { id = ReInput.NextElementMapId() };
				Add(m);
			}
			m.actionId = assignment.actionId;
			m.elementType = assignment.elementType;
			m.elementIdentifierId = assignment.elementIdentifierId;
			m.keyCode = assignment.keyboardKey;
			m.axisRange = assignment.axisRange;
			m.axisContribution = assignment.axisContribution;
			m.invert = assignment.invert;
			return true;
		}

		// True when the element is already bound in this map to another action, or to the same action
		// with the other pole. For axes, a Positive and a Negative half do not overlap.
		public bool DoesElementAssignmentConflict(ElementAssignmentConflictCheck check) {
			foreach (ActionElementMap m in _elementMaps) {
				if (m.elementType != check.elementType) continue;
				bool sameElement = controllerType == ControllerType.Keyboard ? m.keyCode == check.keyboardKey : m.elementIdentifierId == check.elementIdentifierId;
				if (!sameElement) continue;
				if (m.elementType == ControllerElementType.Axis && m.axisRange != AxisRange.Full && check.axisRange != AxisRange.Full && m.axisRange != check.axisRange) continue;
				if (m.actionId == check.actionId && m.axisContribution == check.axisContribution) continue;
				return true;
			}
			return false;
		}
	}

	// A binding to make: which element drives which action, and which element map it replaces
	// (elementMapId, -1 for a new one).
	public struct ElementAssignment {
		internal ControllerElementType elementType;
		internal int elementIdentifierId;
		public AxisRange axisRange;
		internal KeyCode keyboardKey;
		internal int actionId;
		internal Pole axisContribution;
		internal bool invert;
		internal int elementMapId;

		public ElementAssignment(ControllerType type, ControllerElementType elementType, int elementIdentifierId, AxisRange axisRange, KeyCode keyboardKey,
		                         ModifierKeyFlags modifierKeyFlags, int actionId, Pole axisContribution, bool invert, int elementMapId) {
			this.elementType = elementType;
			this.elementIdentifierId = elementIdentifierId;
			this.axisRange = axisRange;
			this.keyboardKey = keyboardKey;
			this.actionId = actionId;
			this.axisContribution = axisContribution;
			this.invert = invert;
			this.elementMapId = elementMapId;
		}

		// A new button binding (axis range Full unless changed).
		public static ElementAssignment ButtonAssignment(int elementIdentifierId, int actionId, Pole axisContribution) {
			return new ElementAssignment(ControllerType.Joystick, ControllerElementType.Button, elementIdentifierId, AxisRange.Full, KeyCode.None, ModifierKeyFlags.None, actionId, axisContribution, false, -1);
		}
		// A new binding of a whole axis, positive pole.
		public static ElementAssignment FullAxisAssignment(int elementIdentifierId, int actionId, bool invert) {
			return new ElementAssignment(ControllerType.Joystick, ControllerElementType.Axis, elementIdentifierId, AxisRange.Full, KeyCode.None, ModifierKeyFlags.None, actionId, Pole.Positive, invert, -1);
		}
	}

	// The binding to test with ControllerMap.DoesElementAssignmentConflict.
	public struct ElementAssignmentConflictCheck {
		internal ControllerElementType elementType;
		internal int elementIdentifierId;
		internal AxisRange axisRange;
		internal KeyCode keyboardKey;
		internal int actionId;
		internal Pole axisContribution;

		public ElementAssignmentConflictCheck(int playerId, ControllerType controllerType, int controllerId, int controllerMapId, ControllerElementType elementType,
		                                      int elementIdentifierId, AxisRange axisRange, KeyCode keyboardKey, ModifierKeyFlags modifierKeyFlags,
		                                      int actionId, Pole axisContribution, bool invert) {
			this.elementType = elementType;
			this.elementIdentifierId = elementIdentifierId;
			this.axisRange = axisRange;
			this.keyboardKey = keyboardKey;
			this.actionId = actionId;
			this.axisContribution = axisContribution;
		}
	}

	// Named by the game's result type only; the stand-in reports no conflict details.
	public struct ElementAssignmentConflictInfo {
	}
}
