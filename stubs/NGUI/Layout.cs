// Stand-in for the NGUI package's root, camera, anchor, stretch and viewport components (written from
// what the game calls, no NGUI code). They hold their settings only: nothing is scaled, anchored,
// stretched or rendered, and UICamera sends no mouse or touch events.
using UnityEngine;

public class UIRoot : MonoBehaviour {
	public enum Scaling { Constrained }
	public Scaling scalingStyle = Scaling.Constrained;
}

[RequireComponent(typeof(Camera))]
public class UICamera : MonoBehaviour {
	public LayerMask eventReceiverMask = -1;
}

public class UIAnchor : MonoBehaviour {
	public Camera uiCamera;
	public Vector2 relativeOffset;
}

public class UIStretch : MonoBehaviour {
	public enum Style { Both }
	public Camera uiCamera;
	public Style style = Style.Both;
	public Vector2 relativeSize = Vector2.one;
}

public class UIViewport : MonoBehaviour {
	public Camera sourceCamera;
}
