/*
 * Makes an enemy wait on a wall until the player touches its trigger, then fly along an arc toward
 * flyDestination after a delay. Awake fixes both endpoints and builds one ProjectilePath.
 * OnMessage starts a timer, and the timer's OnAttack message sets _isFlying so that Update moves
 * the enemy each frame. When a flight runs out of time, _Reset re-arms the trigger and reverses
 * _timeDirection, so the next flight plays the path backward with the sprite flipped.
 */
using UnityEngine;
using Engine.Messaging;
using Engine.Utility;
using Engine.Audio;

/// <summary>
/// FlyingDelilah
///  Sits on top of a wall, and when the player touches
///  the trigger collider, delilah will throw herself off the wall 
///  and 'fly' in a direction
/// </summary>
public class FlyingDelilah : Enemy {
	public static string OnPlayerEnteredTrigger = "OnPlayerEnteredTrigger";
	/// <summary>
	/// The timer in OnMessage sends this back to this object, so the attack begins
	/// flyDelayWhenTriggered seconds after the trigger.
	/// </summary>
	private static string OnAttack = "OnAttack";

	public Transform flyDestination;
	public float flyDelayWhenTriggered = 1f;
	public float maxHeight = 15f;
	public float gravity = 5f;

    // the sprite will be flipped after it finishes flying in the opposite direction
    private UISprite _sprite;

	private bool _isFlying;
	private bool _canTrigger;
	private TimerManager.Timer _attackTimer;

	private ProjectilePath _flyPath;
	private float _currentTime;
    private Vector3 _start, _end;
    private Vector3 _groundDirection;

	/// <summary>
	/// Either 1 or -1. Its sign decides whether _currentTime runs forward or backward along
	/// _flyPath.
	/// </summary>
	private float _timeDirection;

	protected override void Awake( ) {
		base.Awake( );

		_timeDirection = 1f;
		_isFlying = false;
		_canTrigger = true;

		// create the projectile path to move delilah
		_start = transform.position;
		_end = flyDestination.position;
        _groundDirection = _end - _start;
        // totalHeight is end.y minus start.y, and the path start is moved by twice that: with
        // start.y 10 and end.y 4, flyStart.y becomes -2.
        float totalHeight = _groundDirection.y;
        _groundDirection.y = 0; // we'll handle the up and down later
        _groundDirection.Normalize( );

        Vector3 flyStart = new Vector3(_start.x, _start.y, _start.z);
        flyStart.y += totalHeight * 2f;
        _flyPath = new ProjectilePath( flyStart, _end, maxHeight, gravity );
	}

    protected override void Start() {
        base.Start();

        _sprite = GetComponentInChildren<UISprite>();
    }

    public override void Reset() {
        // Restores the positions captured in Awake so the stored path matches the scene again.
        transform.position = _start;
        flyDestination.position = _end;

        _timeDirection = 1f;
        _currentTime = 0;
        // A flight under way or an attack still pending ends here; she waits for the player again.
        _isFlying = false;
        _canTrigger = true;
        if (_attackTimer != null)
            _attackTimer.Cancel();

        if (_sprite != null)
            _sprite.flip = UIBasicSprite.Flip.Nothing;
    }

	void Update( ) {
        if (_isFlying) {
            _currentTime += Time.deltaTime * _timeDirection;
            // A flight ends in either direction once |_currentTime| reaches the path duration, and
            // no position is set on that frame.
            if (Mathf.Abs(_currentTime) >= _flyPath.Time) {
                _Reset();
                return;
            }

            // Adding Time before the modulo maps negative times onto the end of the path: with
            // Time 2 and _currentTime -0.5, the sample is taken at 1.5.
            Vector2 position = _flyPath.ProjectilePosition((_currentTime + _flyPath.Time) % _flyPath.Time);
            Vector3 worldPosition = new Vector3(_start.x, _end.y, _start.z);
            worldPosition += _groundDirection * position.x;
            worldPosition.y -= position.y;

            transform.position = worldPosition;
        }
	}

	public override void OnMessage(string message, object data) {
		base.OnMessage(message, data);

		// Clearing _canTrigger ignores further entries during the delay and the flight, until
		// _Reset or Reset runs.
		if (message == OnPlayerEnteredTrigger && _canTrigger && ((TriggerMessageDispatcher)data).hitCollider == _FindPlayer().collider) {
			_canTrigger = false;
			_PlaySound( );
			_attackTimer = TimerManager.GetInstance( ).StartTimer( flyDelayWhenTriggered, this, OnAttack );
		} else if (message == OnAttack) {
			_Attack( );
		}
	}

	private void _Attack( ) {
		_isFlying = true;
		// The clock restarts at 0 in both directions and goes negative on a reverse flight.
		_currentTime = 0;
	}

	private void _PlaySound( ) {
		AudioManager.GetInstance( ).PlayClip( "flying_delilah" );
	}

	private void _Reset( ) {
		_canTrigger = true;
		_isFlying = false;
		_timeDirection *= -1f;

        if (_sprite != null)
            _sprite.flip = _sprite.flip == UIBasicSprite.Flip.Horizontally ? UIBasicSprite.Flip.Nothing : UIBasicSprite.Flip.Horizontally;
	}

	private void OnDrawGizmos( ) {
		if (flyDestination != null) {
            var start = transform.position;
            var end = flyDestination.position;

            Vector3 groundDirection = end - start;
            float totalHeight = groundDirection.y;
            groundDirection.y = 0; // we'll handle the up and down later
            groundDirection.Normalize();

            start.y += totalHeight * 2f;
            ProjectilePath path = new ProjectilePath(start, end, maxHeight, gravity);

            // Repeats the math from Awake and Update using the current positions, sampling in
            // twentieths of the duration.
            float increment = path.Time / 20f;
            for (float i = 0; i <= path.Time; i += increment) {
                Vector2 position = path.ProjectilePosition(i);
                Vector3 worldPosition = new Vector3(start.x, end.y, start.z);
                worldPosition += groundDirection * position.x;
                worldPosition.y -= position.y;
                Gizmos.DrawSphere(worldPosition, .1f);
            }
		}
	}
}
