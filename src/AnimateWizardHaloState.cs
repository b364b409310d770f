/*
 * Grows a halo size over a fixed time as a state: each Process call advances an elapsed clock by
 * frame time, interpolates from zero toward the end size, and notifies the observer once the full
 * duration is reached.
 */
using System.Reflection;
using UnityEngine;
using Engine.Messaging;
using Engine.StateMachine;

public class AnimateWizardHaloState : State
{
	// constructor
	public AnimateWizardHaloState(IMessageReceiver observer, Component halo, float sizeEnd, float time) : base(observer)
	{
		this._halo = halo;
		this._sizeStart = 0f;
		this._sizeEnd = sizeEnd;
		this._time = time;
		this._timeCurr = 0f;
	}
	
	// identifiers
	public static string OnDoneAnimatingHalo = "AnimateWizardHaloState.OnDoneAnimatingHalo";
	
	// process the state
	public override void Process()
	{
		base.Process();
		
		// Clamping keeps elapsed time within 0 to _time, so the lerp fraction stays in 0..1; with
		// _time 2 and elapsed 1.5 the fraction is 0.75.
		this._timeCurr = Mathf.Clamp(this._timeCurr + Time.deltaTime, 0f, this._time);
		float size = Mathf.Lerp(this._sizeStart, this._sizeEnd, this._timeCurr / this._time);
		
		if (this._timeCurr >= this._time)
		{
			this._observer.OnMessage(AnimateWizardHaloState.OnDoneAnimatingHalo, null);
		}
	}
	
	Component _halo = null;
	float _sizeStart = 0f;
	float _sizeEnd = 0f;
	float _time = 0f;
	float _timeCurr = 0f;
	MemberInfo _haloField = null;
}
