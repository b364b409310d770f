/*
 * Eases the kite upward and into Nate's depth. On Enter it overrides the kite's linger distance,
 * kick and rise velocities, tweens its rotation to identity over 3 s and tweens its z to Nate's z
 * over 4 s. Each tick it checks ReachedDestinationHeight. When that holds, it restores the values
 * captured at construction and sends OnDone.
 */
using Engine.StateMachine;
using Engine.Messaging;
using UnityEngine;

public class NatesKiteLiftState : State 
{
	private NatesKite _kite;
	public static string OnDone = "NatesKiteLiftState.OnDone";
	private float _cachedDistance;
	private float _cachedKick;
	private float _cachedRiseVelocity;
	
	public NatesKiteLiftState( IMessageReceiver observer, NatesKite kite ) : base( observer )
	{
		_kite = kite;
		// Captured once at construction, not on each Enter, so _Done restores the values from that
		// moment.
		_cachedDistance = _kite.maxLingerDistance;
		_cachedKick = _kite.kickVelocity;
		_cachedRiseVelocity = _kite.riseVelocity;
	}
	
	public override void Enter ()
	{
		base.Enter ();
		_kite.maxLingerDistance = 0.0f;
		_kite.kickVelocity = 0.15f;
		_kite.riseVelocity = 0.1f;

		TweenRotation tRot = TweenRotation.Begin(_kite.gameObject, 3, Quaternion.identity );
		tRot.quaternionLerp = true;
		
		var nateZ = _kite.nate.transform.position.z;
		TweenPositionAxis.Begin(_kite.gameObject, 4, nateZ, TweenPositionAxis.Axis.Z, false );
	}
	
	public override void Process ()
	{
		base.Process ();
		
		if( _kite.ReachedDestinationHeight() )
		{
			_Done();
		}
	}
	
	private void _Done()
	{
		_kite.maxLingerDistance = _cachedDistance;
		_kite.kickVelocity = _cachedKick;
		_kite.riseVelocity = _cachedRiseVelocity;
		
		_observer.OnMessage( OnDone, null );
	}
}
