/*
 * Moves a character toward a target's x position through its input component. Start disables the
 * input, picks a direction and starts a delay timer that posts OnMove back to this receiver. From
 * then on, Update sends constant horizontal input until the character reaches or passes the
 * target. It then notifies the actor with OnDone and destroys itself, and destruction re-enables
 * the input if enableControlWhenDone is set.
 */
using Engine.Messaging;
using Engine.Utility;
using UnityEngine;

public class BasicNavigateToPosition2D : BaseAI, IMessageReceiver
{
	private const string OnMove = "BasicNavigateToPosition2D.OnMove";
	public static string OnDone = "BasicNavigateToPosition2D.OnDone";
	public SimpleCharacterInput2 input;
	public RaycastCharacterController characterController;
	public Transform target;
	public float delay;
	public bool enableControlWhenDone = true;
	private float _direction;
	private bool _isMoving;
	private bool _isDoneMoving;
	
	public void OnMessage( string message, object data )
	{
		if( message == OnMove )
		{
			_isMoving = true;
			// Input starts here and is then repeated by Update every frame while _isMoving holds.
			input.SetInput( Vector2.right * _direction );
		}
	}
	
	protected override void Start ()
	{
		base.Start ();
		
		input.enabled = false;
		
		// Direction is the sign of target x minus character x: a target at 3 with the character at
		// 5 gives -1.
		_direction = 0;
		if( target.position.x < characterController.transform.position.x )
		{
			_direction = -1;
		}
		else if( target.position.x > characterController.transform.position.x )
		{
			_direction = 1;
		}
		TimerManager.GetInstance().StartTimer( delay, this, OnMove );
	}
	
	private void Update()
	{
		if( _isDoneMoving == false )
		{
			if( _isMoving )
			{
				input.SetInput( Vector2.right * _direction );
			}
			
			if( _direction < 0 )
			{
				// Using <= and >= means passing the target also ends the move, so a large frame
				// step cannot skip past it.
				if( characterController.transform.position.x <= target.position.x )
				{
					input.SetInput( Vector2.zero );
					_isMoving = false;
					_isDoneMoving = true;
				}
			}
			else if( _direction > 0 )
			{
				if( characterController.transform.position.x >= target.position.x )
				{
					input.SetInput( Vector2.zero );
					_isMoving = false;
					_isDoneMoving = true;
				}
			}
		}
		else
		{
			// The finish runs on the frame after arrival, not on the arrival frame itself.
			_Done();
		}
	}
	
	private void OnDestroy()
	{
		if( enableControlWhenDone )
		{
			input.enabled = true;
		}
	}
	
	private void _Done()
	{
		enabled = false;
		_SendMessageToActor( OnDone );
		Destroy( this );
	}
}
