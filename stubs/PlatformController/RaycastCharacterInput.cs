// Stand-in for the input side of the bought raycast 2D platform controller asset (written from what
// src/ calls, no vendor code): the values RaycastCharacterController reads each frame. The base class
// holds them; SimpleCharacterInput (the asset's own keyboard input) reads no device here.
using UnityEngine;

public abstract class RaycastCharacterInput : MonoBehaviour {
	public float x;
	public float y;
	public bool jumpButtonHeld;
	public bool jumpButtonDown;

	// Lets go of the jump button as the controller sees it.
	public virtual void CancelJump() {
		jumpButtonHeld = false;
		jumpButtonDown = false;
	}
}

public class SimpleCharacterInput : RaycastCharacterInput {}
