/*
 * Feeds movement and jump input into RaycastCharacterInput from code: SetInput copies a vector to
 * the axes, and Jump presses the button and relies on TimerManager calling OnMessage back to
 * release it in two steps.
 */
using UnityEngine;
using Engine.Utility;
using Engine.Messaging;

public class BaseRaycastController : RaycastCharacterInput, IMessageReceiver {
	private const string OnStopJump = "BaseRaycastController.OnStopJump";
	private const string OnLetGoOfJump = "BaseRaycastController.OnLetGoOfJump";
	
	private TimerManager.Timer _timer;
	
	public void SetInput(Vector2 input) {
		x = input.x;
		y = input.y;
	}
	
	public void Jump() {
		jumpButtonHeld = true;
		jumpButtonDown = true;

		// the jump waits until the next frame before the button is let go
		if(_timer != null)
			_timer.Cancel();
		
		TimerManager.GetInstance().StartTimer(0.01f, this, OnLetGoOfJump);
		// Only this 0.5 s hold timer is kept, so a repeated Jump restarts the full hold. The short
		// timer above only clears jumpButtonDown.
		_timer = TimerManager.GetInstance().StartTimer(0.5f, this, OnStopJump);
	}
	
	public void OnMessage(string message, object data = null) {
		if(message == OnStopJump) {
			jumpButtonDown = false;
			jumpButtonHeld = false;
			_timer = null;
		}
		else if (message == OnLetGoOfJump) {
			jumpButtonDown = false;
		}
	}
}
