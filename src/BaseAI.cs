/*
 * Base for AI components: finds an Actor on the same object if none is assigned, and forwards
 * messages to it when one exists.
 */
using UnityEngine;
using Engine.Utility;

public class BaseAI : MonoBehaviour
{
	public Actor actor;

	protected virtual void Start ()
	{
		if( actor == null )
		{
			actor = GetComponent<Actor>();
		}
	}
	
	protected void _SendMessageToActor( string msg, object data = null )
	{
		if( actor != null )
		{
			actor.OnMessage( msg, data );
		}
	}
}
