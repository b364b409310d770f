using System.Collections.Generic;
using Engine.Messaging;

namespace Engine.StateMachine {
	/// <summary>
	/// Reports which configured buttons went down this frame.
	/// </summary>
	public class NotifyButtonPressState : State {
		public static string OnButtonPressed = "NotifyButtonPressState.OnButtonPressed";
		private List<string> _buttons;
		
		public NotifyButtonPressState(IMessageReceiver observer, List<string> buttons) : base(observer) {
			_buttons = buttons;	
		}
		
		public override void Process() {
			List<string> pressed = new List<string>();
			
			foreach(string k in _buttons) {
				// Jump and Start are the buttons the game reads; a name is added when its button
				// went down.
				if(k == "Jump" && Rennomex.GetInstance().JumpButtonDown)
					pressed.Add(k);
				
				if(k == "Start" && Rennomex.GetInstance().StartButtonDown)
					pressed.Add(k);
			}
			
			if(pressed.Count > 0)
				_observer.OnMessage(OnButtonPressed, pressed);
		}
		
	}
}
