/*
 * Keeps a transform from sinking below a ground height in local space: when Process finds y below
 * it, y is snapped to the ground and the observer gets OnLanded.
 */
using UnityEngine;
using Engine.Messaging;
using Engine.StateMachine;

public class NotifyWhenLandedState : State {
	public static string OnLanded = "NotifyWhenLandedState.OnLanded";
	private Transform _object;
	private float _lastY;
	private int _consistentChecks;
	private int _maxNumChecks;
	private float _targetY;

	public NotifyWhenLandedState(IMessageReceiver observer, Transform obj, float ground, int maxChecks = 2) : base(observer) {
		_object = obj;
		_targetY = ground;
		_maxNumChecks = maxChecks;
	}
	
	public override void Enter () {
		base.Enter ();
		
		_consistentChecks = 0;
	}
	
	public override void Process () {
		base.Process ();
		
		// Example: with ground 0 and y at -0.3, y becomes 0 and one OnLanded is sent; at exactly 0
		// nothing is sent until it drops again.
		if(_object.localPosition.y < _targetY) {
			Vector3 pos = _object.localPosition;
			pos.y = _targetY;
			_object.localPosition = pos;
			
			_OnLanded();
		}
		
		_lastY = _object.localPosition.y;
	}
	
	private void _OnLanded() {
		_observer.OnMessage(OnLanded, null);
	}
}
