/*
 * On each Process, sends OnOffScreen to the observer while Misc.IsObjectVisibleByCamera reports
 * the collider unseen by the camera, so the message repeats every frame it stays hidden.
 */
using UnityEngine;
using Engine.Messaging;
using Engine.Utility;

namespace Engine.StateMachine {
	public class NotifyWhenOffscreenState : State {	
		public static string OnOffScreen = "NotifyWhenOffscreenState.OnOffscreen";	
		private Camera _camera;
		private Collider _collider;
		
		public NotifyWhenOffscreenState(Camera camera, Collider collider, IMessageReceiver observer) : base(observer) {
			_camera = camera;
			_collider = collider;
		}
		
		public override void Process() {
			if(!Misc.IsObjectVisibleByCamera(_camera, _collider)) {
				_observer.OnMessage(OnOffScreen, null);
			}
		}
	}
}
