/*
 * Runs a boss encounter as a state that owns a nested state machine for cinematics. Enter
 * subscribes to global reset, death and fade messages, then plays the trigger's intro cinematic or
 * goes straight to preparation; the cinematic's OnDone starts a one-second timer whose
 * OnStartBattle message starts the music and Nate's battle. Nate reports to this state as his
 * observer, and his big-dive messages swing the trigger's camera node between a wide and a close
 * framing. On the boss's death a post-death cinematic runs, and its end forwards OnDone to the
 * observer after one second. Reset paths restore Nate's starting position and clear or restore the
 * cached cinematic keys.
 */
using UnityEngine;
using System.Collections.Generic;
using Engine.Utility;
using Engine.Audio;
using Engine.Messaging;
using Engine.StateMachine;
using Engine.Dialog;

public class BossState : State
{
	/// <summary>
	/// Private message ids that timers deliver back to this state's OnMessage.
	/// </summary>
	const string OnStartBattle = "BossState.OnStartBattle";
	const string OnResetDuringTeleport = "BossState.OnResetDuringTeleport";
	
	public static string OnDone = "BossState.OnDone";
	public static string OnDeath = "BossState.OnDeath";
	
	// constructor
	public BossState(IMessageReceiver observer, BossTrigger bossTrigger, Player player, Camera camera) : base(observer)
	{
		this._trigger = bossTrigger;
		this._player = player;
		this._nate = bossTrigger.nate;
		this._camera = camera;
		this._stateMachine = new StateMachine();
		// Captured once here; resets and the death fade-out move Nate back to this point.
		this._nateOrigin = this._nate.transform.position;
		// Both keys are cached because _Reset clears them and _ResetAfterGameOver puts these
		// values back.
		this._cachedBossCinemaKey = bossTrigger.cinemaKey;
		this._lastSpawn = Singleton<Rennomex>.GetInstance().GetLastPlayerSpawn();
		this._cachedSpawnCinemaKey = this._lastSpawn.cinemaKey;
		// Makes Nate's messages, such as OnDeath and OnBigDive, arrive at this state's OnMessage.
		this._nate.Observer = this;
	}
	
	// enter the state
	public override void Enter()
	{
		base.Enter();
		
		Singleton<MessageSubscription>.GetInstance().Subscribe(GameState.OnResetGame, this);
		Singleton<MessageSubscription>.GetInstance().Subscribe(GameState.OnResetAfterGameOver, this);
		Singleton<MessageSubscription>.GetInstance().Subscribe(Player.OnDeath, this);
		Singleton<MessageSubscription>.GetInstance().Subscribe(DeathState.OnFadeOutDone, this);
		
		// An empty key, as left by _Reset, skips the intro and goes straight to the delayed battle
		// start.
		if (this._trigger.cinemaKey != string.Empty)
		{
			this._PlayIntroEvent();			
		}
		else
		{
			this._PrepareForBattle();
		}
	}
	
	// exit the state
	public override void Exit()
	{
		base.Exit();
		
		Singleton<MessageSubscription>.GetInstance().Unsubscribe(GameState.OnResetGame, this);
		Singleton<MessageSubscription>.GetInstance().Unsubscribe(GameState.OnResetAfterGameOver, this);
		Singleton<MessageSubscription>.GetInstance().Unsubscribe(Player.OnDeath, this);
		// OnLoaded is subscribed only after the boss dies, but it is unsubscribed on every exit.
		Singleton<MessageSubscription>.GetInstance().Unsubscribe(MockupController.OnLoaded, this);
		Singleton<MessageSubscription>.GetInstance().Unsubscribe(DeathState.OnFadeOutDone, this);
		
		// Leaving while teleporting schedules OnResetDuringTeleport to this state two seconds
		// later, which runs _Reset.
		if (TeleportState.isTeleporting)
		{
			Singleton<TimerManager>.GetInstance().StartTimer(2f, this, BossState.OnResetDuringTeleport);
		}		
	}
	
	// process the state
	public override void Process()
	{
		base.Process();
		
		this._stateMachine.Process();
	}
	
	// respond to messages
	public override void OnMessage(string message, object data = null)
	{
		base.OnMessage(message, data);
		
		// if done, prepare for battle
		if (message == CinematicEvent.OnDone)
		{
			// The same OnDone ends both cinematics; the flag set in _PostDeathScene tells the
			// post-death one apart.
			if (!this._isPostDeathCinema)
			{
				this._PrepareForBattle();
			}
			else
			{
				Singleton<TimerManager>.GetInstance().StartTimer(1f, this._observer, BossState.OnDone);
			}
		}
		// start boss battle
		else if (message == OnStartBattle)
		{
			this._StartBattle();
		}
		else if (message == GameState.OnResetGame)
		{
			this._Reset();
		}
		else if (message == GameState.OnResetAfterGameOver)
		{
			this._ResetAfterGameOver();
			// Sends itself OnBigDiveDone so the camera returns to the close framing after the
			// reset.
			this.OnMessage(Nate.OnBigDiveDone);
		}
		else if (message == OnDeath)
		{
			// Listens for the mockup controller so the later "mockups" event tag has a controller
			// to run.
			Singleton<MessageSubscription>.GetInstance().Subscribe(MockupController.OnLoaded, this);
			this._PostDeathScene();
			this._observer.OnMessage(message, null);
		}
		else if (message == CinematicEvent.OnProcessEvent)
		{
			this._ProcessCinemaEvent(data as CinematicEvent.EventData);
		}
		else if (message == Nate.OnBigDive)
		{
			// Wide framing during the dive: offset z -40, y 25, pitch -17, with rotation flag 0
			// frozen.
			Vector3 camPos = this._trigger.cameraNode.offsetPos;
			camPos.z = -40f;
			camPos.y = 25f;
			this._trigger.cameraNode.offsetPos = camPos;
			
			Vector3 camRot = this._trigger.cameraNode.offsetRot;
			camRot.x = -17f;
			this._trigger.cameraNode.offsetRot = camRot;
			this._trigger.cameraNode.SetFreezeRotFlag(0, true);
		}
		else if (message == Nate.OnBigDiveDone || message == Player.OnDeath)
		{
			// Close framing: offset z -20, y 2, pitch -7, rotation flag 0 unfrozen; a player death
			// also restores it and is forwarded to Nate.
			Vector3 camPos = this._trigger.cameraNode.offsetPos;
			camPos.z = -20f;
			camPos.y = 2f;
			this._trigger.cameraNode.offsetPos = camPos;
			
			Vector3 camRot = this._trigger.cameraNode.offsetRot;
			camRot.x = -7f;
			this._trigger.cameraNode.offsetRot = camRot;
			
			this._trigger.cameraNode.SetFreezeRotFlag(0, false);
			
			if (message == Player.OnDeath)
			{
				this._nate.OnMessage(message, null);
			}
		}
		else if (message == DeathState.OnFadeOutDone)
		{
			// Once the death fade-out finishes, Nate and his kite are reset and moved back to the
			// origin.
			this._nate.Reset();
			this._nate.kite.Reset();
			this._nate.transform.position = this._nateOrigin;
		}
		else if (message == NatesKiteDiveState.OnDiveAtPlayer)
		{
			// Brings the camera back to the close framing 0.75 seconds after the kite dives at the
			// player.
			Singleton<TimerManager>.GetInstance().StartTimer(0.75f, this, Nate.OnBigDiveDone);
		}
		else if (message == MockupController.OnLoaded)
		{
			this._mockup = data as MockupController;
		}
		else if (message == MockupController.OnDone)
		{
			(this._stateMachine.Peek() as CinemaState).ReadyForNextEvent();
		}
		else if (message == BossState.OnResetDuringTeleport)
		{
			this._Reset();
		}
	}
	
	// trigger the battle manually
	public void Trigger()
	{
		// Starts the battle at once, bypassing the intro cinematic and the one-second delay.
		this._nate.kite.OnMessage(NatesKite.OnResetRope, 13.05122f);
		Singleton<AudioManager>.GetInstance().FadeOut(AudioId.MUSIC, 1f, true);
		this._StartBattle();
	}
	
	// play the intro event
	private void _PlayIntroEvent()
	{
		this._player.StopMoving();
		this._player.EnableInput(false);
		
		string rawText = string.Empty;
		// Pause is disabled and a cinema pushed only when the event text loads; the cinema's
		// messages come back here.
		if (CinematicEvent.LoadEvent(this._trigger.cinemaKey, out rawText))
		{
			Singleton<MessageSubscription>.GetInstance().Dispatch(GameState.OnCanPause, false);
			this._stateMachine.Push(new CinemaState(this, this._observer as GameState, this._trigger.cinemaKey, rawText, true, true,null, true));
		}
	}
	
	// prepare for battle
	private void _PrepareForBattle()
	{
		// pop cinema state
		this._stateMachine.Pop();
		
		// The battle starts when the timer returns OnStartBattle one second later, after the music
		// has faded.
		Singleton<AudioManager>.GetInstance().FadeOut(AudioId.MUSIC, 1f, true);
		Singleton<TimerManager>.GetInstance().StartTimer(1f, this, OnStartBattle);
	}
	
	// start battle handler
	private void _StartBattle()
	{
		Singleton<MessageSubscription>.GetInstance().Dispatch(GameState.OnCanPause, true);
		this._player.EnableInput(true);

		Singleton<AudioManager>.GetInstance().PlayClip("Boss Music", new List<string>(new string[]{"bossfight_intro"}), new List<string>(new string[]{"bossfight"}));
		this._nate.BeginBattle(Vector3.right);
	}
	
	// reset - restore Nate back to his starting position
	private void _Reset()
	{
		this._nate.Reset();
		this._nate.transform.position = this._nateOrigin;
		this._trigger.collider.enabled = true;
		// Clearing both keys makes the next Enter skip the intro.
		this._trigger.cinemaKey = string.Empty;
		this._lastSpawn.cinemaKey = string.Empty;
		this.OnMessage(Nate.OnBigDiveDone);
	}
	
	private void _ResetAfterGameOver()
	{
		this._Reset();
		this._trigger.cinemaKey = this._cachedBossCinemaKey;
		this._lastSpawn.cinemaKey = this._cachedSpawnCinemaKey;
	}
	
	// post death scene
	private void _PostDeathScene()
	{
		Singleton<AudioManager>.GetInstance().FadeOut(AudioId.MUSIC, 1f, true);
		
		this._isPostDeathCinema = true;
		string rawText = string.Empty;
		// Runs with _isPostDeathCinema already set, so this cinema's OnDone ends the boss state.
		if (CinematicEvent.LoadEvent(this._trigger.postDeathCinemaKey, out rawText))
		{
			Singleton<MessageSubscription>.GetInstance().Dispatch(GameState.OnCanPause, false);
			this._stateMachine.Push(new CinemaState(this, this._observer as GameState, this._trigger.postDeathCinemaKey, rawText, true));
		}
	}
	
	// process cinema event
	private void _ProcessCinemaEvent(CinematicEvent.EventData e)
	{
		// Each handled attribute tells the current cinema to move on to its next event.
		if (e.tag == "nate")
		{
			foreach (KeyValuePair<string, string> kvp in e.attributes)
			{
				if (kvp.Key == "run_away")
				{
					this._nate.RunAway();
					(this._stateMachine.Peek() as CinemaState).ReadyForNextEvent();
				}
				else if (kvp.Key == "drag_kite")
				{
					Vector3 euler = this._nate.kite.transform.rotation.eulerAngles;
					// Turns the kite to a yaw of 132 degrees, drops it, deletes the rope,
					// reattaches it 0.1 seconds later and frees all rigidbody constraints.
					euler.y = 132f;
					this._nate.kite.transform.rotation = Quaternion.Euler(euler);
					this._nate.kite.OnMessage(NatesKite.OnFall, false);
					this._nate.kite.rope.DeleteRope(false);
					
					Singleton<TimerManager>.GetInstance().StartTimer(0.1f, this._nate.kite, NatesKite.OnResetRope);
					
					this._nate.kite.rigidbody.constraints = RigidbodyConstraints.None;
					(this._stateMachine.Peek() as CinemaState).ReadyForNextEvent();
				}
			}
		}
		else if (e.tag == "load_mockup")
		{
			// Disables the main camera and loads the "Mockups" scene, whose controller then
			// announces itself through OnLoaded.
			Camera.main.enabled = false;
			Application.LoadLevel("Mockups");
			
			(this._stateMachine.Peek() as CinemaState).ReadyForNextEvent();
		}
		else if (e.tag == "mockups")
		{
			// Turns off every light in the scene, then runs the mockup sequence; its OnDone
			// advances the cinema.
			UnityEngine.Object[] lightList = GameObject.FindObjectsOfType(typeof(Light));
			foreach (Light light in lightList)
			{
				light.enabled = false;
			}
			this._mockup.RunMockupSequence(this);
		}
	}
	
	BossTrigger _trigger = null;
	Player _player = null;
	Nate _nate = null;
	Camera _camera = null;	
	StateMachine _stateMachine = null;
	Vector3 _nateOrigin = Vector3.zero;
	string _cachedBossCinemaKey = null;
	PlayerSpawn _lastSpawn = null;
	string _cachedSpawnCinemaKey = null;
	bool _isPostDeathCinema = false;
	MockupController _mockup = null;
}
