/*
 * Plays the opening cutscene through a CinemaTrigger and sends GameIntroState.OnDone once its
 * cinematic ends. The lighting callback runs on Enter and again on every Process tick while
 * active. Exit deactivates the two intro cutscene cameras.
 */
using UnityEngine;
using Engine.Utility;
using Engine.Messaging;
using Engine.StateMachine;

public class GameIntroState : State
{
	public delegate void LightingCallback();
	
	// constructor
	public GameIntroState(CinemaTrigger trigger, IMessageReceiver observer, LightingCallback callback) : base(observer)
	{
		this._trigger = trigger;
		this._callback = callback;
	}
	
	// identifiers
	public static string OnDone = "GameIntro.OnDone";
	
	// enter the state
	public override void Enter()
	{
		base.Enter();
		
		// The trigger object is activated before its event fires.
		this._trigger.gameObject.SetActive(true);
		this._trigger.TriggerEvent();
		this._callback();
	}
	
	// process the state
	public override void Process()
	{
		base.Process();
		
		this._callback();
	}
	
	// process message
	public override void OnMessage(string message, object data)
	{
		base.OnMessage(message, data);
		
		if (message == CinematicEvent.OnDone)
		{
			this._observer.OnMessage(GameIntroState.OnDone, null);
		}
	}
	
	// exit state
	public override void Exit()
	{
		base.Exit();
		
		Misc.FindGameObjectExt("Cutscenes/Intro/Camera").SetActive(false);
		Misc.FindGameObjectExt("Cutscenes/Intro/Root/Camera").SetActive(false);
	}
	
	CinemaTrigger _trigger = null;
	LightingCallback _callback = null;
}
