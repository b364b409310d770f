/*
 * Runs Nate's boss fight at three difficulty levels built by inheritance. The base state keeps him
 * running within ten units of the player and uses a timer to make his kite attack. The medium
 * state adds timed jumps that keep clear of the arena borders, and the hard state extends the
 * medium one. The easy and hard states only change run and walk speed after the setup they
 * inherit. Timers send named messages back to the state through OnMessage, and Exit cancels the
 * pending timer so that no message arrives after the state is left.
 */
using Engine.Messaging;
using Engine.StateMachine;
using Engine.Utility;
using UnityEngine;

public class NateBattleEasyState : NateBattleState
{
    public NateBattleEasyState(IMessageReceiver observer, Nate nate, Player player, Vector3 beginDirection) : base(observer, nate, player, beginDirection)
    {
    }

    /// <summary>
    /// base.Enter has already started the run before these speeds are set. This level gets no jump
    /// timer because it derives straight from the base state.
    /// </summary>
    public override void Enter()
    {
        base.Enter();
        _nate.GetComponent<RaycastCharacterController>().movement.runSpeed = 5.0f;
        _nate.GetComponent<RaycastCharacterController>().movement.walkSpeed = 5.0f;
    }
}

public class NateBattleHardState : NateBattleMediumState
{
    public NateBattleHardState(IMessageReceiver observer, Nate nate, Player player, Vector3 beginDirection) : base(observer, nate, player, beginDirection)
    {
    }

    /// <summary>
    /// base.Enter runs the medium setup, including its jump timer, and then these values replace
    /// its speed of 5.
    /// </summary>
    public override void Enter()
    {
        base.Enter();
        _nate.GetComponent<RaycastCharacterController>().movement.runSpeed = 7.0f;
        _nate.GetComponent<RaycastCharacterController>().movement.walkSpeed = 7.0f;
    }
}

public class NateBattleMediumState : NateBattleState
{
    /// <summary>
    /// This is the name of the message that the jump timer sends back to this state, and only
    /// OnMessage here reacts to it.
    /// </summary>
    private const string OnTryJump = "NateBattleMediumState";

    private float _safeZoneLeft;
    private float _safeZoneRight;

    private TimerManager.Timer _jumpTimer;

    private float _jumpDelay = 2.0f;
    public NateBattleMediumState(IMessageReceiver observer, Nate nate, Player player, Vector3 beginDirection) : base(observer, nate, player, beginDirection)
    {
    }

    public override void Enter()
    {
        base.Enter();
        _nate.GetComponent<RaycastCharacterController>().movement.runSpeed = 5.0f;
        _nate.GetComponent<RaycastCharacterController>().movement.walkSpeed = 5.0f;

        // The border x positions are read once, on entry. A jump is allowed only more than 8 units
        // inside the border Nate is running toward.
        _safeZoneLeft = _nate.leftBorder.position.x;
        _safeZoneRight = _nate.rightBorder.position.x;

        // The first jump attempt comes _jumpDelay (2 s) after entry. From then on, _TryJump
        // reschedules itself on every call.
        _jumpTimer = TimerManager.GetInstance().StartTimer(_jumpDelay, this, OnTryJump);
    }

    public override void Exit()
    {
        base.Exit();

        if (_jumpTimer != null)
        {
            _jumpTimer.Cancel();
        }
    }

    public override void OnMessage(string message, object data)
    {
        base.OnMessage(message, data);
        if (message == OnTryJump)
        {
            _TryJump();
        }
    }

    /// <summary>
    /// Nate jumps only when grounded, moving, and more than 8 units short of the border ahead. For
    /// example, running right with the right border at x = 30, a position of 21 jumps and 23 does
    /// not. After a jump the next try waits 2 s, otherwise 1 s. The chain continues until Exit
    /// cancels the timer.
    /// </summary>
    private void _TryJump()
    {
        bool jumped = false;
        if (_rayController.IsGrounded(0.1f, true) && _controller.x != 0.0f)
        {
            if (_nate.IsRunningToTheRight())
            {
                if (_nate.transform.position.x < _safeZoneRight - 8.0f)
                {
                    jumped = true;
                }
            }
            else
            {
                if (_nate.transform.position.x > _safeZoneLeft + 8.0f)
                {
                    jumped = true;
                }
            }
        }
        // The old timer is cancelled before the reference is replaced, so only one jump timer is
        // pending at a time.
        if (_jumpTimer != null)
        {
            _jumpTimer.Cancel();
        }
        if (jumped)
        {
            _nate.Jump();
            _jumpTimer = TimerManager.GetInstance().StartTimer(_jumpDelay, this, OnTryJump);
        }
        else
        {
            _jumpTimer = TimerManager.GetInstance().StartTimer(1.0f, this, OnTryJump);
        }
    }
}

public class NateBattleState : State
{
    public static string OnHitRightWall = "Nate.OnHitRightWall";
    public static string OnHitLeftWall = "Nate.OnHitLeftWall";
    public static string OnSwoopKite = "Nate.OnSwoopKite";

    protected Player _player;
    protected Nate _nate;
    protected BaseRaycastController _controller;
    protected RaycastCharacterController _rayController;

    private Vector3 _beginDirection;
    private bool _isChasingPlayer = true;
    private float _range;
    /// <summary>
    /// _numSwoops counts kite attacks since the last dive. _canBigDive turns false when the player
    /// dies, and after that only swoops happen.
    /// </summary>
    private int _numSwoops;
    private bool _canBigDive = true;

    private TimerManager.Timer _swoopTimer;

    public NateBattleState(IMessageReceiver observer, Nate nate, Player player, Vector3 beginDirection) : base(observer)
    {
        _player = player;
        _nate = nate;
        _beginDirection = beginDirection;
        _controller = _nate.GetComponent<BaseRaycastController>();
        _rayController = _nate.GetComponent<RaycastCharacterController>();
    }

    public override void Enter()
    {
        base.Enter();
        
        // The range is reset on every entry, not only at construction.
        _range = 10.0f;
        
        // Start running in the given direction
        if (_beginDirection.x > 0.0f)
        {
            _nate.RunRight();
        }
        else
        {
            _nate.RunLeft();
        }
        _StartSwoopTimer();
    }

    public override void Process()
    {
        base.Process();

        // This uses the same turnaround rule as pacing. With _range 10, Nate turns only when he is
        // over 10 units past the player in the direction he is running.
        if (_controller.x < 0.0f
            && _nate.transform.position.x - _player.transform.position.x < -_range)
        {
            _nate.RunRight();
        }
        else if (_controller.x > 0.0f
            && _nate.transform.position.x - _player.transform.position.x > _range)
        {
            _nate.RunLeft();
        }
    }

    public override void Exit()
    {
        base.Exit();
        if (_swoopTimer != null)
        {
            _swoopTimer.Cancel();
        }
        _swoopTimer = null;
    }

    public override void OnMessage(string message, object data)
    {
        base.OnMessage(message, data);

        if (message == Nate.OnHitWall)
        {
            _nate.ChangeDirection();
        }
        else if (message == OnSwoopKite)
        {
            // The timer has fired; cleared first so a retry started by _CheckSwoopKite is kept.
            _swoopTimer = null;
            _CheckSwoopKite();
        }
        else if (message == NatesKiteSwoopState.OnDone)
        {
            // Once a swoop finishes, the next attempt waits 3 s instead of the default 1 s.
            _StartSwoopTimer(3.0f);
            _isChasingPlayer = true;
        }
        else if (message == NatesKiteDiveState.OnDone)
        {
            _StartSwoopTimer(3.0f);
            _isChasingPlayer = true;
            // After a dive, Nate turns toward the player's side before he carries on.
            if (_player.transform.position.x < _nate.transform.position.x)
            {
                _nate.RunLeft();
            }
            else
            {
                _nate.RunRight();
            }
        }
        else if (message == Player.OnDeath)
        {
            _canBigDive = false;
        }
    }

    /// <summary>
    /// The kite attacks only when Nate is not jumping and the kite reports it is ready; otherwise
    /// another check follows in 1 s. On an attack the timer is dropped, and only the kite's done
    /// message restarts it.
    /// </summary>
    private void _CheckSwoopKite()
    {
        if (!_nate.IsJumping() && _nate.kite.IsReadyToSwoop())
        {
            // Cancel the timer
            if (_swoopTimer != null)
            {
                _swoopTimer.Cancel();
            }
            _swoopTimer = null;

            _isChasingPlayer = false;


            // The count is incremented before the test. At 0 and 1 it becomes 1 and 2, giving two
            // swoops. At 2 it becomes 3, so Nate dives and the count goes back to 0.
            if (++_numSwoops < 3 || !_canBigDive)
            {
                _nate.SwoopKite();
            }
            else
            {
                _numSwoops = 0;
                _nate.DiveKite();
            }
        }
        else
        {
            _StartSwoopTimer();
        }
    }

    /// <summary>
    /// Any pending swoop timer is cancelled first, so at most one swoop message is waiting. The
    /// delay defaults to 1 s.
    /// </summary>
    private void _StartSwoopTimer(float delay = 1.0f)
    {
        if (_swoopTimer != null)
        {
            _swoopTimer.Cancel();
        }
        _swoopTimer = TimerManager.GetInstance().StartTimer(delay, this, OnSwoopKite);
    }
}
