/*
 * An enemy that jumps along its JumpPath when the player is in its trigger, then flips upside
 * down. _Attack starts the jump, sets a cooldown that Update counts down to zero, and schedules an
 * OnRotate timer. OnMessage turns OnRotate into a 180 degree tween about z, and JumpPath.OnJump
 * resets the rotation.
 */
using UnityEngine;
using Engine.Messaging;
using Engine.Utility;

[RequireComponent(typeof(Collider))]
[RequireComponent(typeof(JumpPath))]
public class Fisheye : Enemy
{
    private static string OnRotate = "Fisheye.OnRotate";

    public float rotateTime;
    
    JumpPath _jumpPath;

    float _delay = 0f;

    public float jumpDelayBetweenJumps = 2f;
    public float rotateStartTime = 0.5f;

    protected override void Start()
    {
        base.Start();

        collider.isTrigger = true;
        _jumpPath = GetComponent<JumpPath>();

        _jumpPath.visitTime = -1f;
    }

    void Update ()
    {
        _delay -= Time.deltaTime; 
        if (_delay <= 0f)
        {
            _delay = 0f;
        }
    }

    /// <summary>
    /// Does not call the base handler, so Enemy's OnPlayerInCollider routing does not apply here.
    /// </summary>
    public override void OnMessage(string message, object data)
    {
        if (message == "OnTriggerEnter")
        {
	        // With the default jumpDelayBetweenJumps of 2, a player who stays inside triggers an
	        // attack at most every two seconds.
	        if (_delay <= 0f && ((TriggerMessageDispatcher) data).hitCollider == _FindPlayer().collider)
            {
		        _Attack ();
            }
        }
        else if (message == "OnTriggerStay")
        {
	        if (_delay <= 0f && ((TriggerMessageDispatcher) data).hitCollider == _FindPlayer().collider)
            {
                _Attack ();
            }
        }
        else if (message == OnRotate)
        {
            _Rotate ();
        }
        else if (message == JumpPath.OnJump)
        {
            gameObject.transform.localRotation = Quaternion.identity;
        }
    }

    void _Attack ()
    { 
        _jumpPath.Jump();
        _delay = jumpDelayBetweenJumps;
        if (rotateStartTime >= 0)
        {
	        TimerManager.GetInstance().StartTimer(rotateStartTime, this, OnRotate);
        }
    }

    void _Rotate ()
    {
        Quaternion quaternion = Quaternion.identity;
        quaternion.eulerAngles = new Vector3(0, 0, 180);
        TweenRotation.Begin(gameObject, rotateTime, quaternion);
    }
 }
