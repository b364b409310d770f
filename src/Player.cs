using UnityEngine;
using System.Collections.Generic;
using Engine.Messaging;
using Engine.Utility;
using Engine.Audio;

/// <summary>
/// A special type of Actor that is the main character.
/// </summary>
[RequireComponent(typeof(RaycastCharacterController))]
[RequireComponent(typeof(Health))]
public class Player : Actor
{

	/// <summary>
	/// The damaged message.
	/// </summary>
	public static string OnTakeDamage = "Player.OnTakeDamage";

	/// <summary>
	/// The done flashing message.
	/// </summary>
	public static string OnDoneFlashing = "Player.OnDoneFlashing";

	/// <summary>
	/// The on death.
	/// </summary>
	public static string OnDeath = "Player.OnDeath";

	/// <summary>
	/// The on instant death.
	/// </summary>
	public static string OnInstantDeath = "Player.OnInstantDeath";

	/// <summary>
	/// The on enter chat.
	/// </summary>
	public static string OnEnterChat = "Player.OnEnterChat";

	/// <summary>
	/// The on exit chat.
	/// </summary>
	public static string OnExitChat = "Player.OnExitChat";

	/// <summary>
	/// The on chat with N.
	/// </summary>
	public static string OnChatWithNPC = "Player.OnChatWithNPC";

	/// <summary>
	/// The on done chatting with N.
	/// </summary>
	public static string OnDoneChattingWithNPC = "Player.OnDoneChattingWithNPC";

	/// <summary>
	/// The on blink.
	/// </summary>
	private const string OnBlink = "Player.OnBlink";

	/// <summary>
	/// The on enable input.
	/// </summary>
	private const string OnEnableInput = "Player.OnEnableInput";

	/// <summary>
	/// The on done attacking.
	/// </summary>
	private const string OnDoneAttacking = "Player.OnDoneAttacking";

	/// <summary>
	/// The on done shooting.
	/// </summary>
	private const string OnDoneShooting = "Player.OnDoneShooting";

	/// <summary>
	/// Gets a value indicating whether this <see cref="Player"/> is climbing.
	/// </summary>
	/// <value><c>true</c> if is climbing; otherwise, <c>false</c>.</value>
	public bool IsClimbing
	{
		get
		{
			return _isClimbingLadder;
		}
	}

	/// <summary>
	/// If true, player cannot die.
	/// </summary>
	public bool isGod = false;

	/// <summary>
	/// The rate of blink.
	/// </summary>
	public float blinkRate = 2f;

	/// <summary>
	/// The maximum run speed.
	/// </summary>
	public float maxRunSpeed;

	/// <summary>
	/// The attack collider.
	/// </summary>
	public SphereCollider attackCollider;

	/// <summary>
	/// The sprite.
	/// </summary>
	private UISprite _sprite;

	/// <summary>
	/// The flash.
	/// </summary>
	private FlashingSprite _flash;

	/// <summary>
	/// The spr animation.
	/// </summary>
	private UISpriteAnimation _sprAnim;

	/// <summary>
	/// The _raycast controller.
	/// </summary>
	private RaycastCharacterController _raycastController;

	/// <summary>
	/// The character input.
	/// </summary>
	private RaycastCharacterInput _characterInput;

	/// <summary>
	/// The _health.
	/// </summary>
	private Health _health;		

	/// <summary>
	/// The _planet points.
	/// </summary>
	private int _planetPoints;

	/// <summary>
	/// The _notes.
	/// </summary>
	private List<Note.NoteType> _notes;					

	/// <summary>
	/// The _colliding enemies.
	/// </summary>
	private List<Collider> _collidingEnemies = new List<Collider>();			

	/// <summary>
	/// The _chattable actors.
	/// </summary>
	private List<Actor> _chattableActors = new List<Actor>();		

	/// <summary>
	/// The is on ladder.
	/// </summary>
	private bool _isOnLadder;

	/// <summary>
	/// The _is climbing ladder.
	/// </summary>
	private bool _isClimbingLadder;

	/// <summary>
	/// The _last ladder input check.
	/// </summary>
	private Vector2 _lastLadderInputCheck;

	/// <summary>
	/// The _climbing ladder.
	/// </summary>
	private LadderRB _climbingLadder;

	/// <summary>
	/// The _prev depth before ladder.
	/// </summary>
	private float _prevDepthBeforeLadder;

	/// <summary>
	/// The _is on jump pad.
	/// </summary>
	private bool _isOnJumpPad;

	/// <summary>
	/// The _standing jump pad.
	/// </summary>
	private JumpPad _standingJumpPad;

	/// <summary>
	/// The _num conveyors.
	/// </summary>
	private int _numConveyors;

	/// <summary>
	/// The _drown timeout.
	/// </summary>
	private float _drownTimeout;

	/// <summary>
	/// The _drowning frame.
	/// </summary>
	private int _drowningFrame;

	/// <summary>
	/// The _is attacking.
	/// </summary>
	private bool _isAttacking;

	/// <summary>
	/// The _curr chatting N.
	/// </summary>
	private Actor _currChattingActor;

	/// <summary>
	/// The _is talking with N.
	/// </summary>
	private bool _isTalkingWithNPC;

	/// <summary>
	/// The _safe enable jump.
	/// </summary>
	private bool _safeEnableJump;

	/// <summary>
	/// The _is on slope.
	/// </summary>
	private bool _isOnSlope;

	/// <summary>
	/// The _current depth.
	/// </summary>
	private float _currentZ;

	/// <summary>
	/// The _has raygun.
	/// </summary>
	private bool _hasRaygun;

	/// <summary>
	/// The _flashing timer.
	/// </summary>
	private TimerManager.Timer _flashingTimer;


	/// <summary>
	/// Awake this instance.
	/// </summary>
	private void Awake()
	{
		_sprite = GetComponentInChildren<UISprite>();

		// A FlashingSprite is added if missing, because damage switches it on and off.
		_flash = _sprite.gameObject.GetComponent<FlashingSprite>();
		if (_flash == null)
		{
			_flash = _sprite.gameObject.AddComponent<FlashingSprite>();
		}

		_sprAnim = GetComponentInChildren<UISpriteAnimation>();
		_health = GetComponent<Health>();
		// The point count starts from the saved planet points, so the extra-life check in
		// OnMessage counts from there.
		_planetPoints = Rennomex.GetInstance().MyGameData.SavedPlanetPoints().Count;

		_notes = new List<Note.NoteType>();
		_raycastController = GetComponent<RaycastCharacterController>();
		_characterInput = GetComponent<RaycastCharacterInput>();
	}

	/// <summary>
	/// Start this instance.
	/// </summary>
	private void Start()
	{
		Rennomex.GetInstance();

		if (_raycastController != null)
		{
			_raycastController.CharacterAnimationEvent += _CharacterAnimationEvent;
		}
		_lastLadderInputCheck = Vector2.zero;

		_flash.enabled = false;

		_flashingTimer = null;

		_OnIdleAnim();

		MessageSubscription.GetInstance().Subscribe(GameState.OnGameExit, this);
		MessageSubscription.GetInstance().Subscribe(PauseScreen.OnPaused, this);
	}

	
	/// <summary>
	/// Raises the trigger enter event.
	/// </summary>
	/// <param name="colliderObject">Collider object.</param>
	protected virtual void OnTriggerEnter(Collider colliderObject)
	{
		Enemy enemy = colliderObject.GetComponent<Enemy>();
		if (enemy != null)
		{
			// Only an enemy whose bounds really overlap the player is stored. OnTriggerStay then
			// deals damage while any stored enemy remains, whichever collider fires the event.
			if (this.collider.bounds.Intersects(colliderObject.bounds))
			{
				_collidingEnemies.Add(colliderObject);
				OnMessage(OnTakeDamage);
			}
		}
	}

	/// <summary>
	/// Raises the trigger stay event.
	/// </summary>
	/// <param name="colliderObject">Collider object.</param>
	protected virtual void OnTriggerStay(Collider colliderObject)
	{
		if (_collidingEnemies.Count > 0)
		{
			OnMessage(OnTakeDamage);
		}
	}

	/// <summary>
	/// Raises the trigger exit event.
	/// </summary>
	/// <param name="colliderObject">Collider object.</param>
	protected virtual void OnTriggerExit(Collider colliderObject)
	{
		if (_collidingEnemies.Contains(colliderObject))
		{
			// Removing the enemy here ends the repeated damage from OnTriggerStay. Revive and
			// SpawnAtLocation also clear the list, since exit events can be missed.
			_collidingEnemies.Remove(colliderObject);
		}
	}

	/// <summary>
	/// _s the on jump anim.
	/// </summary>
	private void _OnJumpAnim()
	{
		attackCollider.enabled = false;
		if (_sprAnim != null)
		{
			_sprAnim.namePrefix = "player_a1_fall";
			_sprite.enabled = true;

			// The fall frame is reset only when not already falling, so the fall animation does
			// not restart every time it is called.
			if (!_sprite.spriteName.Contains("player_a1_fall") && _sprAnim.namePrefix != "guitar_swing")
			{
				_sprAnim.namePrefix = "player_a1_fall";
				_sprite.spriteName = "player_a1_fall_1";
				_sprite.transform.parent.localPosition = Vector3.zero;
				
				_sprite.MakePixelPerfect();
			}
		}
	}

	/// <summary>
	/// _s the on idle anim.
	/// </summary>
	private void _OnIdleAnim()
	{
		attackCollider.enabled = false;
		// While health is 0 the idle animation is skipped, so the death frame stays in place.
		if (_sprAnim.namePrefix != "player_a1_idle" && _health.health > 0)
		{
			TimerManager.GetInstance().CancelTimersWithMessage(OnBlink);

			_sprAnim.namePrefix = "player_a1_idle";
			_sprite.spriteName = "player_a1_idle_1";
			_sprite.transform.parent.localPosition = Vector3.zero;
			_sprite.MakePixelPerfect();
			_sprAnim.loop = false;
			_sprAnim.enabled = false;

			// Idle starts a blink loop. OnBlink replays the idle frames and re-arms itself every
			// blinkRate seconds while idle.
			TimerManager.GetInstance().StartTimer(blinkRate, this, OnBlink);
		}
	}

	/// <summary>
	/// _s the on walking anim.
	/// </summary>
	private void _OnWalkingAnim()
	{
		attackCollider.enabled = false;

		if (_sprAnim.namePrefix != "player_a1_run" && _sprAnim.namePrefix != "guitar_swing")
		{
			TimerManager.GetInstance().CancelTimersWithMessage(OnBlink);

			_sprAnim.loop = true;
			_sprAnim.namePrefix = "player_a1_run";
			_sprite.spriteName = "player_a1_run_1";
			_sprite.transform.parent.localPosition = Vector3.zero;
			_sprite.MakePixelPerfect();
			_sprAnim.enabled = true;
			_sprAnim.ResetToBeginning();
		}
	}

	/// <summary>
	/// _s the on climbing anim.
	/// </summary>
	private void _OnClimbingAnim()
	{
		attackCollider.enabled = false;

		if (_sprAnim.namePrefix != "player_a1_climb")
		{
			_sprAnim.namePrefix = "player_a1_climb";
			_sprite.spriteName = "player_a1_climb_1";
			_sprite.MakePixelPerfect();
			_sprAnim.ResetToBeginning();
			_sprite.flip = UIBasicSprite.Flip.Nothing;

			// The climb sprite is shifted half a unit right, scaled by the parent's x scale; the
			// other animations reset this offset to zero.
			_sprite.transform.parent.localPosition = Vector3.right * 0.5f * _sprite.transform.parent.localScale.x;
		}

		_sprAnim.loop = true;
		_sprAnim.enabled = true;
	}

	/// <summary>
	/// _s the on holding anim.
	/// </summary>
	private void _OnHoldingAnim()
	{
		attackCollider.enabled = false;

		if (_sprAnim.namePrefix != "player_a1_climb")
		{
			_sprAnim.namePrefix = "player_a1_climb";
			_sprite.spriteName = "player_a1_climb_1";
			_sprite.MakePixelPerfect();
			_sprAnim.ResetToBeginning();

			_sprite.transform.parent.localPosition = Vector3.right * 0.5f * _sprite.transform.parent.localScale.x;
		}

		_sprAnim.enabled = false;
	}

	/// <summary>
	/// _s the on attack anim.
	/// </summary>
	private void _OnAttackAnim()
	{
		if (_hasRaygun)
		{
			// The gun version of the current animation is picked from its prefix. A gun animation
			// already playing just restarts, and the shot ends after 0.5 seconds.
			if (_sprAnim.namePrefix.Contains("run"))
			{
				_sprAnim.namePrefix = "run_raygun_";
				_sprAnim.loop = true;
			}
			else if (_sprAnim.namePrefix.Contains("idle"))
			{
				_sprAnim.namePrefix = "stand_raygun_";
				_sprAnim.ResetToBeginning();
				_sprAnim.loop = false;
			}
			else if (_sprite.spriteName.Contains("fall"))
			{
				_sprAnim.namePrefix = "fall_raygun_";
				_sprAnim.ResetToBeginning();
				_sprAnim.loop = false;
			}
			else if (_sprAnim.namePrefix.Contains("gun"))
			{
				_sprAnim.ResetToBeginning();
			}
			_sprite.MakePixelPerfect();
			_sprAnim.enabled = true;
			_sprAnim.framesPerSecond = 10f;
			_sprite.transform.parent.localPosition = Vector3.zero;

			// Cancelling first means repeated shots extend the shot rather than stacking end
			// timers.
			TimerManager.GetInstance().CancelTimersWithMessage(OnDoneShooting);
			TimerManager.GetInstance().StartTimer((1f / 2f), this, OnDoneShooting);
			_ShootRay();
		}
		else if (_sprAnim.namePrefix != "guitar_swing")
		{
			_sprAnim.namePrefix = "guitar_swing";
			_sprite.spriteName = "guitar_swing01";
			_sprite.MakePixelPerfect();
			_sprAnim.enabled = true;
			_sprAnim.loop = false;
			_sprAnim.framesPerSecond = 10f;
			_sprAnim.ResetToBeginning();
			_sprite.transform.parent.localPosition = Vector3.zero;
			TimerManager.GetInstance().StartTimer((1f / 2f), this, OnDoneAttacking);

			_isAttacking = true;
			attackCollider.enabled = true;
		}
	}

	/// <summary>
	/// _s the on land.
	/// </summary>
	private void _OnLand()
	{
		_raycastController.climbing.allowClimbing = true;

		// While a chattable actor is in range, the jump button starts a chat instead, so landing
		// must not re-enable jumping.
		if (_chattableActors.Count == 0)
		{
			_raycastController.jump.canJump = true;
		}

		if (_isClimbingLadder)
		{
			_OnOffLadder();
		}

		if (Application.loadedLevelName != "Mockups")
		{
			AudioManager.GetInstance().PlayClip("player_land");
		}
	}

	/// <summary>
	/// Raises the speak event.
	/// </summary>
	/// <param name="isSpeaking">If set to <c>true</c> is speaking.</param>
	public override void OnSpeak(bool isSpeaking)
	{
		if (!isSpeaking)
		{
			_sprAnim.namePrefix = "player_a1_idle";
			OnMessage(OnBlink);
		}
		else
		{
			TimerManager.GetInstance().CancelTimersWithMessage(OnBlink);
		}
	}

	/// <summary>
	/// Raises the message event.
	/// </summary>
	/// <param name="key">Key.</param>
	/// <param name="data">Data.</param>
	public override void OnMessage(string key, object data = null)
	{
		base.OnMessage(key, data);

		if(key == JumpPath.OnJump)
		{
			_OnJumpAnim();
		}
		else if(key == LadderRB.OnEnterLadderCollider)
		{
			// Ladders and jump pads add and subtract a shared counter for vertical control. Each
			// enter must be matched by one exit, or the counter stays off balance.
			Rennomex.GetInstance().AddVerticalControllerEnabler();
		}
		else if(key == LadderRB.OnExitLadderCollider)
		{
			Rennomex.GetInstance().SubtractVerticalControllerEnabler();
		}
		else if(key == JumpPad.OnEnterJumpPad)
		{
			_isOnJumpPad = true;
			_standingJumpPad = (data as JumpPad);
			Rennomex.GetInstance().AddVerticalControllerEnabler();
		}
		else if(key == JumpPad.OnExitJumpPad || key == JumpPath.OnLanded)
		{
			_isOnJumpPad = false;
			Rennomex.GetInstance().SubtractVerticalControllerEnabler();
			_standingJumpPad = null;

			// Landing after a jump-pad launch hands control back. The jump is cancelled first,
			// then only re-enabled once the jump button is released.
			if(key == JumpPath.OnLanded)
			{
				(_characterInput as SimpleCharacterInput2).EnableInput = true;
				_raycastController.enabled = true;
				_characterInput.CancelJump();
				_raycastController.CancelJump();
				
				SafeEnableJump();
				_currentZ = this.transform.position.z;
				
				// The JumpPath added at launch is removed on landing. _CheckJumpPad stays blocked
				// while one exists.
				Destroy(this.GetComponent<JumpPath>());
			}
		}
		else if(key == JumpPad.OnJumpPadLaunch)
		{
			JumpPath jumpPath = this.gameObject.AddComponent<JumpPath>();
			JumpPad.JumpPadData jpd = (data as JumpPad.JumpPadData);
			jumpPath.actor = this;
			jumpPath.landOnStart = false;
			jumpPath.maxHeight = jpd.maxHeight;
			jumpPath.visitTime = -1f;
			jumpPath.Jump(jpd.destination);
		}
		else if(key == Heart.OnConsumeHeart)
		{
			_health.AddHealth(1);
			MessageSubscription.GetInstance().Dispatch(Health.OnHealthChanged, _health.health);
		}
		else if(key == PlanetPoint.OnConsumePlanetPoint)
		{
			_planetPoints++;
			// Every 100th point gives an extra life. The count starts from the saved points read
			// in Awake, so the total of saved plus collected must reach a multiple of 100.
			if(_planetPoints % 100 == 0)
			{
				AudioManager.GetInstance().PlayClip("1up");
				OnMessage(ExtraLife.OnConsumeLife);
			}
			MessageSubscription.GetInstance().Dispatch(PlanetPoint.OnConsumePlanetPoint, _planetPoints);
		}
		else if(key == PlanetPoint.OnShortCircuit)
		{
			// Overwrites the count with the value sent in the message; data must be a boxed int,
			// or the cast throws.
			_planetPoints = (int)data;
			
			MessageSubscription.GetInstance().Dispatch(PlanetPoint.OnConsumePlanetPoint, _planetPoints);
		}
		else if(key == Note.OnConsumeNote)
		{
			_notes.Add((Note.NoteType)data);
			MessageSubscription.GetInstance().Dispatch(Note.OnConsumeNote, data);
		}
		else if(key == ExtraLife.OnConsumeLife)
		{
			MessageSubscription.GetInstance().Dispatch(ExtraLife.OnConsumeLife, null);
		}
		else if(key == OnTakeDamage && _flashingTimer == null && _health.health > 0)
		{
			if (Application.loadedLevelName == "Mockups")
			{
				return;
			}
			
			if (!isGod)
			{
				// Damage is 1 when no amount is sent, otherwise data must be a boxed int. In god
				// mode the health is untouched but the flash and sound still play.
				_health.TakeDamage(data == null ? 1 : (int)data);
			}

			if (_health.health > 0)
			{
				_flash.enabled = true;
				// Keeping the timer handle is what blocks further damage; OnDoneFlashing clears
				// it.
				_flashingTimer = TimerManager.GetInstance().StartTimer(2f, this, OnDoneFlashing);
				AudioManager.GetInstance().PlayClip("player_damage");
			}
			else
			{
				AudioManager.GetInstance().PlayClip("died");
			}
			
			MessageSubscription.GetInstance().Dispatch(Health.OnHealthChanged, _health.health);
		}
		else if(key == OnDoneFlashing)
		{
			_flash.enabled = false;
			_flashingTimer = null;
		}
		else if(key == OnInstantDeath)
		{
			_OnInstantDeath(data);
		}
		else if(key == Health.OnDeath)
		{
			_Death();
		}
		else if(key == GameState.OnGameExit)
		{
			TimerManager.GetInstance().CancelTimersWithMessage(OnDoneFlashing);

			MessageSubscription.GetInstance().Unsubscribe(GameState.OnGameExit, this);
			MessageSubscription.GetInstance().Unsubscribe(PauseScreen.OnPaused, this);
		}
		else if(key == PauseScreen.OnPaused)
		{
			// Pausing clears the conveyor count: the pause switches off the conveyors' box
			// colliders, and resuming enters and counts them again.
			_numConveyors = 0;
		}
		else if(key == OnBlink)
		{
			TimerManager.GetInstance().CancelTimersWithMessage(OnBlink);

			if (_sprAnim.namePrefix == "player_a1_idle")
			{
				_sprAnim.loop = false;
				_sprAnim.ResetToBeginning();
				TimerManager.GetInstance().StartTimer(blinkRate, this, OnBlink);
			}
		}
		else if(key == OnEnableInput)
		{
			_EnableInput();
		}
		else if(key == Conveyor.OnActivate)
		{
			_numConveyors++;
			(_characterInput as SimpleCharacterInput2).SetInput(Vector2.zero);
			(_characterInput as SimpleCharacterInput2).EnableInput = false;
			_sprAnim.enabled = false;

			// Only the first overlapping conveyor restarts the drowning cycle; a second one raises
			// the count but leaves the running frame alone.
			if (_numConveyors == 1)
			{
				_drownTimeout = 0f;
				_drowningFrame = -1;
				_CheckDrowning();
			}
		}
		else if(key == Conveyor.OnDeactivate)
		{
			// Conveyors are counted, not flagged, so overlapping conveyors give input back only
			// when the last one deactivates. The count stops at zero: a conveyor whose collider
			// stays on through a pause is left once more than it was counted.
			_numConveyors = Mathf.Max(0, _numConveyors - 1);

			if (_numConveyors <= 0)
			{
				(_characterInput as SimpleCharacterInput2).EnableInput = true;	

				Conveyor convey = data as Conveyor;
				if (convey != null && convey.endNode != null)
				{
					_currentZ = convey.endNode.position.z;
				}
			}

			_OnJumpAnim();
		}
		else if(key == RaycastCharacterController.OnSetClimbingLadder)
		{
			_climbingLadder = NGUITools.FindInParents<LadderRB>((data as Platform2DController.Platform).gameObject);
		}
		else if(key == OnEnterChat)
		{
			if (!_chattableActors.Contains(data as Actor))
			{
				_chattableActors.Add(data as Actor);
			}

			_raycastController.jump.canJump = false;
		}
		else if(key == OnExitChat)
		{
			_chattableActors.Remove(data as Actor);

			if (_chattableActors.Count <= 0)
			{
				_raycastController.jump.canJump = true;
			}
		}
		else if(key == OnDoneChattingWithNPC)
		{
			_isTalkingWithNPC = false;
			_currChattingActor = null;
		}
		else if(key == BasicNavigateToPosition2D.OnDone)
		{
			// After walking to a chat point the player turns to face the NPC. With no chat in
			// progress, character input is switched back on.
			if (_currChattingActor != null)
			{
				if (this.transform.position.x < _currChattingActor.transform.position.x)
				{
					_sprite.flip = UIBasicSprite.Flip.Nothing;
				}
				else
				{
					_sprite.flip = UIBasicSprite.Flip.Horizontally;
				}
			}
			else
			{
				_characterInput.enabled = true;
			}
		}
		else if(key == OnDoneAttacking || key == OnDoneShooting)
		{
			_isAttacking = false;
			// Clearing the prefix makes the next idle or walk call switch animation, since both
			// skip when their prefix is already set.
			_sprAnim.namePrefix = string.Empty;
			
			if (_raycastController.IsGrounded())
			{
				if (_characterInput.x == 0)
				{
					_OnIdleAnim();
				}
				else
				{
					_OnWalkingAnim();
				}
			}
			else
			{
				_OnJumpAnim();
			}
		}
	}

	/// <summary>
	/// Gets the index of the current character.
	/// </summary>
	/// <returns>The current character index.</returns>
	public int GetCurrentCharacterIndex()
	{
		Dictionary<string, int> popNames = new Dictionary<string, int>();
		popNames.Add("Josh", 0);
		popNames.Add("Collin", 1);
		popNames.Add("Marc", 2);
		popNames.Add("Andy", 3);

		// The index comes from the object name that ChangeCharacter sets; any other name gives 0.
		if (popNames.ContainsKey(name))
		{
			return popNames[name];
		}
		return 0;
	}

	/// <summary>
	/// Gets the num planet points.
	/// </summary>
	/// <value>The num planet points.</value>
	public int NumCollectedPlanetPoints
	{
		get
		{
			return _planetPoints;
		}
	}

	/// <summary>
	/// Changes the character.
	/// </summary>
	/// <param name="atlasIndex">Atlas index.</param>
	public void ChangeCharacter(int atlasIndex)
	{
		string assetName = "Atlas/PlayerAtlas_";
		CapsuleCollider capsule = GetComponent<CapsuleCollider>();
		switch(atlasIndex)
		{
		case 0:
			name = "Josh";
			capsule.center = new Vector3(0f, 0.15f, 0f);
			capsule.radius = 0.35f;
			capsule.height = 1.15f;
			break;
		case 1:
			name = "Collin";
			capsule.center = new Vector3(0f, 0.11f, 0f);
			capsule.radius = 0.35f;
			capsule.height = 1.1f;
			break;
		case 2:
			name = "Marc";
			capsule.center = new Vector3(0f, 0.11f, 0f);
			capsule.radius = 0.35f;
			capsule.height = 1.1f;
			break;
		case 3:
			name = "Andy";
			capsule.center = new Vector3(0f, 0.15f, 0f);
			capsule.radius = 0.35f;
			capsule.height = 1.15f;
			break;
		}
		// The atlas is loaded by name from Resources. An index outside 0 to 3 keeps the current
		// name and collider but still reloads the atlas.
		assetName += name;
		_sprite.atlas.replacement = Resources.Load<UIAtlas>(assetName);
	}

	/// <summary>
	/// Revive this instance.
	/// </summary>
	public void Revive()
	{
		_collidingEnemies.Clear();
		// Revive adds 3 health to whatever is left and clears stored enemies, so stale contacts do
		// not hurt the player at once.
		_health.AddHealth(3);
		MessageSubscription.GetInstance().Dispatch(Health.OnHealthChanged, _health.health);
		
		(_characterInput as SimpleCharacterInput2).EnableInput = true;
		_raycastController.enabled = true;
		_sprAnim.enabled = true;
		_OnIdleAnim();
	}

	/// <summary>
	/// Enables the input.
	/// </summary>
	/// <param name="flag">If set to <c>true</c>.</param>
	public void EnableInput(bool flag = true)
	{
		(_characterInput as SimpleCharacterInput2).EnableInput = flag;
	}

	/// <summary>
	/// Stops the moving.
	/// </summary>
	public void StopMoving()
	{
		(_characterInput as SimpleCharacterInput2).SetInput(Vector2.zero);
	}

	/// <summary>
	/// Spawns at location.
	/// </summary>
	/// <param name="spawn">Spawn.</param>
	public void SpawnAtLocation(PlayerSpawn spawn)
	{
		transform.position = spawn.transform.position;
		_currentZ = this.transform.position.z;

		_collidingEnemies.Clear();
		
		if (spawn.snapToGround)
		{
			_SnapToGround();
		}
		else
		{
			_OnJumpAnim();
		}
		
		(_characterInput as SimpleCharacterInput2).SetInput(Vector2.zero);
		_raycastController.Velocity = Vector2.zero;

		// Velocity, input and last position are reset after teleporting, so the controller does
		// not read the jump as movement.
		_raycastController.ResetLastPosition();

		// Spawning on a ladder grabs it straight away.
		Ladder ladder = _raycastController.GrabLadder();
		_OnClimbLadder(ladder);
	}

	/// <summary>
	/// Gets a value indicating whether this instance is on conveyor.
	/// </summary>
	/// <value><c>true</c> if this instance is on conveyor; otherwise, <c>false</c>.</value>
	public bool IsOnConveyor
	{
		get
		{
			return _numConveyors > 0;
		}
	}

	/// <summary>
	/// Safes the enable jump.
	/// </summary>
	public void SafeEnableJump()
	{
		_safeEnableJump = true;
	}

	/// <summary>
	/// Pickups the gun.
	/// </summary>
	public void PickupGun()
	{
		_hasRaygun = true;
	}

	/// <summary>
	/// Update this instance.
	/// </summary>
	private void Update()
	{
		_CheckIfStoppedTryingToClimb();
		_CheckDirection();
		_CheckJumpPad();
		_CheckDrowning();
		_CheckSlope();
		_CheckChatWithNPC();
		_CheckSafeEnableJump();
		_CheckAttack();
	}

	/// <summary>
	/// Raises the enable event.
	/// </summary>
	private void OnEnable()
	{
		if (_characterInput != null)
		{
			if (_characterInput as SimpleCharacterInput2 != null)
			{
				(_characterInput as SimpleCharacterInput2).SetInput(Vector2.zero);
			}
			else if (_characterInput as BaseRaycastController != null)
			{
				(_characterInput as BaseRaycastController).SetInput(Vector2.zero);
			}
			_raycastController.Velocity = Vector2.zero;
		}
	}

	/// <summary>
	/// _s the character animation event.
	/// </summary>
	/// <param name="state">State.</param>
	/// <param name="previousState">Previous state.</param>
	private void _CharacterAnimationEvent(CharacterState state, CharacterState previousState)
	{
		// Once the dead sprite is showing, with its animation stopped, controller state changes
		// are ignored so the corpse frame is not replaced.
		if (!_sprAnim.enabled && _sprite.spriteName == "player_a1_dead")
		{
			Debug.LogWarning("CAUGHT");
			return;
		}
		switch(state)
		{
		case CharacterState.AIRBORNE:
		case CharacterState.JUMPING:
			_OnJumpAnim();
			if (_isClimbingLadder)
			{
				_OnOffLadder();
			}
			break;
		case CharacterState.IDLE:
			_OnIdleAnim();
			if (previousState == CharacterState.AIRBORNE)
			{
				_OnLand();
			}
			
			if (_isClimbingLadder)
			{
				_OnOffLadder();
			}
			break;
		case CharacterState.WALKING:
		case CharacterState.RUNNING:
			_OnWalkingAnim();
			if (previousState == CharacterState.AIRBORNE)
			{
				_OnLand();
			}
			break;
		case CharacterState.CLIMBING:
			_OnClimbingAnim();
			// The ladder is grabbed only on entering climb or hold from some other state. Moving
			// between climbing and holding keeps the current ladder.
			if (previousState != CharacterState.CLIMBING && previousState != CharacterState.HOLDING)
			{
				_OnClimbLadder(_raycastController.MyParent as Ladder);
			}
			break;
		case CharacterState.HOLDING:
			_OnHoldingAnim();
			if (previousState != CharacterState.CLIMBING && previousState != CharacterState.HOLDING)
			{
				_OnClimbLadder(_raycastController.MyParent as Ladder);
			}
			break;
		}
	}

	/// <summary>
	/// _s the check direction.
	/// </summary>
	private void _CheckDirection()
	{
		// While climbing, the facing is left alone. The melee collider is placed 0.8 units toward
		// the facing side.
		if (!_isClimbingLadder && _sprite != null)
		{
			if (_raycastController != null)
			{
				if (_sprite != null)
				{
					int direction = _raycastController.CurrentDirection;
					if (direction != 0)
					{
						_sprite.flip = direction < 0 ? UIBasicSprite.Flip.Horizontally : UIBasicSprite.Flip.Nothing;
						_sprite.MakePixelPerfect();
						attackCollider.center = Vector3.right * 0.8f * (_sprite.flip == UIBasicSprite.Flip.Horizontally ? -1f : 1f);
					}
				}
			}
		}
	}

	/// <summary>
	/// _s the check jump pad.
	/// </summary>
	private void _CheckJumpPad()
	{
		// Launching needs the jump button plus the stick past 0.5 up or down, and only toward an
		// end node that exists. Input and physics stay off until JumpPath reports OnLanded.
		if(_isOnJumpPad && GetComponent<JumpPath>() == null && _raycastController.enabled)
		{
			float v = Rennomex.GetInstance().JoypadVertical;
			bool jump = Rennomex.GetInstance().JumpButtonDown;
			if(jump)
			{
				if((v > 0.5f && _standingJumpPad.endNodeUp != null) || 
				   (v < -0.5f && _standingJumpPad.endNodeDown != null))
				{
					(_characterInput as SimpleCharacterInput2).EnableInput = false;
					_raycastController.enabled = false;
					
					_standingJumpPad.Launch(v > 0 ? JumpPad.JumpDirection.Up : JumpPad.JumpDirection.Down, this, transform);
				}
			}
		}
	}

	/// <summary>
	/// _s the check if stopped trying to climb.
	/// </summary>
	private void _CheckIfStoppedTryingToClimb()
	{
		if (_characterInput != null && _characterInput.y == 0)
		{
			_raycastController.climbing.allowClimbing = true;
		}
	}

	/// <summary>
	/// _s the check drowning.
	/// </summary>
	private void _CheckDrowning()
	{
		// Runs every Update while on at least one conveyor, and once straight away from
		// Conveyor.OnActivate so the first frame shows without waiting.
		if(_numConveyors > 0)
		{
			_drownTimeout -= Time.deltaTime;
			if(_drownTimeout <= 0f)
			{
				// Adds to the timer rather than resetting it, so a long frame does not lose time;
				// each drowning frame lasts 0.15 seconds, about 6.7 frames per second.
				_drownTimeout += 0.15f;
				// Advances one frame through a four-step cycle, 0 to 3; starting from -1 the first
				// frame is 0. The "+ 4" keeps the result non-negative before the modulo.
				_drowningFrame = (_drowningFrame + 1 + 4) % 4;
				switch(_drowningFrame)
				{
				case 0:
					_sprite.flip = UIBasicSprite.Flip.Nothing;
					_sprite.spriteName = "player_a1_idle_2";
					break;
				case 1:
					_sprite.flip = UIBasicSprite.Flip.Nothing;
					_sprite.spriteName = "player_a1_fall_1";
					break;
				case 2:
					_sprite.flip = UIBasicSprite.Flip.Horizontally;
					_sprite.spriteName = "player_a1_idle_2";
					break;
				case 3:
					_sprite.flip = UIBasicSprite.Flip.Horizontally;
					_sprite.spriteName = "player_a1_fall_1";
					break;
				}
				_sprite.MakePixelPerfect();
			}
		}
	}

	/// <summary>
	/// _s the check slope.
	/// </summary>
	private void _CheckSlope()
	{
		Vector3 euler = transform.eulerAngles;
		if(!_isOnSlope)
		{
			//determine if we're even on a slope
			
			float contextualAngle = 0f;
			// eulerAngles.z lies in 0 to 360; this folds it into 0 to 180 so a tilt either way is
			// measured the same. For example 350 becomes 10 and 15 stays 15.
			if(euler.z > 180f)
			{
				contextualAngle = 360f - euler.z;
			}
			else
			{
				contextualAngle = euler.z;
			}

			// Tilts above 10 degrees count as a slope. Speed and animation rate are multiplied by
			// 2.5 here and divided by 2.5 when the slope ends, so the two branches must stay
			// paired or the speeds drift.
			if(Mathf.Abs(contextualAngle) > 10f)
			{
				//we are on a slope, so start building up momentum
				_raycastController.movement.runSpeed *= 2.5f;

				// we also want to change the animation speed to make it go faster a bit
				_sprAnim.framesPerSecond *= 2.5f;

				_isOnSlope = true;
				(_characterInput as SimpleCharacterInput2).EnableInput = false;
				
				// A z angle between 0 and 180 pushes the player left, any other angle pushes
				// right, and the input is locked while on the slope.
				if(euler.z > 0f && euler.z < 180f)
				{
					(_characterInput as SimpleCharacterInput2).SetInput(-Vector2.right);
				}
				else
				{
					(_characterInput as SimpleCharacterInput2).SetInput(Vector2.right);
				}
			}
		}
		else
		{
			// The slope ends when z is within 0.001 of zero, or of 360 (the same angle, reached
			// from below).
			if(Misc.FloatEquals(euler.z, 0f, 0.001f) || Misc.FloatEquals(euler.z, 360f, 0.001f))
			{
				//we've reached the top of the slope
				_raycastController.movement.runSpeed /= 2.5f;
				
				// restore the normal animation speed
				_sprAnim.framesPerSecond /= 2.5f;

				_isOnSlope = false;

				// Input comes back 0.1 seconds after leaving the slope, through OnEnableInput, not
				// at once.
				TimerManager.GetInstance().StartTimer(0.1f, this, OnEnableInput);
			}
		}
	}

	/// <summary>
	/// _s the check chat with N.
	/// </summary>
	private void _CheckChatWithNPC()
	{
		if (_characterInput.enabled && _chattableActors.Count > 0 && !_isTalkingWithNPC)
		{
			// Chat shares the jump button. The closest actor is chosen, and the player walks to
			// its nearest chat point after a 0.5 second delay.
			if (Rennomex.GetInstance().JumpButtonDown)
			{
				_isTalkingWithNPC = true;
				_currChattingActor = _FindClosestChattableNPC();
				_currChattingActor.OnMessage(OnChatWithNPC);
				ChattableNPC chatNPC = _currChattingActor.GetComponent<ChattableNPC>();
				// The NPC is assumed to have a ChattableNPC component. With no chat points the
				// player stays where it is.
				if (chatNPC.chatPoints.Length > 0)
				{
					BasicNavigateToPosition2D nav = gameObject.AddComponent<BasicNavigateToPosition2D>();
					float dist = float.MaxValue;
					foreach (Transform t in chatNPC.chatPoints)
					{
						float mag = (t.transform.position - transform.position).sqrMagnitude;
						if (mag < dist)
						{
							dist = mag;
							nav.target = t;
						}
					}
					nav.actor = this;
					nav.input = _characterInput as SimpleCharacterInput2;
					nav.characterController = _raycastController;
					nav.delay = 0.5f;
				}
			}
		}
	}

	/// <summary>
	/// _s the check safe enable jump.
	/// </summary>
	private void _CheckSafeEnableJump()
	{
		if(_safeEnableJump)
		{
			// Jumping is re-enabled only once the button is released, so a press held from before
			// cannot jump at once.
			if(!Rennomex.GetInstance().JumpButton)
			{
				_safeEnableJump = false;
				_raycastController.jump.canJump = true;
			}
		}
	}

	/// <summary>
	/// _s the check attack.
	/// </summary>
	private void _CheckAttack()
	{
		if (Input.GetKeyDown(KeyCode.RightControl))
		{
			Attack();
		}
	}

	/// <summary>
	/// Attack this instance.
	/// </summary>
	public void Attack()
	{
		if (!_isAttacking && _raycastController.enabled)
		{
			_OnAttackAnim();
		}
	}

	/// <summary>
	/// _s the enable input.
	/// </summary>
	private void _EnableInput()
	{
		(_characterInput as SimpleCharacterInput2).EnableInput = true;
	}

	/// <summary>
	/// _s the snap to ground.
	/// </summary>
	private void _SnapToGround()
	{
		_raycastController.SnapToGround();
		_OnIdleAnim();
	}

	/// <summary>
	/// _s the on climb ladder.
	/// </summary>
	/// <param name="ladder">Ladder.</param>
	private void _OnClimbLadder(Ladder ladder)
	{
		// With neither a new ladder nor a stored one there is no depth to snap to, so nothing
		// changes.
		if (ladder == null && _climbingLadder == null)
		{
			return;
		}
		
		_isClimbingLadder = true;
		_raycastController.jump.canJump = true;
		if (ladder != null)
		{
			_climbingLadder = NGUITools.FindInParents<LadderRB>(ladder.gameObject);
		}

		Vector3 pos = transform.position;
		_prevDepthBeforeLadder = transform.position.z;
		transform.position = pos;
		// The player is tweened in depth to snapZDistance in front of the ladder; _OnOffLadder
		// tweens back to _currentZ.
		pos.z = _climbingLadder.transform.position.z - _climbingLadder.snapZDistance;
		
		TweenPositionAxis.Begin(this.gameObject, _climbingLadder.timeToZSnap, pos.z, TweenPositionAxis.Axis.Z);
	}

	/// <summary>
	/// _s the on off ladder.
	/// </summary>
	private void _OnOffLadder()
	{
		if(_isClimbingLadder)
		{
			// Returns to the depth recorded at spawn, at jump-pad landing or at the end of a
			// conveyor, not to _prevDepthBeforeLadder.
			TweenPositionAxis.Begin(this.gameObject, _climbingLadder.timeToZSnap, _currentZ, TweenPositionAxis.Axis.Z);
			_raycastController.characterInput.CancelJump();
			_raycastController.CancelJump();

			_climbingLadder = null;
			
			// If jump is still held when leaving a ladder, climbing is blocked until the vertical
			// input is released or the player lands, so the player does not grab the ladder again
			// at once.
			if(Rennomex.GetInstance().JumpButton)
			{
				_raycastController.climbing.allowClimbing = false;
			}
		}
		_isClimbingLadder = false;
	}

	/// <summary>
	/// _s the on instant death.
	/// </summary>
	/// <param name="data">Data.</param>
	private void _OnInstantDeath(object data)
	{
		if (_health.health > 0)
		{
			// Setting health directly skips Health's own death path, so the death message, sounds
			// and UI updates are all sent here.
			_health.health = 0;
			
			(_characterInput as SimpleCharacterInput2).SetInput(Vector2.zero);
			(_characterInput as SimpleCharacterInput2).EnableInput = false;
			
			AudioManager.GetInstance().PlayClip("died");
			
			MessageSubscription.GetInstance().Dispatch(OnDeath, null);
			MessageSubscription.GetInstance().Dispatch(CameraVisitor.OnStopVisiting, null);
			MessageSubscription.GetInstance().Dispatch(Health.OnHealthChanged, _health.health);
			TimerManager.GetInstance().CancelTimersWithMessage(OnBlink);
		}
	}

	/// <summary>
	/// _s the death.
	/// </summary>
	private void _Death()
	{
		(_characterInput as SimpleCharacterInput2).SetInput(Vector2.zero);
		(_characterInput as SimpleCharacterInput2).EnableInput = false;
		(_characterInput as SimpleCharacterInput2).CancelJump();
		_raycastController.CancelJump();
		_sprAnim.enabled = false;
		_sprite.spriteName = "player_a1_dead";
		_sprite.MakePixelPerfect();

		MessageSubscription.GetInstance().Dispatch(OnDeath, null);
		TimerManager.GetInstance().CancelTimersWithMessage(OnBlink);
	}

	/// <summary>
	/// _s the find closest chattable N.
	/// </summary>
	/// <returns>The find closest chattable N.</returns>
	private Actor _FindClosestChattableNPC()
	{
		Actor closest = null;
		float dist = float.MaxValue;
		foreach (Actor a in _chattableActors)
		{
			float mag = (this.transform.position - a.transform.position).sqrMagnitude;
			if (mag < dist)
			{
				dist = mag;
				closest = a;
			}
		}
		return closest;
	}

	/// <summary>
	/// _s the shoot ray.
	/// </summary>
	private void _ShootRay()
	{
		float facing = 0f;
		if (_sprite.flip == UIBasicSprite.Flip.Nothing)
		{
			facing = 1f;
		}
		else
		{
			facing = -1f;
		}

		// The ray starts 0.3 units up and 1 unit ahead in local space, on the side the sprite
		// faces.
		Vector3 point = transform.TransformPoint(Vector3.up * 0.3f + Vector3.right * 1f * facing);

		RaygunRay.ShootRay(point, facing);
	}
}
