/*
 * Lets the player rebind gamepad directions, jump and start, or on mobile drag and pinch the
 * on-screen joystick and buttons into new places and sizes. Awake hides the touch texts and
 * disables the component, then calls InitializeForGamepad when a joystick is connected;
 * InitializeForMobile switches to the touch layout. In gamepad mode ReassignButton asks
 * JoystickManager to wait for input while a timer message animates a WAITING label. OnMessage then
 * saves the reassignment or shows the conflict, and Update re-enables the SelectionMenu after a
 * delay. In touch mode Update drives _TouchUpdate, which sends touches to the Done and Reset
 * labels, the hold-to-disable area, or sprite dragging and scaling.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;
using Engine.Messaging;
using Engine.Utility;
using Engine.Audio;
using Rewired;

public class ControlConfigMenu : MonoBehaviour, IMessageReceiver {

	/// <summary>
	/// Used both to schedule and to cancel the waiting-label timer, whose tick comes back to
	/// OnMessage as this message.
	/// </summary>
	private const string OnFlashWaiting = "ControlConfigMenu.OnFalshWaiting";
	private const string ENABLE_INSTRUCTIONS = "TOUCH AND HOLD SCREEN AT ANY TIME TO RE-ENABLE TOUCH CONTROLS";
	private const string DISABLE_INSTRUCTIONS = "TOUCH HERE AND HOLD TO DISABLE TOUCH CONTROLS";

	/// <summary>
	/// Indexed by _menu.CurrentSelection in the row order filled by InitializeForGamepad: right,
	/// left, up, down, jump, start.
	/// </summary>
	public UILabel[] buttonLables;
	public UILabel[] touchTexts;
	public UILabel touchDoneButton;
	public UILabel touchResetButton;
	public UILabel touchEnableInstructions;

	SelectionMenu _menu;

	/// <summary>
	/// Set only by InitializeForMobile; Update runs the touch handling only when this is true.
	/// </summary>
	bool _isTouchMenu = false;
	UISprite _touchedSprite;
	/// <summary>
	/// -1 means no press has started; every touch-pick call sets it, even when nothing is hit, so a
	/// press that starts on empty space cannot grab a sprite by sliding onto it.
	/// </summary>
	int _lastFingerId = -1;
	Vector2 _lastTouchPosition = Vector2.zero;
	bool _isMultiTouch = false;
	/// <summary>
	/// Touch positions from the previous frame; a non-empty list also stops GUI label checks until
	/// all touches are lifted.
	/// </summary>
	List<Vector2> _lastTouches = new List<Vector2>();
	/// <summary>
	/// Cleared once a GUI action fires and set again only when every touch is released, so one
	/// press triggers one action.
	/// </summary>
	bool _canTouchButton = true;
	/// <summary>
	/// Set only by InitializeForGamepad; ReassignButton refuses rebinding without it.
	/// </summary>
	bool _canEdit = false;

	/// <summary>
	/// Set during each frame a touch holds the disable area; _TouchUpdate resets the hold time when
	/// a frame passes without it, so the 3 second hold must be continuous.
	/// </summary>
	bool _isDisablingTouch = false;
	float _disableTouchTimeout = 0f;

	/// <summary>
	/// Delay before the SelectionMenu is re-enabled after a rebinding result; see Update.
	/// </summary>
	bool _safeEnable = false;
	float _safeTime = 0f;

	public void OnMessage(string message, object data) {
		if(message == JoystickManager.OnReassigned) {
			JoystickManager.ReassignmentResult result = (JoystickManager.ReassignmentResult)data;
			buttonLables[_menu.CurrentSelection].text = result.newButton.ToUpper();
			Singleton<AudioManager>.GetInstance().PlayClip("activate");
			
			// Six comma-separated fields: type, axis range, pole, element id, keyboard key as an
			// int, action id. The save key comes from the action name and, for Vertical and
			// Horizontal, the pole; any other name or pole saves nothing.
			string save = string.Format("{0},{1},{2},{3},{4},{5}",result.type.ToString(),result.axisRange.ToString(),result.pole.ToString(),result.elementIdentifierId.ToString(),((int)result.keyboardKey).ToString(),result.action.id.ToString());
			if(result.action.name == "Jump") {
				SaveLoad.Save(GameData.GAMEPAD_A,save);
			}
			if(result.action.name == "Start") {
				SaveLoad.Save(GameData.GAMEPAD_START,save);
			}
			if(result.action.name == "Vertical") {
				if(result.pole == Pole.Positive) {
					SaveLoad.Save(GameData.GAMEPAD_UP,save);
				} else if(result.pole == Pole.Negative) {
					SaveLoad.Save(GameData.GAMEPAD_DOWN,save);
				}
			}
			if(result.action.name == "Horizontal") {
				if(result.pole == Pole.Positive) {
					SaveLoad.Save(GameData.GAMEPAD_RIGHT,save);
				} else if(result.pole == Pole.Negative) {
					SaveLoad.Save(GameData.GAMEPAD_LEFT,save);
				}
			}

			// The menu stays off until Update sees 0.5 s pass with jump and start both released,
			// so a held press does not reach the menu straight away.
			_menu.enabled = false;
			_safeEnable = true;
			_safeTime = 0.5f;
			// Stops the pending tick so the waiting animation cannot overwrite the new label.
			Singleton<TimerManager>.GetInstance().CancelTimersWithMessage(OnFlashWaiting);
		} else if(message == JoystickManager.OnAssignmentConflict) {
			JoystickManager.ReassignmentResult result = (JoystickManager.ReassignmentResult)data;
			buttonLables[_menu.CurrentSelection].text = result.oldButton.ToUpper();

			Singleton<AudioManager>.GetInstance().PlayClip("player_damage");

			Singleton<TimerManager>.GetInstance().CancelTimersWithMessage(OnFlashWaiting);
			_menu.enabled = false;
			_safeEnable = true;
			_safeTime = 0.5f;
		} else if(message == EnableTouchControlsWatcher.OnEnabledTouchControls) {
			// Keeps the touch input component off while this menu is open, as InitializeForMobile
			// does; OnDestroy turns it back on.
			Singleton<Rennomex>.GetInstance().TouchInput.enabled = false;
			touchEnableInstructions.text = DISABLE_INSTRUCTIONS;
		} else if(message == OnFlashWaiting) {
			// ReassignButton starts the ticks at 2 and each tick schedules the next one up to 7,
			// so the label shows WAITING on even counts, WAITING.. at 3, WAITING. at 5 and
			// WAITING... at 7, where the ticks stop.
			int count = (int)data;

			string target = "WAITING";
			switch(count) {
				case 1:
					target = "WAITING...";
					break;
				case 3:
					target = "WAITING..";
					break;
				case 5:
					target = "WAITING.";
					break;
				case 7:
					target = "WAITING...";
					break;
			}

			buttonLables[_menu.CurrentSelection].text = target;
			if(count < 7) {
				Singleton<TimerManager>.GetInstance().StartTimer(1f,this,OnFlashWaiting,count+1);
			}
		}
	}

	/// <summary>
	/// option is the menu row index. Rows map onto the JoystickManager.Actions index, and rows 1
	/// and 3 (left, down) replace the negative button. This has to match the label order set in
	/// InitializeForGamepad.
	/// </summary>
	public void ReassignButton(int option) {
		// Outside gamepad mode this only plays the error sound and leaves the menu enabled.
		if(!_canEdit) {
			Singleton<AudioManager>.GetInstance().PlayClip("player_damage");
			return;
		}

		_menu.enabled = false;

		// Passed on as isPositive: false picks the action's negative button.
		bool isPositive = true;
		// Example: row 1 (left) becomes Actions[1] with isPositive false; row 4 (jump) becomes
		// Actions[3]. Rows above 5 are used as the action index unchanged.
		switch(option) {
			case 0:
				option = 1;
				break;
			case 1:
				option = 1;
				isPositive = false;
				break;
			case 2:
				option = 0;
				break;
			case 3:
				option = 0;
				isPositive = false;
				break;
			case 4:
				option = 3;
				break;
			case 5:
				option = 2;
				break;
		}

		List<InputAction> actions = Singleton<JoystickManager>.GetInstance().Actions;
		InputAction action = actions[option];
		Singleton<JoystickManager>.GetInstance().ReassignButtonAndWaitForInput(action.name,isPositive);

		buttonLables[_menu.CurrentSelection].text = "WAITING...";
		Singleton<AudioManager>.GetInstance().PlayClip("activate");
		// First tick comes after 1 s with count 2, keeping the WAITING... set just above until
		// then.
		Singleton<TimerManager>.GetInstance().StartTimer(1f,this,OnFlashWaiting,2);
	}

	/// <summary>
	/// Hides the gamepad rows and selection marker and shows the touch texts, then enables the
	/// component so Update handles touches. _canEdit stays false, so rebinding is refused in this
	/// mode.
	/// </summary>
	public void InitializeForMobile() {
		_isTouchMenu = true;

		Singleton<MessageSubscription>.GetInstance().Subscribe(EnableTouchControlsWatcher.OnEnabledTouchControls,this);
		
		Singleton<Rennomex>.GetInstance().TouchInput.enabled = false;
		_menu.enabled = false;
		_menu.selection.gameObject.SetActive(false);
		foreach(UILabel label in _menu.labelList) {
			label.enabled = false;
		}
		foreach(UILabel label in buttonLables) {
			label.enabled = false;
		}
		foreach(UILabel label in touchTexts) {
			label.enabled = true;
		}

		// The instructions follow whether the touch controls object is active: disable
		// instructions while it is shown, enable instructions once it has been hidden.
		if(Singleton<Rennomex>.GetInstance().TouchInput.gameObject.activeSelf) {
			touchEnableInstructions.text = DISABLE_INSTRUCTIONS;
		} else {
			touchEnableInstructions.text = ENABLE_INSTRUCTIONS;
		}

		enabled = true;
	}

	/// <summary>
	/// OnDestroy removes both subscriptions made here.
	/// </summary>
	public void InitializeForGamepad() {
		enabled = true;

		_canEdit = true;

		Singleton<MessageSubscription>.GetInstance().Subscribe(JoystickManager.OnAssignmentConflict,this);
		Singleton<MessageSubscription>.GetInstance().Subscribe(JoystickManager.OnReassigned,this);
		
		// Each label below takes the first button mapping that matches; Find searches in list
		// order.
		List<ActionElementMap> actionElementMap = Singleton<JoystickManager>.GetInstance().ActionElementMap;

		int counter = 0;
		// Label order is right, left, up, down, jump, start. Find returns null when no button is
		// bound (a direction on a stick axis only), and that label is left blank.
		buttonLables[counter++].text = _ButtonName(actionElementMap.Find(aem => aem.elementType == ControllerElementType.Button && 
																aem.axisContribution == Pole.Positive && 
																aem.actionId == (int)GameData.InputAction.HORIZONTAL));
		buttonLables[counter++].text = _ButtonName(actionElementMap.Find(aem => aem.elementType == ControllerElementType.Button && 
																aem.axisContribution == Pole.Negative && 
																aem.actionId == (int)GameData.InputAction.HORIZONTAL));
		buttonLables[counter++].text = _ButtonName(actionElementMap.Find(aem => aem.elementType == ControllerElementType.Button && 
																aem.axisContribution == Pole.Positive && 
																aem.actionId == (int)GameData.InputAction.VERTICAL));
		buttonLables[counter++].text = _ButtonName(actionElementMap.Find(aem => aem.elementType == ControllerElementType.Button && 
																aem.axisContribution == Pole.Negative && 
																aem.actionId == (int)GameData.InputAction.VERTICAL));
		buttonLables[counter++].text = _ButtonName(actionElementMap.Find(aem => aem.elementType == ControllerElementType.Button &&
																aem.actionId == (int)GameData.InputAction.JUMP));
		buttonLables[counter++].text = _ButtonName(actionElementMap.Find(aem => aem.elementType == ControllerElementType.Button &&
																aem.actionId == (int)GameData.InputAction.START));

	}

	/// <summary>
	/// A null map gives an empty label.
	/// </summary>
	string _ButtonName(ActionElementMap map) {
		return map != null ? map.elementIdentifierName.ToUpper() : string.Empty;
	}

	/// <summary>
	/// The component starts disabled so Update does nothing until one of the Initialize methods
	/// enables it.
	/// </summary>
	void Awake() {
		_menu = GetComponent<SelectionMenu>();
		_menu.selectSound = string.Empty;

		foreach(UILabel label in touchTexts) {
			label.enabled = false;
		}

		enabled = false;

		if(Application.isEditor) {
			Screen.showCursor = true;
		}

		if(Singleton<JoystickManager>.GetInstance().NumberOfJoystickControllers > 0) {
			InitializeForGamepad();
		}
	}

	/// <summary>
	/// Unsubscribes all three messages whichever mode subscribed them.
	/// </summary>
	void OnDestroy() {
		if(Application.isEditor) {
			Screen.showCursor = false;
		}
		// Re-enables the touch input component that both touch-mode setup and the touch-enabled
		// message turned off.
		if(Singleton<Rennomex>.GetInstance().TouchInput != null) {
			Singleton<Rennomex>.GetInstance().TouchInput.enabled = true;
		}

		Singleton<MessageSubscription>.GetInstance().Unsubscribe(JoystickManager.OnAssignmentConflict,this);
		Singleton<MessageSubscription>.GetInstance().Unsubscribe(JoystickManager.OnReassigned,this);

		Singleton<MessageSubscription>.GetInstance().Unsubscribe(EnableTouchControlsWatcher.OnEnabledTouchControls,this);
	}

	void Update() {

		if(Misc.IsMobile && _isTouchMenu) {
			_TouchUpdate();
		}

		// Example: after a rebinding the menu stays off for at least 0.5 s, and longer while jump
		// or start is still down.
		if(_safeEnable) {
			_safeTime -= Time.deltaTime;
			if(_safeTime <= 0f && !Singleton<Rennomex>.GetInstance().JumpButton && !Singleton<Rennomex>.GetInstance().StartButton) {
				_menu.enabled = true;
				_safeEnable = false;
			}
		}

	}

	/// <summary>
	/// Runs every frame in touch mode. In the editor, mouse button 0 acts as a single touch; on
	/// devices the current touch positions are used.
	/// </summary>
	void _TouchUpdate() {
		TouchControllerExample tce = Singleton<Rennomex>.GetInstance().TouchInput;
		// _isDisablingTouch still holds last frame's value here; if last frame did not hold the
		// disable area, the panel's alpha and the hold time are restored.
		if(!_isDisablingTouch && tce.gameObject.activeSelf && _disableTouchTimeout != 0f) {
			UIPanel panel = tce.transform.GetChild(0).GetChild(0).GetComponent<UIPanel>();
			panel.alpha = 1f;
			_disableTouchTimeout = 0f;
		}
		_isDisablingTouch = false;
		if(Application.isEditor) {
			// Releasing the mouse resets all per-press state, as lifting every finger does below.
			if(Rewired.ReInput.controllers.Mouse.GetButtonUp(0)) {
				_lastFingerId = -1;
				_canTouchButton = true;
				_isMultiTouch = false;
				_touchedSprite = null;
				_lastTouches.Clear();
			} else if(Rewired.ReInput.controllers.Mouse.GetButtonDown(0) || Rewired.ReInput.controllers.Mouse.GetButton(0)) {
				// GUI labels are checked only while no sprite is grabbed and no touches were
				// recorded, so a drag passing over Done does not fire it. A disable-area hold
				// returns before touches are recorded, so it keeps being checked every frame.
				if(_canTouchButton && _touchedSprite == null) {
					if(_lastTouches.Count == 0 && _HandleGuiTouch(Rewired.ReInput.controllers.Mouse.screenPosition)) {
						return;
					}
				}
				if(Misc.GetTouchPositions.Count == 2) {
					_ProcessMultiTouch();
				} else {
					_ProcessSingleTouch();
				}
			} else {
				_lastTouches.Clear();
				_lastFingerId = -1;
				_canTouchButton = true;
				_isMultiTouch = false;
				_touchedSprite = null;
			}
		} else {
			if(_canTouchButton && _touchedSprite == null) {
				if(_lastTouches.Count == 0) {
					// The first touch that hits a GUI area consumes the frame.
					foreach(Vector2 pos in Misc.GetTouchPositions) {
						if(_HandleGuiTouch(pos)) {
							return;
						}
					}
				}
			}

			// Three or more touches match no case and leave the state as it was.
			switch(Misc.GetTouchPositions.Count) {
				case 0:
					_lastTouches.Clear();
					_lastFingerId = -1;
					_canTouchButton = true;
					_isMultiTouch = false;
					_touchedSprite = null;
					break;
				case 1:
					_ProcessSingleTouch();

					break;
				case 2:
					_ProcessMultiTouch();

					break;
			}
		}
	}

	/// <summary>
	/// Records the current position, which also blocks GUI checks on later frames of this press.
	/// The editor path picks a sprite only on the button-down frame and drags by the change from
	/// _lastTouchPosition; the device path drags by the touch's own deltaPosition.
	/// </summary>
	void _ProcessSingleTouch() {
		_lastTouches.Clear();
		_isMultiTouch = false;
		if(Application.isEditor) {
			_lastTouches.Add(Rewired.ReInput.controllers.Mouse.screenPosition);
			if(_lastFingerId == -1) {
				if(Rewired.ReInput.controllers.Mouse.GetButtonDown(0)) {
					_touchedSprite = _OnTouchedSingle(Rewired.ReInput.controllers.Mouse.screenPosition);
				}
			}
			if(_touchedSprite != null) {
				Vector2 pos = Rewired.ReInput.controllers.Mouse.screenPosition;
				Vector2 vec = (pos - _lastTouchPosition);
				_lastTouchPosition = pos;
				_MoveTouchedTexture(vec);
			}
		} else {
			Touch t = Rewired.ReInput.touch.GetTouch(0);
			_lastTouches.Add(t.position);
			if(_lastFingerId == -1) {
				_touchedSprite = _OnTouchedSingle(t);
			}
			if(_touchedSprite != null) {
				_MoveTouchedTexture(t.deltaPosition);
			}
		}
	}
	/// <summary>
	/// The first two-finger frame picks the sprite under the midpoint of the touches; later frames
	/// move it by the midpoint's change and scale it by the change in finger distance.
	/// </summary>
	void _ProcessMultiTouch() {
		Vector2 centerOfAllTouches = Misc.CenterOfAllTouches;
		
		if(!_isMultiTouch) {
			_isMultiTouch = true;
			_touchedSprite = _OnTouchedSingle(centerOfAllTouches);
			_lastTouchPosition = centerOfAllTouches;
			_lastTouches = Misc.GetTouchPositions;
		} else if(_touchedSprite != null) {
			Vector2 vec = (centerOfAllTouches - _lastTouchPosition);
			_lastTouchPosition = centerOfAllTouches;
			_MoveTouchedTexture(vec);
			
			// The scale follows the distance ratio: fingers going from 100px to 110px apart grow it
			// by 1.1. Two previous touches at the same point leave it as it is.
			Vector2 a = _lastTouches[1] - _lastTouches[0];
			_lastTouches = Misc.GetTouchPositions;
			Vector2 b = _lastTouches[1] - _lastTouches[0];
			float delta = a.magnitude > 0f ? b.magnitude / a.magnitude : 1f;
			
			Vector3 scale = _touchedSprite.transform.localScale;
			float scaleX = scale.x * delta;
			
			// Dpad sprites can grow to 1.2, others to 1.6, and none shrinks below 0.5. Example:
			// scale 1.5 times 1.1 gives 1.65, clamped to 1.6 for a non-dpad sprite.
			float concreteMax = _touchedSprite.name.Contains("dpad") ? 1.2f : 1.6f;
			scale.x = scale.y = Mathf.Clamp(scaleX, 0.5f, concreteMax);
			
			_touchedSprite.transform.localScale = scale;
		}
	}

	/// <summary>
	/// Buttons are tested before joysticks and the first hit wins; the finger id marks the press as
	/// started.
	/// </summary>
	UISprite _OnTouchedSingle(Touch touch) {
		_lastFingerId = touch.fingerId;

		foreach(TouchButton button in Singleton<Rennomex>.GetInstance().TouchInput.buttons) {
			if(button.IsFingerTouching(touch.position)) {
				return button.GetComponent<UISprite>();
			}
		}
		foreach(TouchJoystick joy in Singleton<Rennomex>.GetInstance().TouchInput.joysticks) {
			if(joy.IsFingerTouching(touch.position)) {
				return joy.GetComponent<UISprite>();
			}
		}

		return null;
	}

	/// <summary>
	/// Uses 0 as the started marker and stores the position as the origin for later drag deltas.
	/// </summary>
	UISprite _OnTouchedSingle(Vector2 touch) {
		_lastFingerId = 0;
		
		_lastTouchPosition = touch;

		foreach(TouchButton button in Singleton<Rennomex>.GetInstance().TouchInput.buttons) {
			if(button.IsFingerTouching(touch)) {
				return button.GetComponent<UISprite>();
			}
		}
		foreach(TouchJoystick joy in Singleton<Rennomex>.GetInstance().TouchInput.joysticks) {
			if(joy.IsFingerTouching(touch)) {
				return joy.GetComponent<UISprite>();
			}
		}
		return null;
	}

	/// <summary>
	/// Keeps the sprite in a left or right band chosen by the sign of the new x. Example: width 100
	/// at scale 1 limits x to -590..-434 or 434..590, so dragging past 0 moves it into the other
	/// band; height 100 limits y to -310..70.
	/// </summary>
	void _MoveTouchedTexture(Vector2 vec) {
		Vector3 touchTarget = _touchedSprite.transform.localPosition + new Vector3(vec.x,vec.y,0);
		Vector3 scale = _touchedSprite.transform.localScale;

		if(touchTarget.x < 0) {
			touchTarget.x = Mathf.Max(-640 + _touchedSprite.width * 0.5f * scale.x,touchTarget.x);
			touchTarget.x = Mathf.Min(-384 - _touchedSprite.width * 0.5f * scale.x,touchTarget.x);
		} else {
			touchTarget.x = Mathf.Max(384 + _touchedSprite.width * 0.5f * scale.x,touchTarget.x);
			touchTarget.x = Mathf.Min(640 - _touchedSprite.width * 0.5f * scale.x,touchTarget.x);
		}
		touchTarget.y = Mathf.Max(-360 + _touchedSprite.height * 0.5f * scale.y,touchTarget.y);
		touchTarget.y = Mathf.Min(120 - _touchedSprite.height * 0.5f * scale.y,touchTarget.y);
		
		_touchedSprite.transform.localPosition = touchTarget;
	}

	/// <summary>
	/// Returns true when the touch was used by Done, Reset or the disable area. The screen point is
	/// made relative to the camera and multiplied by 360 before it is compared with the labels'
	/// local positions and sizes.
	/// </summary>
	bool _HandleGuiTouch(Vector2 touchPos) {
		Camera tceCamera = Singleton<Rennomex>.GetInstance().TouchInput.transform.GetChild(0).camera;
		Vector2 pos = tceCamera.ScreenToWorldPoint(touchPos);
		pos -= new Vector2(tceCamera.transform.position.x,tceCamera.transform.position.y);
		pos *= 360f;

		if(_canTouchButton) {
			// The rectangle is centered on the label's local position.
			if(new Rect(-touchDoneButton.width * 0.5f + touchDoneButton.transform.localPosition.x,
						-touchDoneButton.height * 0.5f + touchDoneButton.transform.localPosition.y,
						touchDoneButton.width,
						touchDoneButton.height).Contains(pos)) {
				_canTouchButton = false;
				_Done();
				return true;
			}
		}

		if(_canTouchButton) {
			if(new Rect(-touchResetButton.width * 0.5f + touchResetButton.transform.localPosition.x,
						-touchResetButton.height * 0.5f + touchResetButton.transform.localPosition.y,
						touchResetButton.width,
						touchResetButton.height).Contains(pos)) {
				_canTouchButton = false;
				_Reset();
				return true;
			}
		}

		TouchControllerExample tce = Singleton<Rennomex>.GetInstance().TouchInput;
		if(tce.gameObject.activeSelf && _canTouchButton) {
			// The area spans x -268..268 and y -120..46. Holding it fades the panel linearly, for
			// example to alpha 0.5 after 1.5 s. At 3 s the controls are hidden, a watcher is added
			// to re-enable them, and touches stay blocked until release.
			if(new Rect(-268,-120,536,166).Contains(pos)) {
				_isDisablingTouch = true;
				_disableTouchTimeout += Time.deltaTime;
				UIPanel panel = tce.transform.GetChild(0).GetChild(0).GetComponent<UIPanel>();
				panel.alpha = 1f - _disableTouchTimeout / 3f;
				panel.Refresh();
				if(_disableTouchTimeout >= 3f) {
					Singleton<Rennomex>.GetInstance().gameObject.AddComponent<EnableTouchControlsWatcher>();
					tce.gameObject.SetActive(false);
					tce.enabled = false;
					touchEnableInstructions.text = ENABLE_INSTRUCTIONS;
					_isDisablingTouch = false;
					_disableTouchTimeout = 0f;
					_canTouchButton = false;
				}
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Saves the first joystick and the first two buttons as x, y and scale, then disables the
	/// component and selects the menu's cancel option.
	/// </summary>
	void _Done() {
		UISprite sprite = Singleton<Rennomex>.GetInstance().TouchInput.joysticks[0].GetComponent<UISprite>();
		// Saved as "x,y,scale"; only x scale is written, since pinching keeps x and y equal. The
		// floats are written in the invariant culture, so a decimal comma cannot add fields.
		string save = string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", sprite.transform.localPosition.x, sprite.transform.localPosition.y, sprite.transform.localScale.x);
		SaveLoad.Save(GameData.TOUCH_JOYSTICK,save);

		sprite = Singleton<Rennomex>.GetInstance().TouchInput.buttons[0].GetComponent<UISprite>();
		save = string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", sprite.transform.localPosition.x, sprite.transform.localPosition.y, sprite.transform.localScale.x);
		SaveLoad.Save(GameData.TOUCH_A,save);

		sprite = Singleton<Rennomex>.GetInstance().TouchInput.buttons[1].GetComponent<UISprite>();
		save = string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", sprite.transform.localPosition.x, sprite.transform.localPosition.y, sprite.transform.localScale.x);
		SaveLoad.Save(GameData.TOUCH_START,save);

		enabled = false;

		_menu.SelectOption(_menu.cancelOption);
	}

	/// <summary>
	/// Puts the three controls back at their default x and y with scale 1; nothing is saved until
	/// _Done runs.
	/// </summary>
	void _Reset() {
		TouchJoystick tj = Singleton<Rennomex>.GetInstance().TouchInput.joysticks[0];
		Rect rect = Singleton<Rennomex>.GetInstance().DefaultJoypadRect;
		tj.transform.localPosition = new Vector3(rect.x,rect.y,0f);
		tj.transform.localScale = Vector3.one;

		TouchButton tb = Singleton<Rennomex>.GetInstance().TouchInput.buttons[0];
		rect = Singleton<Rennomex>.GetInstance().DefaultARect;
		tb.transform.localPosition = new Vector3(rect.x,rect.y,0f);
		tb.transform.localScale = Vector3.one;

		tb = Singleton<Rennomex>.GetInstance().TouchInput.buttons[1];
		rect = Singleton<Rennomex>.GetInstance().DefaultStartRect;
		tb.transform.localPosition = new Vector3(rect.x,rect.y,0f);
		tb.transform.localScale = Vector3.one;
	}
}
