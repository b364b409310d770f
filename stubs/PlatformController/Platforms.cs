// Stand-in for the platforms and ladders of the bought raycast 2D platform controller asset (written
// from what src/ calls, no vendor code): plain components that hold nothing. Nothing stands on a
// platform here; the controller climbs a Ladder through its collider.
using UnityEngine;

namespace Platform2DController {
	public class Platform : MonoBehaviour {}
}

public class Ladder : Platform2DController.Platform {}
