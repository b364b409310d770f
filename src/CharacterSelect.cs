using UnityEngine;
using System.Collections.Generic;
using Engine.Audio;
using Engine.Utility;
using Rewired;
using Engine.Dialog;
using Engine.Messaging;

/// <summary>
/// Dialog for picking a hero with stick or touch; once confirmed it disables itself and tells the
/// observer the chosen index after the activate sound plus one second.
/// </summary>
public class CharacterSelect : DialogBase
{
	public static string OnPlayerSelected = "CharacterSelect.OnPlayerSelected";

	public GameObject[] touchGOs;
	public GameObject[] selectionList;
	public ParticleSystem particles;
	public UISpriteAnimation helmAnimation;

	public float blinkSpeed = 10f;
	public float helmDecelerationDelay = 0.125f;
	public float particleDirectionChangeDuration = 0f; // The total duration of the complete direction change.

	private int _currentSelection;
	private bool _moveEnabled; // Determines if player can move the control stick or push the touch button.
	private float _helmDecelerationTime = 0f; // How much time to wait until we slow down the helm animation.
	private TweenRotation _particleTween;
	List<TouchButton> _touchButtons = new List<TouchButton>();
	private Rewired.Player _input;
	private IMessageReceiver _observer;

	/**
	 * Called on the first frame the script is active.
	 */
	private void Start()
	{		
		// Set the correct camera modality.
		Camera cam = transform.parent.parent.parent.GetComponent<Camera>();
		// The particle viewport and the UI anchors and stretches below must render through the
		// same camera three parents up, or they drift from the dialog.
		particles.transform.parent.parent.parent.GetComponent<UIViewport>().sourceCamera = cam;


		Transform child = transform.FindChild("Main");
		List<UIAnchor> anchors = child.gameObject.GetComponentsInChildrenRecursive<UIAnchor>();
		List<UIStretch> stretches = child.gameObject.GetComponentsInChildrenRecursive<UIStretch>();

		foreach (UIAnchor anchor in anchors)
		{
			anchor.uiCamera = cam;
		}
		foreach (UIStretch stretch in stretches)
		{
			stretch.uiCamera = cam;
		} 

		// The Black overlay uses its own child camera rather than the dialog camera.
		child = transform.FindChild("Black");
		anchors = child.gameObject.GetComponentsInChildrenRecursive<UIAnchor>();
		stretches = child.gameObject.GetComponentsInChildrenRecursive<UIStretch>();
		Camera c = child.gameObject.GetComponentInChildren<Camera>();
		foreach (UIAnchor anchor in anchors)
		{
			anchor.uiCamera = c;
		}
		foreach (UIStretch stretch in stretches)
		{
			stretch.uiCamera = c;
		} 

		_moveEnabled = true;
		_helmDecelerationTime = 0f;
		helmAnimation.GetComponent<UISprite>().MakePixelPerfect();

		// Only player 0 is read here, but movement and jump actually come from the Rennomex
		// singleton.
		_input = ReInput.players.GetPlayer(0);

		// Make sure any existing audio is turned off when we enter character select.
		Engine.Utility.Singleton<AudioManager>.GetInstance().StopAudio();
		
		Engine.Utility.Singleton<AudioManager>.GetInstance().PlayClip("character_select", true);
		
		if (Engine.Utility.Misc.IsMobile)
		{
			for (int i = 0; i < touchGOs.Length; i++)
			{
				// Touch buttons are added only on mobile, and button i maps to selection index i,
				// so touchGOs must line up with selectionList.
				_touchButtons.Add(touchGOs[i].AddComponent<TouchButton>());
			}
		}
	}
	
	private void Update()
	{
		float move = Singleton<Rennomex>.GetInstance().JoypadHorizontal;
		bool jump = Singleton<Rennomex>.GetInstance().JumpButtonDown;


		if (_moveEnabled)
		{
			// The stick must drop back under 0.5 before the next step, so holding it moves the
			// selection only once.
			if (Mathf.Abs(move) > 0.5f) // We need to move so we're at least halfway pushing the control stick.
			{
				_moveEnabled = false; // We can't move until the player lets go of the stick.

				// Set the position we need to move to.
				move /= Mathf.Abs(move);
				// Adding the length before the modulo keeps the index non-negative; with 4
				// entries, moving left from 0 gives (0 - 1 + 4) % 4 = 3.
				_currentSelection = (_currentSelection + (int)move + selectionList.Length) % selectionList.Length;

				_FlashSelection(_currentSelection);

				// Tilts the particles 15 degrees off 180 toward the move direction, so -1 gives
				// 165 and +1 gives 195.
				float angle = (move * 15) + 180;
				_SetParticleAngle(angle);

				// A move restarts the helm at 15 fps; from there it slows down step by step.
				helmAnimation.framesPerSecond = 15f;
				_helmDecelerationTime = helmDecelerationDelay;

				// Make sure all character select sfx are stopped before re-playing them.
				Engine.Utility.Singleton<AudioManager>.GetInstance().StopAudio("select");
				Engine.Utility.Singleton<AudioManager>.GetInstance().StopAudio("helm_spin");
				Engine.Utility.Singleton<AudioManager>.GetInstance().PlayClip("select");
				Engine.Utility.Singleton<AudioManager>.GetInstance().PlayClip("helm_spin");
			}
		}
		else if (Mathf.Abs(move) < 0.5f)
		{
			_moveEnabled = true;
		}


		if (Engine.Utility.Misc.IsMobile)
		{
			for (int i = 0; i < _touchButtons.Count; i++)
			{
				if (_touchButtons[i].isJustPressed)
				{
					if (_currentSelection != i)
					{
						// Set the position we need to move to.
						int touchMove = i - _currentSelection;
						// Only the sign is kept, so jumping several slots tilts the particles the
						// same as a single step.
						touchMove /= Mathf.Abs(touchMove);
						_currentSelection = i;

						_FlashSelection(_currentSelection);

						float angle = (touchMove * 15) + 180;
						_SetParticleAngle(angle);

						helmAnimation.framesPerSecond = 15f;
						_helmDecelerationTime = helmDecelerationDelay;

						// Make sure all character select sfx are stopped before re-playing them.
						Engine.Utility.Singleton<AudioManager>.GetInstance().StopAudio("select");
						Engine.Utility.Singleton<AudioManager>.GetInstance().StopAudio("helm_spin");
						Engine.Utility.Singleton<AudioManager>.GetInstance().PlayClip("select");
						Engine.Utility.Singleton<AudioManager>.GetInstance().PlayClip("helm_spin");
					}
					else
					{
						// Touching the button that is already selected confirms, the same as
						// pressing jump.
						jump = true;
					}
				}
			}
		}
		
		if (_helmDecelerationTime > 0f)
		{
			// Helm is waiting to slow down, lame!
			_helmDecelerationTime -= Time.deltaTime;
			if (_helmDecelerationTime <= 0f)
			{
				// Ready to slow down the helm
				if (--helmAnimation.framesPerSecond > 5f)
				{
					_helmDecelerationTime = helmDecelerationDelay;
				}
			}
		}
		
		if (jump)
		{
			// Activate the selected player.
			selectionList[_currentSelection].SetActive(true);

			// Make sure the character selection audio is off.
			Engine.Utility.Singleton<AudioManager>.GetInstance().StopAudio();

			// Play audio.
			AudioController stream = Engine.Utility.Singleton<AudioManager>.GetInstance().PlayClip("activate");

			// Speed up the flashing.
			selectionList[_currentSelection].GetComponent<FlashingSprite>().fps = blinkSpeed*2f;

			// notify then close the window
			Engine.Utility.Singleton<TimerManager>.GetInstance().StartTimer(stream.Time+1f, _observer, OnPlayerSelected, _currentSelection);
			// Disabling stops Update, so no further input can change the choice or confirm a
			// second time.
			this.enabled = false;
		}
	}

	/// <summary>
	/// Must be called before the first Update, because the jump branch sends its result to this
	/// observer.
	/// </summary>
	public void Initialize(IMessageReceiver observer, int startIndex = 0)
	{
		_observer = observer;
		_currentSelection = startIndex;
		_FlashSelection(_currentSelection);
	}

	// Just a convenience function for the enabled/fps/enabled statements.
	private void _SetFlashing(GameObject go, bool on)
	{
		go.GetComponent<FlashingSprite>().enabled = on;
		go.GetComponent<FlashingSprite>().fps = blinkSpeed;
		go.GetComponent<UISprite>().enabled = on;
	}
	
	/**
	 * Flashes the player selection on the screen.
	 */ 
	private void _FlashSelection(int lightID)
	{
		// Shut off all lights.
		for (int i = 0; i < selectionList.Length; ++i)
		{
			// Every entry is switched off first, so exactly one selection flashes afterwards.
			_SetFlashing(selectionList[i], false);
		}
		// lightID is not range checked, so it must be a valid index into selectionList.
		_SetFlashing(selectionList[lightID], true);
	}
	
	// This function sets the particle direction to match the GameObject's facing left or right.
	private void _SetParticleAngle(float angle)
	{
		Quaternion localRot =  particles.transform.localRotation;
		Vector3 v = localRot.eulerAngles;
		v.y = angle;
		localRot.eulerAngles = v;
		
		_particleTween = TweenRotation.Begin(particles.gameObject, 0.25f, localRot);
		// When the quarter-second tilt ends, the particles swing back to 180.
		_particleTween.onFinished.Add ( new EventDelegate(this, "_OnResetParticleDirection") );
	}

	private void _OnResetParticleDirection()
	{
		Quaternion localRot =  particles.transform.localRotation;
		Vector3 v = localRot.eulerAngles;
		v.y = 180f;
		localRot.eulerAngles = v;
		
		_particleTween = TweenRotation.Begin(particles.gameObject, particleDirectionChangeDuration, localRot);

		// Clearing the handlers keeps the return tween from firing the reset again.
		_particleTween.onFinished.Clear();
	}
}
