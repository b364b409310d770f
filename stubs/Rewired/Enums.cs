// Stand-in for the Rewired input package (no Rewired code): the enums the game names. Only the
// values the game and the stand-in use; no custom controllers, no modifier keys beyond None.
using System;

namespace Rewired {
	public enum ControllerType { Keyboard, Mouse, Joystick }
	public enum ControllerElementType { Axis, Button }
	// Which part of an axis element a map reads: the whole axis, or only its positive or negative half.
	public enum AxisRange { Full, Positive, Negative }
	// The sign an element map gives its action's value.
	public enum Pole { Positive, Negative }
	public enum InputActionType { Axis, Button }
	[Flags] public enum ModifierKeyFlags { None = 0 }
}
