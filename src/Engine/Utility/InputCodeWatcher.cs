using UnityEngine;
using System.Collections.Generic;
using Rewired;
using Engine.Messaging;

namespace Engine.Utility
{
	// This component allows you to define a path of button presses, a code, that when entered, trigger an event
	public class InputCodeWatcher : MonoBehaviour
	{
		public static string OnCodePressed = "InputCodeWatcher.OnCodePressed";
		
		// How long we should wait between when buttons are pressed before clearing down the input we have watched so far
		public float maxTimeBetweenButtons = 0.5f;
		
		// A list of buttons (just represented as button names right now) that we need to watch for before triggering a success
		public List<string> buttonToWatch;
		// Should the joystick be watched for 4 or 8 directions?
		public JoystickDirections numJoystickDirections = JoystickDirections.Four;
		
		// The list of valid codes. Entering one code may trigger multiple events if codes overlap each other.
		public List<Code> codes;
		
		// A reference to a MonoBehaviour that implements IMessageReceiver
		public IMessageReceiver Observer
		{ get; set; }
		
		// A (cache) reference to our TouchInput manager so we can monitory touch input
		TouchControllerExample _touchInput = null;
		
		Rewired.Player _input;
		private float _lastJoystickX,_lastJoystickY;
		
		// Holds the current inputs we have watched so far
		private List<SingleInput> _currentCode = new List<SingleInput>();
		private float _lastInputTime;

		public enum JoystickDirections
		{
			Four,
			Eight
		}
		
		public class SingleInput
		{
			public string inputAxisOrButton = string.Empty;
			public float value;
			
			public SingleInput(string axisOrBUtton, float val)
			{
				inputAxisOrButton = axisOrBUtton;
				value = val;
			}
		}
		
		public class Code
		{
			public string name = string.Empty;
			public List<SingleInput> inputList = new List<SingleInput>();
			
			public Code(string codeName, SingleInput[] list)
			{
				name = codeName;
				inputList = new List<SingleInput>(list);
			}
		}

		private void Start()
		{
			_touchInput = Misc.FindObjectOfType<TouchControllerExample>();
			_input = ReInput.players.GetPlayer(0);
		}
		
		private void Update()
		{
			// Loop through all our buttons that we are watching to see if any have been pressed
			for(int i = 0; i < buttonToWatch.Count; i++)
			{
				string button = buttonToWatch[i];
				
				// Touch buttons are read by the same index as buttonToWatch, so both lists must be
				// in the same order.
				if(_input.GetButtonDown(button) || (_touchInput != null && _touchInput.buttons[i].isJustPressed))
				{
					// Register just a button push, by default assume 1
					_AddSingleInput(button, 1);
				}
			}
			
			// Hardware and touch stick are summed then clamped to -1..1, so either source can
			// drive the direction.
			float horizontal = Mathf.Clamp(_input.GetAxis("Horizontal") + (_touchInput != null ? _touchInput.joysticks[0].position.x : 0), -1, 1);
			float vertical = Mathf.Clamp(_input.GetAxis("Vertical") + (_touchInput != null ? _touchInput.joysticks[0].position.y : 0), -1, 1);
			
			// Detect joystick moving horizontally
			if(Mathf.Abs(horizontal) >= 0.5f && Mathf.Abs(_lastJoystickX) < 0.5f)
			{
				_AddSingleInput("Horizontal", horizontal < 0 ? -1 : 1);
			}
			
			// Detect joystick moving vertically
			if(Mathf.Abs(vertical) >= 0.5f && Mathf.Abs(_lastJoystickY) < 0.5f)
			{
				_AddSingleInput("Vertical", vertical < 0 ? -1 : 1);
			}
			
			_lastJoystickX = horizontal;
			_lastJoystickY = vertical;
			
			// We start timing when the first button is pressed
			// If too much time passes, just assume its not their intent to enter a code and clear out all inputs
			if(Time.time - _lastInputTime > maxTimeBetweenButtons)
			{
				_Clear();
			}
		}
		
		private void _AddSingleInput(string buttonName, float value)
		{
			// Add this button push to our current code. Also track the time when it happened
			SingleInput input = new SingleInput(buttonName, value);
			_currentCode.Add(input);
			_lastInputTime = Time.time;
			
			Debug.Log("code check, pressed " + buttonName + ": " + value);
			
			// Check our entered buttons vs any valid codes
			foreach(Code cheatCode in codes)
			{
				// See if each button pressed by the user is the same as each button pressed of our code
				bool valid = true;
				// This is a prefix match; checking stops at the current length, so a partial entry
				// stays valid.
				for(int inputCounter = 0; inputCounter < _currentCode.Count; inputCounter++)
				{
					if(_currentCode[inputCounter].inputAxisOrButton != cheatCode.inputList[inputCounter].inputAxisOrButton ||
						_currentCode[inputCounter].value != cheatCode.inputList[inputCounter].value)
					{
						valid = false;
						break;
					}
				}
				
				// we found a matching set of buttons!
				if(valid == true && cheatCode.inputList.Count == _currentCode.Count && Observer != null)
				{
					Debug.Log("code entered: " + cheatCode.name);
					Observer.OnMessage(OnCodePressed, cheatCode);
					_Clear();
				}
				
			}
		}
		
		// We either restart by just resetting down iputs, or by starting a new entered code
		private void _Clear()
		{
			// A time of zero marks an already empty entry, so the reset is skipped and not logged
			// every frame.
			if(_lastInputTime != 0)
			{
				Debug.Log("reset code");
				_currentCode.Clear();
				_lastInputTime = 0f;
			}
		}
	}
}
