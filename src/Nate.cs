/*
 * Drives a boss enemy and its kite. Unity's Update ticks a stack-based state machine, while
 * OnMessage routes trigger, kite-landing, power-line and timer messages to handlers that pop and
 * push pacing, battle or recovery states. The character controller reports pose changes through an
 * event, which swaps the sprite animation and reparents the rope end to the anchor for that pose.
 * The kite's Health, not this object's, picks the difficulty and decides death. Start wires the
 * kite back to this object, and Observer must be set before any handler that reports to it runs,
 * because it is called directly.
 */
using UnityEngine;
using Engine.StateMachine;
using Engine.Messaging;

public class Nate : Enemy
{
	//-----------------------------------------------------------------------
	#region Public
	//-----------------------------------------------------------------------
	public static string OnTriggerPacing     = "Nate.OnTriggerPacing";
	public static string OnTriggerLeaveScene = "Nate.OnTriggerLeaveScene";
	public static string OnTriggerHide       = "Nate.OnTriggerHide";
	public static string OnHitWall           = "Nate.OnHitWall";
	public static string OnBigDive           = "Nate.OnBigDive";
	public static string OnBigDiveDone       = "Nate.OnBigDiveDone";
	/// <summary>
	/// Private because only this object uses it: it is the timer callback message that _OnHit
	/// schedules to arrive back at OnMessage.
	/// </summary>
	private const  string OnDoneShock        = "Nate.OnDoneShock";
	//-----------------------------------------------------------------------
	public UISprite		    sprite;
	public UISprite					hitSprite;
	public Transform	      ropeEnd;
	public Transform	      movingRopeAnchor;
	public Transform	      waitingRopeAnchor;
	public Transform	      talkingRopeAnchor;
	public Transform	      leftBorder;
	public Transform	      rightBorder;
	//-----------------------------------------------------------------------
	private NatesKite					_kite              = null;
	private BaseRaycastController     _controller        = null;
	private RaycastCharacterController _rayController    = null;
	private UISpriteAnimation _sprAnim = null;
	private StateMachine _stateMachine = new StateMachine();
	private IMessageReceiver _observer = null;
	private Health           _health   = null;
	//-----------------------------------------------------------------------
	#endregion
	

	//-----------------------------------------------------------------------
	#region Private
	//-----------------------------------------------------------------------
	protected override void Start()
	{
		base.Start();
		_controller     = GetComponent<BaseRaycastController>();
		_rayController  = GetComponent<RaycastCharacterController>();
		_sprAnim        = sprite.GetComponent<UISpriteAnimation>();
		// The kite is any NatesKite under this object's parent, so _Hide deactivating the parent
		// also hides the kite.
		_kite           = transform.parent.GetComponentInChildren<NatesKite>();
		_health         = _kite.GetComponent<Health>();

		// These two links let the kite send its messages to OnMessage and call back into this
		// object.
		_kite.Observer  = this;
		_kite.nate      = this;
		_rayController.jump.jumpTimer = 0.2f;

		if(_rayController != null)
		{
			_rayController.CharacterAnimationEvent += _CharacterAnimationEvent;
		}
		//ensure collider enabled
		if(collider != null )
		{
			collider.enabled = true;
		}

		//base idle on the start is wait animation...
		_WaitAnim();
	}

	private void Update()
	{
		_stateMachine.Process();
	}

	/// <summary>
	/// Handled messages stop here, and anything unmatched goes to every state on the stack.
	/// </summary>
	public override void OnMessage ( string message, object data )
	{
		base.OnMessage( message, data );
		if      (message == OnTriggerPacing)              _ChasePlayerInBackground();
		else if (message == OnTriggerLeaveScene)          _LeaveScene();
		else if (message == OnTriggerHide)                _Hide();
		else if (message == NotifyWhenLandedState.OnLanded) _OnKiteFell();
		else if (message == PowerLines.OnHitPowerLines)   _OnHit();
		else if (message == OnDoneShock)                  {
			// When the shock timer ends, a kite with health left returns Nate to the waiting pose;
			// otherwise he dies.
			if(_health.health>0) _WaitAnim();
			else                 _OnDeath();
		}
		else if (message == NateRunToLiftKiteState.OnDone) _OnMakeKiteFlyAndStartAI();
		else if (message == NatesKiteDiveState.OnDone)     {
			// The dive-finished message is reported to the observer and still forwarded, so the
			// active battle state also sees it.
			_observer.OnMessage(OnBigDiveDone,null);
			_stateMachine.DistributeMessageToAllStates(message, data);
		}
		else if (message == NatesKiteDiveState.OnDiveAtPlayer )   _observer.OnMessage(message, null);
		else _stateMachine.DistributeMessageToAllStates ( message, data );
	}

	public override void OnSpeak(bool isSpeaking)
	{
		base.OnSpeak(isSpeaking);
		_TalkAnim(isSpeaking);
	}

	public override void Reset()
	{
		base.Reset();
		_stateMachine.PopAll();
		StopMoving();
		_kite.Reset();
	}

	/// <summary>
	/// The kite's remaining health picks the battle state: 1 gives hard, 2 gives medium, and any
	/// other value, including 0 or 3, gives easy. The current state is popped first, so the battle
	/// state replaces it instead of stacking on it.
	/// </summary>
	public void BeginBattle(Vector3 beginDirection)
	{
		_kite.Fly();
		_stateMachine.Pop();

		switch(_health.health)
		{
		case 1:
			Debug.Log ("hard");
			_stateMachine.Push ( new NateBattleHardState   ( this, this, _FindPlayer(), beginDirection ) );
			break;
		case 2:
			Debug.Log("medium");
			_stateMachine.Push ( new NateBattleMediumState ( this, this, _FindPlayer(), beginDirection ) );
			break;
		default:
			Debug.Log("easy");
			_stateMachine.Push ( new NateBattleEasyState   ( this, this, _FindPlayer(), beginDirection ) );
			break;
		}


	}



	#region Run Methods
	public void RunLeft()
	{
		_controller.SetInput( -Vector2.right );
		_RunAnim();

	}

	public void RunRight()
	{
		_controller.SetInput( Vector2.right );
		_RunAnim();

	}

	public void StopMoving()
	{
		_WaitAnim();
		_controller.SetInput( Vector2.zero );
	}

	public void Jump()
	{
		_controller.Jump();
	}

	/// <summary>
	/// A positive controller x means running right, so he turns left; zero or negative x turns him
	/// right, so a stopped Nate starts running right.
	/// </summary>
	public void ChangeDirection()
	{
		if ( _controller.x > 0) RunLeft();
		else 				    RunRight();
	}
	#endregion

	public void SwoopKite()
	{
		// Only the kite's depth changes, to Nate's z, while its x and y stay where they are, so
		// the attack happens in his plane.
		Vector3 flatZ = kite.transform.position;
		flatZ.z = transform.position.z;
		kite.transform.position = flatZ;
			_kite.SwoopAttack();
	}

	public void DiveKite()
	{
		Vector3 flatZ = kite.transform.position;
		flatZ.z = transform.position.z;
		kite.transform.position = flatZ;
		// The observer is told about the dive before it starts. OnBigDiveDone follows later from
		// OnMessage, _OnKiteFell or _OnDeath.
		_observer.OnMessage ( OnBigDive, null );
		StopMoving();
		_kite.DiveAttack();
	}

	public void RunAway()
	{
		RunLeft();
		// While running left, he is also tweened back 20 units along local z over 3 seconds.
		TweenPositionAxis.Begin ( gameObject, 3.0f, transform.localPosition.z - 20.0f, TweenPositionAxis.Axis.Z, false );
	}

	public bool IsRunningToTheRight()
	{
		return _controller.x > 0.0f;
	}

	public bool IsJumping()
	{
		return false;
	}

	public NatesKite kite              { get{ return _kite;} }
	public IMessageReceiver Observer   { get{ return _observer ; } set{_observer  = value;}}


	#region Anims
	/// <summary>
	/// IDLE while the input x is still non-zero means the controller stopped against something, so
	/// only the top state receives OnHitWall.
	/// </summary>
	private void _CharacterAnimationEvent( CharacterState state, CharacterState previousState )
	{
		switch(state)
		{
		case CharacterState.IDLE:
			if ( _controller.x != 0.0f )
			{
				_stateMachine.DistributeMessageToTopState ( OnHitWall, null );
			}
			break;
		case CharacterState.WALKING:
		case CharacterState.RUNNING:
			_RunAnim();
			// Running again straight after falling counts as a landing and plays the landing clip.
			if(previousState == CharacterState.FALLING)
			{
				Engine.Utility.Singleton<Engine.Audio.AudioManager>.GetInstance().PlayClip("player_land");
			}
			break;
		case CharacterState.AIRBORNE:
		case CharacterState.JUMPING:
			_JumpAnim();
			break;
		}
	}

	/// <summary>
	/// Like the other pose methods, this hides the hit sprite. The prefix check means repeated
	/// calls do not reset the animation to frame 1 or move the rope again.
	/// </summary>
	private void _WaitAnim()
	{
		if(hitSprite != null)
		{
			hitSprite.enabled = false;
		}
		sprite.enabled = true;
		if(_sprAnim.namePrefix != "waiting_")
		{
			sprite.spriteName = "waiting_1";
			_sprAnim.namePrefix = "waiting_";
			_sprAnim.framesPerSecond = 5.0f;
			_sprAnim.enabled = true;
			sprite.MakePixelPerfect();
			if(ropeEnd != null && waitingRopeAnchor != null)
			{
				ropeEnd.transform.parent = waitingRopeAnchor;
				ropeEnd.transform.localPosition = Vector3.zero;
			}
		}

	}

	private void _RunAnim()
	{
		if(hitSprite != null)
		{
			hitSprite.enabled = false;
		}
		sprite.enabled = true;
		// A missing Health counts as alive here. With zero health, the naked run is used, flipped
		// horizontally when x is positive, with the rope at the talking anchor.
		if(_health == null || _health.health > 0)
		{
			if(_sprAnim.namePrefix != "move_")
			{
				sprite.spriteName = "move_1";
				_sprAnim.namePrefix = "move_";
				_sprAnim.framesPerSecond = 5.0f;
				_sprAnim.enabled = true;
				sprite.MakePixelPerfect();
				if(ropeEnd != null && movingRopeAnchor != null)
				{
					ropeEnd.transform.parent = movingRopeAnchor;
					ropeEnd.transform.localPosition = Vector3.zero;
				}
			}
		}
		else if(_sprAnim.namePrefix != "naked_run_")
		{
			sprite.flip = _controller.x > 0.0f ? UIBasicSprite.Flip.Horizontally : UIBasicSprite.Flip.Nothing;
			sprite.spriteName = "naked_run_1";
			_sprAnim.namePrefix = "naked_run_";
			_sprAnim.framesPerSecond = 5.0f;
			_sprAnim.enabled = true;
			sprite.MakePixelPerfect();
			if(ropeEnd != null && talkingRopeAnchor != null)
			{
				ropeEnd.transform.parent = talkingRopeAnchor;
				ropeEnd.transform.localPosition = Vector3.zero;
			}
		}
	}

	private void _JumpAnim()
	{
		if(hitSprite != null)
		{
			hitSprite.enabled = false;
		}
		sprite.enabled = true;
		if(_sprAnim.namePrefix != "jump_")
		{
			sprite.spriteName = "jump_1";
			_sprAnim.namePrefix = "jump_";
			_sprAnim.framesPerSecond = 5.0f;
			_sprAnim.enabled = true;
			sprite.MakePixelPerfect();
			if(ropeEnd != null && movingRopeAnchor != null)
			{
				ropeEnd.transform.parent = movingRopeAnchor;
				ropeEnd.transform.localPosition = Vector3.zero;
			}
		}

	}

	/// <summary>
	/// Unlike _RunAnim, this needs a Health to pick the normal talking pose. The animate flag is
	/// applied after the pose is chosen, so false freezes the sprite on its current frame.
	/// </summary>
	private void _TalkAnim(bool animate)
	{
		if(hitSprite != null)
		{
			hitSprite.enabled = false;
		}
		sprite.enabled = true;
		if(_health != null && _health.health > 0)
		{
			if(_sprAnim.namePrefix != "talking_")
			{
				sprite.spriteName = "talking_1";
				_sprAnim.namePrefix = "talking_";
				_sprAnim.framesPerSecond = 5.0f;
				sprite.MakePixelPerfect();
				if(ropeEnd != null && talkingRopeAnchor != null)
				{
					ropeEnd.transform.parent = talkingRopeAnchor;
					ropeEnd.transform.localPosition = Vector3.zero;
				}
			}
		}
		else if(_sprAnim.namePrefix != "naked_talk_")
		{
			sprite.spriteName = "naked_talk_1";
			_sprAnim.namePrefix = "naked_talk_";
			_sprAnim.framesPerSecond = 5.0f;
			sprite.MakePixelPerfect();
			if(ropeEnd != null && talkingRopeAnchor != null)
			{
				ropeEnd.transform.parent = talkingRopeAnchor;
				ropeEnd.transform.localPosition = Vector3.zero;
			}
		}
		_sprAnim.enabled = animate;

	}

	/// <summary>
	/// Shows the naked talking frame with its animation stopped; if that prefix is already set,
	/// nothing is changed.
	/// </summary>
	private void _NakedAnim()
	{
		if(hitSprite != null)
		{
			hitSprite.enabled = false;
		}
		sprite.enabled = true;
		if(_sprAnim.namePrefix != "naked_talk_")
		{
			sprite.spriteName = "naked_talk_1";
			_sprAnim.namePrefix = "naked_talk_";
			_sprAnim.framesPerSecond = 5.0f;
			_sprAnim.enabled = false;
			sprite.MakePixelPerfect();
			if(ropeEnd != null && talkingRopeAnchor != null)
			{
				ropeEnd.transform.parent = talkingRopeAnchor;
				ropeEnd.transform.localPosition = Vector3.zero;
			}
		}
	}

	/// <summary>
	/// The other pose methods hide hitSprite again, so the hit look lasts until the next pose
	/// change.
	/// </summary>
	private void _HitAnim()
	{
		sprite.enabled = false;
		hitSprite.enabled = true;
		if(ropeEnd != null && movingRopeAnchor != null)
		{
			ropeEnd.transform.parent = movingRopeAnchor;
			ropeEnd.transform.localPosition = Vector3.zero;
		}
	}
	#endregion

	#region Message Responses
	/// <summary>
	/// Replaces the top state with pacing instead of adding to it.
	/// </summary>
	private void _ChasePlayerInBackground()
	{
		_stateMachine.Pop();
		_stateMachine.Push( new NatePacingState( this, this, _FindPlayer() ) );
	}

	private void _LeaveScene()
	{
		_stateMachine.Pop();
		RunRight();
	}

	private void _Hide()
	{
		transform.parent.gameObject.SetActive(false);
	}

	/// <summary>
	/// A power-line hit clears the top state, stops Nate and shows the hit sprite. At zero health
	/// the collider turns off so he takes no further hits. After 1.5 seconds, OnDoneShock comes
	/// back through OnMessage.
	/// </summary>
	private void _OnHit()
	{
		_stateMachine.Pop();
		StopMoving();
		_HitAnim();
		if(_health.health == 0)
		{
			collider.enabled = false;
		}
		Engine.Utility.Singleton<Engine.Utility.TimerManager>.GetInstance().StartTimer(1.5f, this, OnDoneShock);
	}

	/// <summary>
	/// With every state popped, Update has nothing left to process, and Nate stays in the naked
	/// pose with his collider off.
	/// </summary>
	private void _OnDeath()
	{
		_observer.OnMessage ( OnBigDiveDone, null );
		_stateMachine.PopAll();
		_NakedAnim();
		collider.enabled = false;
	}

	/// <summary>
	/// Any dive in progress is reported finished. If the kite has health left, the lift state is
	/// pushed over the current one, and its OnDone leads to _OnMakeKiteFlyAndStartAI; at zero
	/// health the observer gets the boss death message.
	/// </summary>
	private void _OnKiteFell()
	{
		_observer.OnMessage ( OnBigDiveDone, null );
		if(_health.health > 0)_stateMachine.Push(new NateRunToLiftKiteState( this, this, _kite ));
		else _observer.OnMessage(BossState.OnDeath, null);
	}

	/// <summary>
	/// He starts facing the player: a player with a smaller x gives left, and an equal or greater x
	/// gives right. BeginBattle then pops the lift state.
	/// </summary>
	private void _OnMakeKiteFlyAndStartAI()
	{
		Vector3 BEGIN = Vector3.right;
		if(_FindPlayer().transform.position.x < transform.position.x) BEGIN = Vector3.left;
		BeginBattle(BEGIN);
	}

	#endregion
	//-----------------------------------------------------------------------
	#endregion
}
