/*
 * Drives a kite enemy tied to a physics rope. A stack of states (lift, linger, swoop, dive,
 * landing) steers it, while Update moves it by its own velocity with drag, a height spring and
 * sideways tugs. When the tether stretches past its target length, the physics rope is deleted and
 * a stretched sprite is drawn between the rope ends instead. Hits from power lines damage the
 * kite, drop it under gravity and lay it on the ground, where it is dragged toward Nate. State and
 * timer messages arrive through OnMessage, and Observer must be set because it is told of attacks,
 * hits and landings without a null check.
 */
using UnityEngine;
using Engine.Messaging;
using Engine.StateMachine;
using Engine.Utility;
using Engine.Audio;

[RequireComponent(typeof(Health))]
public class NatesKite : Enemy {

	/// <summary>
	/// Message keys sent back to this object through TimerManager: OnResetRope regenerates the
	/// physics rope, OnResetShockRope regenerates the shock rope, and OnFall drops the kite.
	/// </summary>
	public static string OnResetRope = "NatesKite.OnResetRope";
	public static string OnResetShockRope = "NatesKite.OnResetShockRope";
	public static string OnFall = "NatesKite.OnFall";
	
	public UISprite sprite;
	public UISprite hitSprite;
	public bool flyOnStart = true;
	public float maxHeight = 10.0f;
	public float maxLingerDistance = 10.0f;
	public float riseVelocity = 0.2f;
	public float kickVelocity = 1.0f;
	public float drag = 5.0f;
	public UltimateRope rope;
	public UltimateRope ropeShock;
	public UISprite ropeSprite;
	
	private bool _isFlying = false;
	private bool _isLayingDown = false;
	
	private IMessageReceiver _observer;
	private Nate _nate;
	private Health _health;
	private StateMachine _stateMachine = new StateMachine();
	/// <summary>
	/// Last rope node; its fLength is set by _SetRopeLength and compared with the end distance
	/// while the kite lies down.
	/// </summary>
	private UltimateRope.RopeNode _node;
	private UISpriteAnimation _sprAnim;
	private Transform _ropeStart;
	private Transform _ropeEnd;
	/// <summary>
	/// Spawn position; Reset returns here, and the height spring aims at _origin.y + maxHeight.
	/// </summary>
	private Vector3 _origin;
	private Vector3 _groundOrigin;
	/// <summary>
	/// False during the lift, so _Tug only kicks sideways; _GoToLingerState turns it back on.
	/// </summary>
	private bool _canTugDown = true;
	private Vector3 _velocity = Vector3.zero;
	private float _targetRopeLen;
	/// <summary>
	/// Pending rope-regenerate timer; non-null means a regenerate is already scheduled.
	/// </summary>
	private TimerManager.Timer _resetRopeTimer;
	
	protected override void Awake() {
		
		base.Awake();
		
		if (ropeSprite != null) {
			ropeSprite.enabled = false;
		}
		
		_health = GetComponent<Health>();
		_sprAnim = sprite.GetComponent<UISpriteAnimation>();
		
		if (hitSprite != null) {
			hitSprite.enabled = false;
		}
		
		if (rigidbody != null) {
			rigidbody.useGravity = false;
		}
		
		_origin = transform.position;
		
		if (collider != null) {
			collider.enabled = true;
		}
		
		_ropeStart = rope.RopeStart.transform;
		_node = rope.RopeNodes[rope.RopeNodes.Count - 1];
		_ropeEnd = _node.goNode.transform;
		
		// Target tether length is the diagonal of maxHeight by maxLingerDistance; with both at 10
		// it is sqrt(200), about 14.14.
		_targetRopeLen = Mathf.Sqrt(((maxHeight * maxHeight) + (maxLingerDistance * maxLingerDistance)));
		
		float distance = _GetDistanceBetweenRopeEndTransforms();
				
		// A rope whose ends already start farther apart than the target is destroyed and rope set
		// to null, so later rope calls check for null.
		if (distance < _targetRopeLen) {
			rope.gameObject.SetActive(true);
			_SetRopeLength(_GetDistanceBetweenRopeEndTransforms());	
		}
		else {
			Destroy(rope.gameObject);
			rope = null;
		}
	}
	
	// init
	protected override void Start() {
		base.Start();
		
		if (ropeShock != null) {
			ropeShock.DeleteRope();
		}
		
		_isFlying = flyOnStart;
		
		if (flyOnStart) {
			// Starting in the air skips the lift state and goes straight to lingering.
			_GoToLingerState();		
		}
		else {
			_SnapToGround();
			_groundOrigin = transform.position;
		}
	}
	
	private void Update() {
		
		_stateMachine.Process();
		
		if (_isFlying) {
					
			// Velocity is in units per second, so the step is velocity times frame time.
			Vector3 finalVelocity = _velocity * Time.deltaTime;
			transform.Translate(finalVelocity, Space.World);
			
			//Spring drag
			if (drag <= 0) {
				// The clamp keeps the decay below from dividing by zero.
				drag = 0.01F;
			}
			
			// Each frame velocity loses dt/drag of itself; with drag 5 and a 0.02 s frame it keeps
			// 99.6%.
			_velocity -= _velocity * (1.0f / drag) * Time.deltaTime;
			
			// NaN components are reset to zero so they do not carry into later frames and the
			// transform.
			for (int i = 0; i < 3; ++i) {
				if (float.IsNaN(_velocity[i])) {
					_velocity[i] = 0.0f;
				}
			}

            //Handle upward movement
			if (_origin.y + maxHeight - _ropeEnd.position.y < 0) {
				_velocity.y -= riseVelocity; 
			}
			else {
				_velocity.y += riseVelocity;
			}
			
			// More than 2 units above the target, upward speed is cut to zero; with origin.y 0 and
			// maxHeight 10 this applies once the rope end passes 12.
			if (_origin.y + maxHeight - _ropeEnd.position.y < -2.0f && _velocity.y > 0) {
				_velocity.y = 0.0f;
			}
			
			Vector3 diff = (_ropeEnd.position - _ropeStart.position);
			
			// Drifting more than maxLingerDistance sideways from the rope start tugs the kite back
			// every frame it stays out.
			if (Mathf.Abs(diff.x) > maxLingerDistance) {
				_Tug();	
			}
			
			// When Nate runs right and is right of a kite moving left, the kite is kicked right to
			// follow; the next block mirrors this for running left. nate must be set before the
			// kite flies.
			if (nate.IsRunningToTheRight() && _velocity.x < 0) {
				if (nate.transform.position.x > transform.position.x) {
					_velocity.x += kickVelocity;
				}
			}
			
			if (!nate.IsRunningToTheRight() && _velocity.x > 0) {
				if (nate.transform.position.x < transform.position.x) {
					_velocity.x -= kickVelocity;
				}
			}
		}
		
		if (!_isLayingDown) {
			//Handle rope positioning and scaling
			float d = _GetDistanceBetweenRopeEndTransforms();
			
			// Within the target length the physics rope is used; hiding the sprite restores the
			// rope length to the target and schedules a regenerate.
			if (d < _targetRopeLen) {
				
				if (ropeSprite.enabled) {
					ropeSprite.enabled = false;
					_SetRopeLength(_targetRopeLen);
				}
			}
			else {
				// Past the target length the physics rope is deleted once, when the sprite is
				// switched on, and the straight sprite is drawn instead.
				if (!ropeSprite.enabled) {
					if (rope != null) {
						rope.DeleteRope();
					}
					
					ropeSprite.enabled = true;
				}
			}
			
			if (ropeSprite.enabled) {
				
				Vector3 midpoint = _GetRopeMidPoint();
				ropeSprite.transform.parent.position = midpoint;
			
				// Angle of the rope in radians; Mathf.Rad2Deg converts to degrees, and the 90 offset
				// turns the sprite's vertical axis onto the rope.
				float z = Mathf.Atan2(_ropeEnd.transform.position.y - _ropeStart.transform.position.y, _ropeEnd.transform.position.x - _ropeStart.transform.position.x);
				ropeSprite.transform.parent.rotation = Quaternion.Euler(0.0f, 0.0f, 90.0f + Mathf.Rad2Deg * z);
				
				// Local Y scale equals the end distance, so the sprite spans both ends; X stays
				// 0.05.
				ropeSprite.transform.localScale = new Vector3(0.05f, d, 1.0f);
			}
		}
		else {
			
			// Lay on the ground
			float d = _GetDistanceBetweenRopeEndTransforms();
			
			// Negative when the rope ends are farther apart than the last node's length, e.g.
			// fLength 8 and distance 10 give -2; only then is the sprite shown and the kite
			// dragged.
			float dist = (_node.fLength - d);
			if (dist < 0) {
				
				// The first such frame deletes the rope and shows the sprite; later frames place
				// and orient it.
				if (!ropeSprite.enabled) {
					if (rope != null) {
						rope.DeleteRope();
					}
					ropeSprite.enabled = true;
				}
				else {
					Vector3 midpoint = _GetRopeMidPoint();
					ropeSprite.transform.parent.position = midpoint;
				
					// The added yaw from the X-Z offset lets the sprite follow a rope that runs
					// across the ground as well as upward.
					float y = Mathf.Atan2(_ropeEnd.transform.position.z - _ropeStart.transform.position.z, _ropeEnd.transform.position.x - _ropeStart.transform.position.x);
					float z = Mathf.Atan2(_ropeEnd.transform.position.y - _ropeStart.transform.position.y, _ropeEnd.transform.position.x - _ropeStart.transform.position.x);
					ropeSprite.transform.parent.rotation = Quaternion.Euler(0.0f, -(Mathf.Rad2Deg * y), 90.0f + Mathf.Rad2Deg * z);
					
					ropeSprite.transform.localScale = new Vector3(0.05f, d, 1.0f);
				}
				
				Vector3 push = (nate.transform.position - transform.position);
				// Flattening Y keeps the drag along the ground toward Nate.
				push.y = 0;
				push.Normalize();
				// The step grows with the overshoot: dist -2 gives 0.1 units, but never less than
				// kickVelocity times frame time, e.g. 0.016 at 60 fps with kickVelocity 1.
				float move = -dist * 0.05f;
				if ((Time.deltaTime * kickVelocity) > move) {
					move = Time.deltaTime * kickVelocity;
				}
				transform.position = transform.position + (push * move);
			}
		}
	}
	
	protected override void OnTriggerEnter(Collider other)  {
		
		base.OnTriggerEnter(other);
		
		// Touching an object whose name contains "Kite" reverses horizontal velocity and passes
		// Nate.OnHitWall to the top state.
		if (other.name.Contains("Kite")) {
			_velocity.x *= -1.0f;
			_stateMachine.DistributeMessageToTopState(Nate.OnHitWall, other);
		}
	}
	
	///
	/// Message handling
	///
	public override void OnMessage(string message, object data) {
		
		base.OnMessage(message, data);
		
		if (message == OnResetRope) {
			// A null payload becomes 0, which _ResetRope treats as keep the current length.
			_ResetRope(data == null ? 0 : (float)data);
		}
		else if (message == OnResetShockRope) {
			bool hasDynamicSegmentNodes = ropeShock.HasDynamicSegmentNodes();
			ropeShock.Regenerate(hasDynamicSegmentNodes);
		}
		else if (message == NatesKiteLiftState.OnDone) {
			_GoToLingerState();
		}
		else if (message == PowerLines.OnHitPowerLines) {
			_OnHit();
		}
		else if (message == OnFall) {
			// A null payload means notify is true, giving the animated fall.
			_FallToGround(data == null ? true : (bool) data);
		}
		else if (message == NotifyWhenLandedState.OnLanded) {
			_OnLanded();
		}
		else if (message == NatesKiteSwoopState.OnDone) {
			// A finished attack state is popped, leaving the state below it on top, and the
			// observer is told.
			_velocity = Vector2.zero;
			_stateMachine.Pop();
			_observer.OnMessage(message, null);
		}
		else if (message == NatesKiteDiveState.OnDone) {
			_velocity = Vector2.zero;
			_stateMachine.Pop();
			_observer.OnMessage(message, null);
		}
		else if (message == NatesKiteDiveState.OnDiveAtPlayer) {
			_observer.OnMessage(message, null);
		}
	}
	
	public override void Reset() {
		
		base.Reset();
		
		_stateMachine.PopAll();
		
		// Pending attack and fall timers are cancelled so they cannot restart an attack or drop the
		// kite after the reset.
		TimerManager.GetInstance().CancelTimersWithMessage(NatesKiteSwoopState.OnSwoopAtPlayer);
		TimerManager.GetInstance().CancelTimersWithMessage(NatesKiteDiveState.OnDiveAtPlayer);
		TimerManager.GetInstance().CancelTimersWithMessage(NateBattleState.OnSwoopKite);
		TimerManager.GetInstance().CancelTimersWithMessage(OnFall);
		
		Destroy(GetComponent<TweenRotation>());
		Destroy(GetComponent<TweenPositionAxis>());
		
		if (_health != null) {
			_health.health = _health.maxHealth;	
		}
		
		transform.position = _origin;
		_velocity = Vector2.zero;
		
		// Grounded kites lie down again; flying ones regenerate the rope 0.01 s later.
		if (!flyOnStart) {
			_SnapToGround();
		}
		else {
			TimerManager.GetInstance().StartTimer(0.01f, this, OnResetRope);
		}
	}

	/// 
	/// Public properties
	/// 
	public IMessageReceiver Observer {
		get {
			return _observer;
		}
		set {
			_observer = value;
		}
	}
	
	public Nate nate {
		get {
			return _nate;
		}
		set {
			_nate = value;
		}
	}
	
	public Player player {
		get {
			return _FindPlayer();
		}
	}
	
	public bool IsFlying {
		get {
			return _isFlying;
		}
		set {
			_isFlying = value;
		}
	}
	
	
	public Vector3 GroundOrigin {
		get {
			return _groundOrigin;
		}
	}
	
	/// 
	/// Public methods
	/// 
	public void Fly() {
		
		// Calls while already flying are ignored; tug-down stays off until the lift state sends
		// OnDone.
		if (!_isFlying) {
			collider.enabled = true;
			_FlyingAnim();
			_stateMachine.Push(new NatesKiteLiftState(this, this));
			_canTugDown = false;
			_isFlying = true;
		}
	}
	
	public void SwoopAttack() {
		
		// Attack states are pushed over the current state and popped again when they send OnDone.
		_stateMachine.Push(new NatesKiteSwoopState(this, _nate, _FindPlayer(), this));		
	}
	
	public void DiveAttack() {
	
		_stateMachine.Push(new NatesKiteDiveState(this, _nate, _FindPlayer(), this));
	}
	
	public void SnapToGround() {
		_SnapToGround();
	}
	
	public bool IsReadyToSwoop() {
		State state = _stateMachine.Peek();
		// True only while the linger state is on top, so not during a lift, an attack or a fall.
		return (state != null && state is NatesKiteLingerState);
	}
	
	public bool ReachedDestinationHeight() {
		// Measured from the rope start, not _origin: true once the rope end is at or above
		// ropeStart.y + maxHeight.
		return ((_ropeStart.position.y + maxHeight - _ropeEnd.position.y) <= 0.0f);
	}
	
	/// 
	/// Private methods
	///
	
	private void _GoToLingerState() {
		_isLayingDown = false;		
		// The lift is over, so drifting too far tugs the kite down again.
		_canTugDown = true;
		// Pops the top state first so the finished lift state is replaced, not stacked under.
		_stateMachine.Pop();
		_stateMachine.Push(new NatesKiteLingerState(this, this));
	}
	
	private void _ResetRope(float length) {
		
		// Cancelling and clearing the handle lets _SetRopeLength schedule the next regenerate.
		if (_resetRopeTimer != null) {
			_resetRopeTimer.Cancel();
		}
		
		_resetRopeTimer = null;
		
		if (rope != null) {
			bool hasDynamicSegmentNodes = rope.HasDynamicSegmentNodes();
			
			// A length of 0 keeps the node's current length.
			if (length != 0) {
				_node.fLength = length;
			}
				
			// Regenerate keeps the rope's current dynamic-segment setting.
			rope.Regenerate(hasDynamicSegmentNodes);
		}
	}
	
	private void _Tug() {
		
		// Kick back
		float sign = _ropeStart.position.x - _ropeEnd.position.x;
		sign /= Mathf.Abs(sign);
		_velocity += Vector3.right * sign * kickVelocity;
		
		// Pull down
		if (_canTugDown) {
			_velocity += Vector3.down * riseVelocity * 0.5f;
		}
	}

	private void _SnapToGround() {
		_isFlying = false;
		_isLayingDown = true;
		
		_sprAnim.ResetToBeginning();
		_sprAnim.enabled = false;
		
		RaycastHit raycastHit;
		
		// Casts straight down; with no hit, position and rotation stay, but the kite still counts
		// as lying down.
		if (Physics.Raycast(new Ray(transform.position, Vector3.down), out raycastHit)) {
			// Moves the kite to 0.03 units above the hit point.
			transform.position = transform.position + (Vector3.down * (raycastHit.distance - 0.03f));
			Vector3 euler = transform.eulerAngles;
			euler.x = 89.9f;
			transform.eulerAngles = euler;
		}
		
		// Five units of slack beyond the current end distance; the lying-down drag in Update
		// starts only once the ends move farther apart than that.
		_SetRopeLength(_GetDistanceBetweenRopeEndTransforms() + 5);
	}
	
	private void _SetRopeLength(float length) {
		
		// The length is written at once and the rope regenerated 0.05 s later; while that timer is
		// pending, further calls only change the length.
		_node.fLength = length;
		
		if (_resetRopeTimer == null) {
			_resetRopeTimer = TimerManager.GetInstance().StartTimer(0.05f, this, OnResetRope);
		}
	}
	
	private void _OnHit() {
		
		// Pops all but one state, and the Pop below removes the last, leaving the machine empty if
		// it held any state.
		while (_stateMachine.NumState > 1) {
			_stateMachine.Pop();
		}
		
		Sparks.PlaySparks(transform.position);
		
		// Collider off so no further triggers fire during the hit.
		collider.enabled = false;
		AudioManager.GetInstance().PlayClip("electrocute");
		
		_isFlying = false;
		_stateMachine.Pop();
		_health.TakeDamage(1);
		_HitAnim();
		
		if (ropeShock != null) {
			bool hasDynamicSegmentNodes = ropeShock.HasDynamicSegmentNodes();
			ropeShock.Regenerate(hasDynamicSegmentNodes);
			// The shock rope is regenerated now and again after 0.1 s; the fall follows 1.5 s
			// after the hit.
			TimerManager.GetInstance().StartTimer(0.1f, this, OnResetShockRope);
		}
		
		TimerManager.GetInstance().StartTimer(1.5f, this, OnFall);
		_observer.OnMessage(PowerLines.OnHitPowerLines, null);
	}
	
	private void _FallToGround(bool notify = true) {
		
		if (notify) {
			
			if (ropeShock != null) {
				ropeShock.DeleteRope();	
			}
			
			// A surviving kite falls with a random yaw between -35 and 35 degrees; one with no
			// health shows the torn sprite.
			if (_health.health > 0) {
				_FlyingAnim(true);
				TweenRotation.Begin(gameObject, 0.65f, Quaternion.Euler(new Vector3(89.9f, UnityEngine.Random.Range(-35f, 35f), 0)));
			}
			else {
				_TornKite();
				TweenRotation.Begin(gameObject, 0.65f, Quaternion.Euler(new Vector3(89.9f, 0, 0)));
			}
			
			rigidbody.useGravity = true;
			// Gravity drops the kite, and NotifyWhenLandedState later sends OnLanded, handled by
			// _OnLanded.
			_stateMachine.Push(new NotifyWhenLandedState(this, transform, -1.3f));
		}
		else {
			// Without notify, the kite is laid down at once, with no fall or landing message.
			_SnapToGround();
			_isLayingDown = true;
		}
	}
	
	private float _GetDistanceBetweenRopeEndTransforms() {
		return (_ropeStart.position - _ropeEnd.position).magnitude;
	}
	
	private Vector3 _GetRopeMidPoint() {
		return (_ropeStart.position + _ropeEnd.position) * 0.5f;
	}
	
	private void _OnLanded() {
		// Pops the landing-notification state that _FallToGround pushed.
		_stateMachine.Pop();
		_SnapToGround();
		
		_isFlying = false;
		
		if (_health.health > 0) {
			_FlyingAnim(false);
		}
		
		// Gravity off and both velocities cleared so the grounded kite does not keep moving.
		rigidbody.useGravity = false;
		rigidbody.velocity = Vector3.zero;
		_velocity = Vector2.zero;
		
		AudioManager.GetInstance().PlayClip("player_land");
		_observer.OnMessage(NotifyWhenLandedState.OnLanded, null);
	}

	private void _FlyingAnim(bool animate = true) {
		sprite.enabled = true;
		hitSprite.enabled = false;
		_sprAnim.namePrefix = "kite_";
		sprite.spriteName = "kite_1";
		sprite.MakePixelPerfect();
		// With animate false, the first frame is shown still.
		_sprAnim.enabled = animate;
	}
	
	private void _HitAnim() {
		sprite.enabled = false;
		hitSprite.enabled = true;
		_sprAnim.namePrefix = "kitehit_";
		_sprAnim.ResetToBeginning();
		sprite.spriteName = "kitehit_1";
		sprite.MakePixelPerfect();
		_sprAnim.enabled = true;
	}
	
	private void _TornKite() {
		sprite.enabled = true;
		hitSprite.enabled = false;
		_sprAnim.namePrefix = "tornkite";
		_sprAnim.ResetToBeginning();
		sprite.spriteName = "tornkite";
		sprite.MakePixelPerfect();
		// The torn look is one still sprite, so the animation stays off.
		_sprAnim.enabled = false;
	}
}
