/*
 * Makes Nate run toward the kite's x position, then stops him and sends OnDone to the observer
 * once he reaches or passes it. The direction is chosen once, on Enter. Each Process tick checks
 * arrival against whichever way Nate is running.
 */
using Engine.StateMachine;
using Engine.Messaging;
using UnityEngine;

public class NateRunToLiftKiteState : State 
{
	private Nate _nate;
	private NatesKite _kite;
	public static string OnDone = "NateRunToKiteState.OnDone";
	
	public NateRunToLiftKiteState( IMessageReceiver observer, Nate nate, NatesKite kite ) : base( observer )
	{
		_nate = nate;
		_kite = kite;
	}
	
	public override void Enter ()
	{
		base.Enter ();
		
		if( _kite.transform.position.x < _nate.transform.position.x )
		{
			_nate.RunLeft();
		}
		else
		{
			_nate.RunRight();
		}
	}
	
	public override void Process ()
	{
		base.Process ();
		
		if( _nate.IsRunningToTheRight() )
		{
			if( _nate.transform.position.x >= _kite.transform.position.x )
			{
				_nate.StopMoving();
				_observer.OnMessage( OnDone, null );
				// Returning here skips the second check after the stop in the same tick.
				return;
			}
		}
		
		if( _nate.IsRunningToTheRight() == false )
		{
			if( _nate.transform.position.x <= _kite.transform.position.x )
			{
				_nate.StopMoving();
				_observer.OnMessage( OnDone, null );
			}
		}
	}
}
