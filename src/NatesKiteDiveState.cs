/*
 * Handles the kite's dive attack. On Enter the kite leaves normal flight and loses its collider.
 * It then rises at 15 units per second until its local height passes wireHeight minus 3, when the
 * collider comes back and a 1.5 s timer starts. When the timer message arrives, the kite moves in
 * a straight line to the player's x and z at Nate's height. The observer is told when the dive
 * starts (OnDiveAtPlayer) and when it arrives (OnDone). Exit restores flight and cancels a pending
 * timer.
 */
using Engine.StateMachine;
using Engine.Messaging;
using Engine.Utility;
using UnityEngine;

public class NatesKiteDiveState : State 
{
	private const float wireHeight = 20.0f;
	private Nate _nate;
	private Player _player;
	private NatesKite _kite;
	private Vector3 _start;
	private Vector3 _end;
	private float _flyTime;
	private TimerManager.Timer _timer;
	private bool _isRising;
	private bool _isAtTop;
	private bool _isDivingAtPlayer;
	public static string OnDone = "NatesKiteDiveState.OnDone";
	public static string OnDiveAtPlayer = "NatesKiteDiveState.OnDiveAtPlayer";
	
	public NatesKiteDiveState( IMessageReceiver observer, Nate nate, Player player, NatesKite kite ) : base( observer )
	{
		_nate = nate;
		_player = player;
		_kite = kite;
	}

	public override void Enter ()
	{
		base.Enter ();
		
		_kite.IsFlying = false;
		_isRising = true;
		_isAtTop = false;
		_flyTime = 0.0f;
		_kite.collider.enabled = false;
	}
	
	public override void Process ()
	{
		base.Process ();
		if( _isAtTop == false )
		{
			if( _isRising )
			{
				_kite.transform.position += Vector3.up * Time.deltaTime * 15.0f;
				
				// With wireHeight at 20, the rise stops once local y goes above 17.
				if( _kite.transform.localPosition.y > wireHeight - 3.0f )
				{
					_isRising = false;
					_isAtTop = true;
					_timer = TimerManager.GetInstance().StartTimer( 1.5f, this, OnDiveAtPlayer );
					_kite.collider.enabled = true;
				}
			}
		}
		else
		{
			if( _isDivingAtPlayer )
			{
				// Progress grows by 1.2 per second, so the dive takes about 0.83 s whatever the
				// distance.
				_flyTime += Time.deltaTime * 1.2f;
				Vector3 p = Vector3.Lerp( _start, _end, _flyTime );
				_kite.transform.position = p;
				
				// Vector3.Lerp clamps t at 1, so the last frame lands exactly on _end.
				if( _flyTime >= 1.0f )
				{
					_observer.OnMessage( OnDone, null );
					_isDivingAtPlayer = false;
				}
			}
		}
	}
	
	public override void Exit ()
	{
		base.Exit ();
		_kite.IsFlying = true;
		// A dive left before the timer fires must not start it later.
		if( _timer != null )
		{
			_timer.Cancel();
			_timer = null;
		}
	}
	
	public override void OnMessage (string message, object data)
	{
		base.OnMessage (message, data);
		
		if( message == OnDiveAtPlayer )
		{
			// Cleared so Exit does not cancel a timer that has already fired.
			_timer = null;
			_DiveAtPlayer();
		}
		else if( message == Nate.OnHitWall ) 
		{
			_OnHitWall( data as BoxCollider );
		}
	}
	
	private void _OnHitWall( BoxCollider wall )
	{
	}
	
	private void _DiveAtPlayer()
	{
		_start = _kite.transform.position;
		_end = _player.transform.position;
		_end.y = _nate.transform.position.y;

		_isDivingAtPlayer = true;
		_observer.OnMessage( OnDiveAtPlayer, null );
	}
}
