// Stand-in for the bought on-screen touch controls (written from what src/ calls, no vendor code):
// components that hold their values only. There is no touch screen here, so no finger ever touches
// them and nothing changes their state unless a test sets it.
using UnityEngine;

public class TouchJoystick : MonoBehaviour {
	public Vector2 position;
	public Vector2 deadZone;

	public bool IsFingerTouching(Vector2 screenPosition) { return false; }
}

public class TouchButton : MonoBehaviour {
	public bool isPressed;
	public bool isJustPressed;

	public bool IsFingerTouching(Vector2 screenPosition) { return false; }
}
