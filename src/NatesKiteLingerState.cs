/*
 * Holds the kite but adds no behaviour beyond the base State.
 */
using Engine.StateMachine;
using Engine.Messaging;

public class NatesKiteLingerState : State 
{
	private NatesKite _kite;
	
	public NatesKiteLingerState( IMessageReceiver observer, NatesKite kite ) : base( observer )
	{
		_kite = kite;
	}
}
