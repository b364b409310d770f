/*
 * Times the sequence after a player death. Enter stops music, halts camera visiting, disables
 * every LoadByProximity script and starts two timers. At two seconds the screen fades out with
 * ambience, and when that fade reports back, OnFadeOutDone is dispatched to all subscribers. At
 * four seconds the observer receives OnDeathStateDone. Exit resumes camera visiting and proximity
 * loading.
 */
using UnityEngine;
using Engine.Messaging;
using Engine.StateMachine;
using Engine.Utility;
using Engine.Audio;

public class DeathState : State
{
	// constructor
	public DeathState(IMessageReceiver observer) : base(observer)
	{
		
	}
	
	//identifies
	public static string OnDeathStateDone = "DeathState.OnDeathStateDone";
	public static string OnFadeOutDone = "DeathState.OnFadeOutDone";
	
	private static string OnDone = "DeathState.OnDone";
	private static string OnFadeOut = "DeathState.OnFadeOut";
	
	// enter the state
	public override void Enter()
	{
		base.Enter();
		
		//stop the music
		Singleton<AudioManager>.GetInstance().StopAudio(AudioId.MUSIC);
		Singleton<MessageSubscription>.GetInstance().Dispatch(CameraVisitor.OnStopVisiting, true); 
		
		Singleton<TimerManager>.GetInstance().StartTimer(4f, this, OnDone);
		Singleton<TimerManager>.GetInstance().StartTimer(2f, this, OnFadeOut);
		
		// Captured at Enter so Exit re-enables the same scripts.
		this._lbpList = GameObject.FindObjectsOfType<LoadByProximity>();
		this._EnableLoadByProximity(false);
	}
	
	// exit the state
	public override void Exit()
	{
		base.Exit();
		
		Singleton<MessageSubscription>.GetInstance().Dispatch(CameraVisitor.OnStartVisiting, null);
		this._EnableLoadByProximity(true);
	}
	
	// respond to message
	public override void OnMessage(string message, object data)
	{
		base.OnMessage(message, data);
		
		if (message == DeathState.OnFadeOut)
		{
			// The fade reports OnFadeOutDone back to this state, which rebroadcasts it below.
			ScreenFade.FadeOut(this, DeathState.OnFadeOutDone, null, 1f, 93);
			Singleton<AudioManager>.GetInstance().FadeOut(AudioId.AMBIENCE, 1f, false);
		}
		else if (message == DeathState.OnDone)
		{
			this._observer.OnMessage(DeathState.OnDeathStateDone, null);
		}
		else if (message == DeathState.OnFadeOutDone)
		{
			Singleton<MessageSubscription>.GetInstance().Dispatch(DeathState.OnFadeOutDone, null);
		}
	}
	
	// enable/disable all LoadByProximity scripts
	private void _EnableLoadByProximity(bool flag)
	{
		foreach (LoadByProximity lpb in this._lbpList)
		{
			lpb.enabled = flag;
		}
	}
	
	LoadByProximity[] _lbpList = null;
}
