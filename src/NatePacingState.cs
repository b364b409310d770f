/*
 * Makes Nate pace to and fro around the player. The constructor starts him running left; Process
 * turns him once he is more than the range past the player in the direction he runs, and a
 * wall-hit message turns him at once.
 */
using UnityEngine;
using Engine.Messaging;
using Engine.StateMachine;

public class NatePacingState : State
{
    public static string OnLeaveScene = "NatePacingState.LeaveScene";

    private const float MAX_RANGE = 10.0f;

    private Nate _nate;
    private BaseRaycastController _controller;
    private Player _player;
    private float _range;

    public NatePacingState(IMessageReceiver observer, Nate nate, Player player) : base (observer)
    {
        _nate = nate;
        _controller = _nate.GetComponent<BaseRaycastController>();
        _player = player;
        _range = MAX_RANGE;
        _RunLeft();
    }

    public override void Process()
    {
        base.Process();

        // A turn needs both tests to hold. With range 10, running left (x below zero) at a
        // Nate-minus-player offset of -10.5 turns him right, while an offset of -9, or running
        // right at -10.5, leaves him as he is.
        if (_controller.x < 0.0f 
            && _nate.transform.position.x - _player.transform.position.x < -_range)
        {
            _RunRight();
        }
        else if (_controller.x > 0.0f 
            && _nate.transform.position.x - _player.transform.position.x > _range)
        {
            _RunLeft();
        }
    }

    public override void OnMessage(string message, object data)
    {
        base.OnMessage(message, data);
        if (message == Nate.OnHitWall)
        {
            _nate.ChangeDirection();
        }
    }

    private void _RunLeft()
    {
        _nate.RunLeft();
    }

    private void _RunRight()
    {
        _nate.RunRight();
    }
}
