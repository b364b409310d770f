/*
 * Handles the kite's swoop attack. On Enter the kite leaves normal flight, and a 1 s timer
 * replaces any pending swoop timer. When that timer fires, a projectile arc is planned from the
 * kite toward the player. Each Process tick samples the arc by elapsed time and sends OnDone when
 * it finishes. Every tick also drags the kite, and the arc endpoints, along x so it never strays
 * more than maxLingerDistance from Nate. Hitting a wall pins the kite beside the wall and stops
 * its horizontal travel.
 */
using Engine.StateMachine;
using Engine.Messaging;
using Engine.Utility;
using UnityEngine;

public class NatesKiteSwoopState : State 
{
	private Nate _nate;
	private Player _player;
	private NatesKite _kite;
	private ProjectilePath _flyPath;
	private Vector3 _start;
	private Vector3 _end;
	private Vector3 _groundDirection;
	private CapsuleCollider _capsuleCollider;
	private float _flyTime;
	public static string OnDone = "NatesKiteSwoopState.OnDone";
	public static string OnSwoopAtPlayer = "NatesKiteSwoopState.OnSwoopAtPlayer";
	private TimerManager.Timer _timer;
	
	public NatesKiteSwoopState( IMessageReceiver observer, Nate nate, Player player, NatesKite kite ) : base( observer )
	{
		_nate = nate;
		_player = player;
		_kite = kite;
	}

	public override void Enter ()
	{
		base.Enter ();
		
		_kite.IsFlying = false;
		_capsuleCollider = _kite.GetComponent<CapsuleCollider>();
		// Cancelling first keeps a re-entry from leaving an earlier swoop timer pending as well.
		TimerManager.GetInstance().CancelTimersWithMessage( OnSwoopAtPlayer );
		_timer = TimerManager.GetInstance().StartTimer( 1.0f, this, OnSwoopAtPlayer );
	}
	
	public override void Process ()
	{
		base.Process ();
		
		// Before the swoop starts, p stays at the current position and only the linger clamp below
		// applies.
		Vector3 p = _kite.transform.position;
		
		if( _flyPath != null )
		{
			_flyTime += Time.deltaTime;
			
			if( _flyTime > _flyPath.Time)
			{
				_flyTime = _flyPath.Time;
			}
			
			Vector2 v = _flyPath.ProjectilePosition( _flyTime );
			
			// The arc's horizontal component is laid along _groundDirection, and its vertical
			// component is subtracted from _end's height.
			p = new Vector3( _start.x, _end.y, _start.z );
			p += _groundDirection * v.x;
			p.y -= v.y;
			
			if( _flyTime >= _flyPath.Time )
			{
				_observer.OnMessage( OnDone, null );
				_flyPath = null;
			}
		}
		
		var distanceBetween = _nate.transform.position.x - p.x;
		if( Mathf.Abs( distanceBetween ) > _kite.maxLingerDistance )
		{
			// Only the excess past the limit is applied: Nate at x=10, kite at x=3 and
			// maxLingerDistance 5 give 7 minus 5 = 2, so the kite and both endpoints shift right
			// by 2, to x=5.
			distanceBetween -= distanceBetween > 0 ? _kite.maxLingerDistance : -_kite.maxLingerDistance;
			_start.x += distanceBetween;
			_end.x += distanceBetween;
			p.x += distanceBetween;
		}
		
		_kite.transform.position = p;
	}
	
	public override void Exit ()
	{
		base.Exit ();
		_kite.IsFlying = true;
	}
	
	public override void OnMessage (string message, object data)
	{
		base.OnMessage (message, data);
		
		if( message == OnSwoopAtPlayer )
		{
			_timer = null;
			_SwoopAtPlayer();
		}
		else if( message == Nate.OnHitWall ) 
		{
			_HitWall( data as BoxCollider );
		}
	}
	
	private void _HitWall( BoxCollider wall )
	{
		var p = _kite.transform.position;
		
		if( wall.transform.position.x < p.x )
		{
			// Places the kite on its own side of the wall, half the wall's width plus the
			// capsule's full width away from the wall's centre.
			p.x = wall.transform.position.x + wall.size.x * 0.5f + _capsuleCollider.bounds.size.x;
		}
		else
		{
			p.x = wall.transform.position.x - wall.size.x * 0.5f - _capsuleCollider.bounds.size.x;
		}
		_kite.transform.position = p;
		
		// Zeroing the direction and collapsing both endpoints' x stops horizontal travel for the
		// rest of the arc.
		_groundDirection = Vector3.zero;
		_start.x = p.x;
		_end.x = p.x;
	}
	
	private void _SwoopAtPlayer()
	{
		_start = _kite.transform.position;
		var p = _player.transform.position;
		// The aim point sits one unit above the kite's ground origin, with x clamped to within
		// half the linger distance of Nate.
		p.y = _kite.GroundOrigin.y + 1.0f;
		
		var halfLingerDistance = _kite.maxLingerDistance * 0.5f;
		if( p.x < _nate.transform.position.x - halfLingerDistance )
		{
			p.x = _nate.transform.position.x - halfLingerDistance;
		}
		else if( p.x > _nate.transform.position.x + halfLingerDistance )
		{
			p.x = _nate.transform.position.x + halfLingerDistance;
		}
		
		var t = p - _start;
		// t.y is raised to at least Nate's height over the kite plus 0.5.
		if( t.y < _nate.transform.position.y - _kite.transform.position.y + 0.5f )
		{
			t.y = _nate.transform.position.y - _kite.transform.position.y + 0.5f;
		}
		
		var shiftUp = Mathf.Abs( Vector3.Dot( t, Vector3.up ) );
		
		
		_end = _start;
		_end += t;
		// The endpoint is _start + 2t + 2|t.y| up: t=(4,-3,0) gives _start + (8,0,0), so a
		// downward t ends level with the start.
		_end += t + Vector3.up * 2.0f * shiftUp;
		
		//Slightly wonky, but works (keep kite within range of nate)
		if( _end.x < _nate.transform.position.x - _kite.maxLingerDistance )
		{
			_end.x = _nate.transform.position.x - _kite.maxLingerDistance;
		}
		else if( _end.x > _nate.transform.position.x + _kite.maxLingerDistance )
		{
			_end.x = _nate.transform.position.x + _kite.maxLingerDistance;
		}
		
		_groundDirection = _end - _start;
		_groundDirection.z = 0;
		// A purely vertical swoop would normalize to zero, so it falls back to moving right.
		if( _groundDirection == Vector3.zero )
		{
			_groundDirection = Vector3.right;
		}
		_groundDirection.Normalize();
		
		// Timing restarts from zero, and Process starts sampling this arc on its next tick.
		_flyPath = new ProjectilePath( _start, _end, -t.y, 9.8f );
		_flyTime = 0;
	}
}
