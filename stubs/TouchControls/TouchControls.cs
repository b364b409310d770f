// Stand-in for the bought on-screen touch controls (written from what src/ calls, no vendor code).
// A control reads the fingers the host puts on the screen (UnityEngine.Input.touches) in its area:
// its BoxCollider's size times its scale around its local position in the touch panel, whose
// 1280x720 space, centred on zero, covers the screen. It does not: draw, follow a finger that slides
// off it, or read anything but the BoxCollider.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public abstract class TouchControl : MonoBehaviour {
	// The area in screen points (from the bottom left, as touches are); the start shows it.
	public Rect screenArea {
		get {
			BoxCollider box = GetComponent<BoxCollider>();
			if (box == null) return new Rect();
			float kx = Screen.width / 1280f, ky = Screen.height / 720f;
			float w = box.size.x * Mathf.Abs(transform.localScale.x), h = box.size.y * Mathf.Abs(transform.localScale.y);
			Vector3 p = transform.localPosition;
			return new Rect((p.x - w / 2f + 640f) * kx, (p.y - h / 2f + 360f) * ky, w * kx, h * ky);
		}
	}

	public bool IsFingerTouching(Vector2 screenPosition) { return screenArea.Contains(screenPosition); }

	// Where the fingers down in this frame are, or where those down at the last frame were then.
	protected IEnumerable<Vector2> Fingers(bool lastFrame) {
		foreach (Touch t in Input.touches)
			if (lastFrame ? t.phase != TouchPhase.Began : t.phase != TouchPhase.Ended && t.phase != TouchPhase.Canceled)
				yield return lastFrame ? t.position - t.deltaPosition : t.position;
	}
}

public class TouchJoystick : TouchControl {
	public Vector2 deadZone;

	// The first finger on it: its offset from the centre over half the size, at most 1 long, each
	// axis zero within deadZone; zero with no finger on it.
	public Vector2 position {
		get {
			if (!isActiveAndEnabled) return Vector2.zero;
			foreach (Vector2 finger in Fingers(false).Where(IsFingerTouching)) {
				Rect a = screenArea;
				Vector2 p = new Vector2((finger.x - a.center.x) / (a.width / 2f), (finger.y - a.center.y) / (a.height / 2f));
				if (p.magnitude > 1f) p = p.normalized;
				if (Mathf.Abs(p.x) <= deadZone.x) p.x = 0f;
				if (Mathf.Abs(p.y) <= deadZone.y) p.y = 0f;
				return p;
			}
			return Vector2.zero;
		}
	}
}

public class TouchButton : TouchControl {
	// Pressed while a finger is on it; just pressed on the first frame only.
	public bool isPressed { get { return isActiveAndEnabled && Fingers(false).Any(IsFingerTouching); } }
	public bool isJustPressed { get { return isPressed && !Fingers(true).Any(IsFingerTouching); } }
}
