// Stand-in for the bought raycast 2D platform controller asset (written from what src/ calls, no
// vendor code). It casts no rays and knows no ground, walls, slopes, ladders or moving platforms:
// each frame (LateUpdate, after every input component's Update) it moves its transform sideways by
// characterInput.x * movement.runSpeed, and a jump rises and falls back to the height it started
// from. It raises CharacterAnimationEvent when its state changes: IDLE or RUNNING on the ground,
// JUMPING while a jump rises, AIRBORNE while it comes down (so landing reports previous state
// AIRBORNE). Up or down inside a Ladder's collider (x and y only) grabs it: CLIMBING while moving,
// HOLDING while still, MyParent the ladder; climbing past its ends stands there, Jump jumps off.
// WALKING and FALLING are never raised; slopes only hold their settings.
using System;
using UnityEngine;

public enum CharacterState { IDLE, WALKING, RUNNING, AIRBORNE, JUMPING, FALLING, CLIMBING, HOLDING }

public delegate void CharacterControllerEventDelegate(CharacterState state, CharacterState previousState);

[Serializable]
public class MovementDetails {
	public float runSpeed = 6f;
	public float walkSpeed = 3f;
}

[Serializable]
public class JumpDetails {
	public bool canJump = true;
	// How long a held jump button keeps the jump rising at its start speed, in seconds.
	public float jumpTimer = 0.1f;
}

[Serializable]
public class SlopeDetails {
	public bool allowSlopes;
}

[Serializable]
public class ClimbDetails {
	public bool allowClimbing = true;
}

public class RaycastCharacterController : MonoBehaviour {
	const float ClimbSpeed = 4f;
	// A message name the real asset used when it put the character on a ladder; this stand-in never sends it.
	public const string OnSetClimbingLadder = "RaycastCharacterController.OnSetClimbingLadder";

	const float JumpSpeed = 10f;
	const float Gravity = 30f;

	public MovementDetails movement = new MovementDetails();
	public JumpDetails jump = new JumpDetails();
	public SlopeDetails slopes = new SlopeDetails();
	public ClimbDetails climbing = new ClimbDetails();
	// The input read each frame; when unset, the RaycastCharacterInput on the same object.
	public RaycastCharacterInput characterInput;

	public event CharacterControllerEventDelegate CharacterAnimationEvent;

	public Vector2 Velocity;
	Vector2 _lastVelocity;
	int _direction;
	bool _grounded = true;
	bool _jumpHeld;
	float _jumpHeldTime;
	float _startY;
	CharacterState _state = CharacterState.IDLE;

	public Vector2 LastVelocity { get { return _lastVelocity; } }
	// -1 moving left, 1 moving right, 0 standing still (this frame's input).
	public int CurrentDirection { get { return _direction; } }
	public int GroundedFeetCount { get { return _grounded ? 1 : 0; } }
	Ladder _ladder;
	public Platform2DController.Platform MyParent { get { return _ladder; } }

	public bool IsGrounded() { return _grounded; }
	public bool IsGrounded(float offset, bool includeClimables = true) {
		return _grounded || (Velocity.y <= 0f && transform.position.y - _startY <= offset);
	}

	// Ends the rise of a jump at once; the character then comes down.
	public void CancelJump() {
		_jumpHeld = false;
		if (!_grounded && Velocity.y > 0f) Velocity.y = 0f;
	}

	// Forgets the last frame's movement, as after a teleport.
	public void ResetLastPosition() { _lastVelocity = Vector2.zero; }

	// Puts the character on the ground where it stands, ending any jump, without raising an event.
	public void SnapToGround() {
		_grounded = true;
		_jumpHeld = false;
		Velocity.y = 0f;
		_state = Velocity.x != 0f ? CharacterState.RUNNING : CharacterState.IDLE;
	}

	// Holds on to the ladder the character stands in, if any.
	public Ladder GrabLadder() {
		_ladder = LadderHere();
		if (_ladder != null) { _grounded = true; Velocity = Vector2.zero; _state = CharacterState.HOLDING; }
		return _ladder;
	}

	Ladder LadderHere() {
		Vector3 p = transform.position;
		foreach (Ladder ladder in FindObjectsOfType<Ladder>()) {
			Collider c = ladder.GetComponent<Collider>();
			if (c == null) continue;
			Bounds b = c.bounds;
			if (p.x >= b.min.x && p.x <= b.max.x && p.y >= b.min.y && p.y <= b.max.y) return ladder;
		}
		return null;
	}

	void LateUpdate() {
		if (characterInput == null) characterInput = GetComponent<RaycastCharacterInput>();
		RaycastCharacterInput input = characterInput;
		float dt = Time.deltaTime;
		_lastVelocity = Velocity;

		float x = input != null ? input.x : 0f;
		float y = input != null ? input.y : 0f;
		if (_ladder == null && climbing.allowClimbing && Mathf.Abs(y) > 0.5f) {
			_ladder = LadderHere();
			if (_ladder != null) { _grounded = true; _jumpHeld = false; }
		}
		if (_ladder != null) {
			if (input != null && input.jumpButtonDown && jump.canJump) _ladder = null;
			else {
				_direction = 0;
				Velocity = new Vector2(0f, y * ClimbSpeed);
				transform.position += new Vector3(0f, Velocity.y * dt, 0f);
				if (LadderHere() == null) { _ladder = null; Velocity.y = 0f; }
				Raise(_ladder == null ? CharacterState.IDLE : y != 0f ? CharacterState.CLIMBING : CharacterState.HOLDING);
				return;
			}
		}
		_direction = x > 0f ? 1 : x < 0f ? -1 : 0;
		Velocity.x = x * movement.runSpeed;

		if (_grounded) {
			Velocity.y = 0f;
			if (input != null && input.jumpButtonDown && jump.canJump) {
				_grounded = false;
				_startY = transform.position.y;
				Velocity.y = JumpSpeed;
				_jumpHeld = true;
				_jumpHeldTime = 0f;
			}
		}
		Vector3 p = transform.position;
		if (!_grounded) {
			if (_jumpHeld && input != null && input.jumpButtonHeld && _jumpHeldTime < jump.jumpTimer) {
				_jumpHeldTime += dt;
			} else {
				_jumpHeld = false;
				Velocity.y -= Gravity * dt;
			}
			p.y += Velocity.y * dt;
			if (Velocity.y <= 0f && p.y <= _startY) {
				p.y = _startY;
				Velocity.y = 0f;
				_grounded = true;
			}
		}
		p.x += Velocity.x * dt;
		transform.position = p;

		Raise(!_grounded ? (Velocity.y > 0f ? CharacterState.JUMPING : CharacterState.AIRBORNE)
			: _direction != 0 ? CharacterState.RUNNING : CharacterState.IDLE);
	}

	void Raise(CharacterState state) {
		if (state != _state) {
			CharacterState previous = _state;
			_state = state;
			if (CharacterAnimationEvent != null) CharacterAnimationEvent(state, previous);
		}
	}
}
