// Stand-in for the Rewired input package (no Rewired code): controllers. A Joystick wraps one
// UnityEngine.Gamepad of the engine stand-in (its buttons and axes, by index); the Mouse reads
// UnityEngine.Input's mouse buttons and position. No keyboard controller object (keyboard maps read
// UnityEngine.Input by KeyCode), no hats, no vibration, no calibration, no hardware names beyond
// the pad's own.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rewired {
	public abstract class Controller {
		readonly ControllerType _type;
		readonly int _id;
		readonly string _name;
		readonly IList<ControllerElementIdentifier> _buttons;

		internal Controller(ControllerType type, int id, string name, int buttonCount) {
			_type = type; _id = id; _name = name;
			_buttons = Enumerable.Range(0, buttonCount).Select(i => new ControllerElementIdentifier(i, ButtonName(i))).ToList().AsReadOnly();
		}

		public ControllerType type { get { return _type; } }
		public int id { get { return _id; } }
		public string name { get { return _name; } }
		public IList<ControllerElementIdentifier> ButtonElementIdentifiers { get { return _buttons; } }

		public bool GetAnyButton() { for (int i = 0; i < _buttons.Count; i++) if (GetButton(i)) return true; return false; }
		public abstract bool GetButton(int index);
		public abstract bool GetButtonDown(int index);
		public abstract bool GetButtonUp(int index);

		internal virtual string ButtonName(int index) { return "Button " + index; }
	}

	public abstract class ControllerWithAxes : Controller {
		readonly IList<ControllerElementIdentifier> _axes;
		internal ControllerWithAxes(ControllerType type, int id, string name, int buttonCount, int axisCount) : base(type, id, name, buttonCount) {
			_axes = Enumerable.Range(0, axisCount).Select(i => new ControllerElementIdentifier(i, "Axis " + i)).ToList().AsReadOnly();
		}
		public IList<ControllerElementIdentifier> AxisElementIdentifiers { get { return _axes; } }
	}

	// Element ids are the Gamepad's button and axis indexes; names are "Button N" and "Axis N".
	public sealed class Joystick : ControllerWithAxes {
		internal readonly Gamepad pad;
		// The pad's axes as sampled in the current frame and the one before (for GetButtonDown and polling).
		readonly float[] _axesNow = new float[Gamepad.axisCount], _axesBefore = new float[Gamepad.axisCount];
		int _sampledFrame = int.MinValue;
		const float PollThreshold = 0.5f;

		internal Joystick(Gamepad pad, int id) : base(ControllerType.Joystick, id, pad.name, Gamepad.buttonCount, Gamepad.axisCount) {
			this.pad = pad;
			Sample();
		}

		public override bool GetButton(int index) { return ButtonState(index, false); }
		public override bool GetButtonDown(int index) { return InRange(index, Gamepad.buttonCount) && pad.GetButtonDown(index); }
		public override bool GetButtonUp(int index) { return InRange(index, Gamepad.buttonCount) && pad.GetButtonUp(index); }

		static bool InRange(int index, int count) { return index >= 0 && index < count; }

		internal bool ButtonState(int index, bool previous) {
			if (!InRange(index, Gamepad.buttonCount)) return false;
			return previous ? pad.previousButtons[index] : pad.buttons[index];
		}

		internal float AxisValue(int index, bool previous) {
			if (!InRange(index, Gamepad.axisCount)) return 0f;
			if (!previous) return pad.axes[index];
			Sample();
			return _axesBefore[index];
		}

		// The first access in a frame moves the last sample to "before"; the host sets axes between
		// frames, so values do not change within one.
		internal void Sample() {
			int frame = Time.frameCount;
			if (frame == _sampledFrame) return;
			Array.Copy(_sampledFrame == frame - 1 ? _axesNow : pad.axes, _axesBefore, Gamepad.axisCount);
			Array.Copy(pad.axes, _axesNow, Gamepad.axisCount);
			_sampledFrame = frame;
		}

		internal ControllerPollingInfo PollFirstElementDown() {
			for (int b = 0; b < Gamepad.buttonCount; b++)
				if (pad.GetButtonDown(b))
					return new ControllerPollingInfo(true, ControllerElementType.Button, b, ButtonElementIdentifiers[b].name);
			Sample();
			for (int a = 0; a < Gamepad.axisCount; a++)
				if (Mathf.Abs(pad.axes[a]) >= PollThreshold && Mathf.Abs(_axesBefore[a]) < PollThreshold)
					return new ControllerPollingInfo(true, ControllerElementType.Axis, a, AxisElementIdentifiers[a].name);
			return new ControllerPollingInfo();
		}
	}

	// Three buttons (left, right, middle) read through UnityEngine.Input; no axes.
	public sealed class Mouse : ControllerWithAxes {
		internal Mouse() : base(ControllerType.Mouse, 0, "Mouse", 3, 0) {}
		public override bool GetButton(int index) { return index >= 0 && index < 3 && UnityEngine.Input.GetMouseButton(index); }
		public override bool GetButtonDown(int index) { return index >= 0 && index < 3 && UnityEngine.Input.GetMouseButtonDown(index); }
		public override bool GetButtonUp(int index) { return index >= 0 && index < 3 && UnityEngine.Input.GetMouseButtonUp(index); }
		public Vector2 screenPosition { get { Vector3 p = UnityEngine.Input.mousePosition; return new Vector2(p.x, p.y); } }
		internal override string ButtonName(int index) { return "Mouse Button " + index; }
	}

	public sealed class ControllerElementIdentifier {
		readonly int _id;
		readonly string _name;
		internal ControllerElementIdentifier(int id, string name) { _id = id; _name = name; }
		public int id { get { return _id; } }
		internal string name { get { return _name; } }
	}

	public sealed class ControllerStatusChangedEventArgs : EventArgs {
		readonly int _controllerId;
		internal ControllerStatusChangedEventArgs(int controllerId) { _controllerId = controllerId; }
		public int controllerId { get { return _controllerId; } }
	}

	// What polling found. keyboardKey is KeyCode.None for a pad element.
	public struct ControllerPollingInfo {
		readonly bool _success;
		readonly ControllerElementType _elementType;
		readonly int _elementIdentifierId;
		readonly string _elementIdentifierName;
		internal ControllerPollingInfo(bool success, ControllerElementType elementType, int elementIdentifierId, string elementIdentifierName) {
			_success = success; _elementType = elementType; _elementIdentifierId = elementIdentifierId; _elementIdentifierName = elementIdentifierName;
		}
		public bool success { get { return _success; } }
		public ControllerElementType elementType { get { return _elementType; } }
		public int elementIdentifierId { get { return _elementIdentifierId; } }
		public string elementIdentifierName { get { return _elementIdentifierName ?? ""; } }
		public KeyCode keyboardKey { get { return KeyCode.None; } }
	}
}
