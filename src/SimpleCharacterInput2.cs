using UnityEngine;

/// <summary>
/// The player's character input for the RaycastCharacterController. While EnableInput is true it
/// copies the game's input (Rennomex) every frame; while false it keeps what SetInput last set, so
/// cut-scenes, conveyors, slopes and walk-ins can steer the player. Like Update, the copy stops
/// while the component is disabled.
/// </summary>
public class SimpleCharacterInput2 : RaycastCharacterInput
{
	/// <summary>
	/// The enable input flag.
	/// </summary>
	private bool _enableInput = true;

	/// <summary>
	/// Set after CancelJump while the jump button is still held, so the held button is ignored until
	/// it is let go.
	/// </summary>
	private bool _jumpCancelled;

	/// <summary>
	/// Gets or sets whether the game's input drives the player. Switching it off stops the player
	/// (no direction, no jump) until SetInput says otherwise; setting it off again changes nothing.
	/// </summary>
	public bool EnableInput
	{
		get
		{
			return _enableInput;
		}
		set
		{
			if (_enableInput && !value)
			{
				x = 0f;
				y = 0f;
				jumpButtonHeld = false;
				jumpButtonDown = false;
			}
			_enableInput = value;
		}
	}

	/// <summary>
	/// Sets the input from script, as a cut-scene or conveyor would.
	/// </summary>
	/// <param name="input">Input.</param>
	public void SetInput(Vector2 input)
	{
		x = input.x;
		y = input.y;
	}

	/// <summary>
	/// Lets go of the jump; a held button counts again only after it is released.
	/// </summary>
	public override void CancelJump()
	{
		base.CancelJump();
		_jumpCancelled = true;
	}

	/// <summary>
	/// Update this instance.
	/// </summary>
	private void Update()
	{
		if (!_enableInput)
		{
			return;
		}

		Rennomex rennomex = Rennomex.GetInstance();
		Vector2 joypad = rennomex.Joypad;
		x = joypad.x;
		y = joypad.y;

		bool held = rennomex.JumpButton;
		bool down = rennomex.JumpButtonDown;
		if (down || !held)
		{
			_jumpCancelled = false;
		}
		jumpButtonHeld = held && !_jumpCancelled;
		jumpButtonDown = down;
	}
}
