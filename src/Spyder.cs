/*
 * Runs a spider enemy through a state machine in which every change pops the top state and pushes
 * the next. The spider hangs idle upside down at its start point. When its trigger fires it drops
 * on a web, and after a delay it climbs back. If the player touches it while it is on the web, it
 * falls, lands and chases along the ground. The nested states read the outer class's shared fields
 * and call its private transition methods. Update processes the top state every frame and
 * stretches the web between its origin and the spider. A chasing spider that stays off camera too
 * long is reset.
 */
using Engine.Audio;
using Engine.Messaging;
using Engine.StateMachine;
using Engine.Utility;
using UnityEngine;

[RequireComponent (typeof (Rigidbody))]
[RequireComponent (typeof (BaseRaycastController))]
[RequireComponent (typeof (RaycastCharacterController))]
[RequireComponent (typeof (Collider))]
public class Spyder : Enemy
{
    /// <summary>
    /// This distance is used for both the drop and the climb back. With dropDistance 5, a dropSpeed
    /// of 2 gives a 2.5 s drop and a climbSpeed of 0.5 gives a 10 s climb.
    /// </summary>
    public float dropDistance = 5.0f;
    public float dropSpeed = 2.0f;
    public float delayBeforeReclimb = 2.0f;
    public float climbSpeed = 0.5f;
    public float waitTimeBeforeChase = 1.0f;
    public float runSpeed = 3.0f;
    public float hitVelocity = 5.0f;
    /// <summary>
    /// This is how many seconds a chasing spider may stay off camera before _Reset is called.
    /// </summary>
    public float offScreenTime = 2.0f;

    private StateMachine _stateMachine;
    private Vector3 _origin;
    private Vector3 _webOrigin;
    /// <summary>
    /// _isOnWeb is true while the spider hangs, drops or climbs, and only then can the player knock
    /// it down. It is cleared before _Fall is called, so the fall starts only once.
    /// </summary>
    private bool _isOnWeb;
    /// <summary>
    /// While this flag is set, trigger messages are ignored until the off-screen notice arrives.
    /// </summary>
    private bool _isHiding;
    private GameObject _web;
    private UISprite _sprite;
    private UISpriteAnimation _sprAnim;
    private BaseRaycastController _controller;
    private RaycastCharacterController _rayController;
    private AlwaysFacePlayerViaXPosition _facePlayer;

    protected override void Start()
    {
        base.Start();

        _isOnWeb = true;
        _origin = transform.position;
        // _FindWeb must find a "Web" object up the parent chain, because its position is read on
        // the next line.
        _web = _FindWeb();
        _webOrigin = _web.transform.position;
        _sprite = GetComponentInChildren<UISprite>();
        _sprAnim = GetComponentInChildren<UISpriteAnimation>();
        _stateMachine = new StateMachine();
        _controller = GetComponent<BaseRaycastController>();
        _rayController = GetComponent<RaycastCharacterController>();
        _facePlayer = GetComponentInChildren<AlwaysFacePlayerViaXPosition>();

        _Idle();
    }

    // Update is called once per frame
    private void Update () {
        _stateMachine.Process();
        _UpdateWeb();
    }

    /// <summary>
    /// Enter and Stay run the same test, so a player who is already inside the collider when the
    /// spider becomes touchable still knocks it down.
    /// </summary>
    protected override void OnTriggerEnter(Collider collider)
    {
        base.OnTriggerEnter(collider);
        Player player = Rennomex.GetInstance().GetPlayer();
        if (player != null && !_isHiding && collider == player.collider && _isOnWeb)
        {
            _isOnWeb = false;
            _Fall(collider);
        }
    }

    protected override void OnTriggerStay(Collider collider)
    {
        base.OnTriggerStay(collider);
        Player player = Rennomex.GetInstance().GetPlayer();
        if (player != null && !_isHiding && collider == player.collider && _isOnWeb)
        {
            _isOnWeb = false;
            _Fall(collider);
        }
    }
    
    public override void OnMessage(string message, object data)
    {
        // While the spider is hiding, only the off-screen notice is handled. It shows the sprite
        // again and puts the spider back to idle.
        if (!_isHiding)
        {
            // A player-hit OnTriggered is passed to the top state, and among the states here only
            // IdleState acts on it, by starting the drop.
            if (message == "OnTriggered" && (data as TriggerMessageDispatcher).hitCollider == Rennomex.GetInstance().GetPlayer().collider)
            {
                _stateMachine.DistributeMessageToTopState(message, data);
            }
            else if (message == "OnWebTrigger" && _isOnWeb &&
                (data as TriggerMessageDispatcher).hitCollider == Rennomex.GetInstance().GetPlayer().collider)
            {
                _isOnWeb = false;
                _Fall(collider);
            }
        }
        else if (message == NotifyWhenOffscreenState.OnOffScreen)
        {
            _isHiding = false;
            _sprite.enabled = true;
            _Idle();
        }
    }

    /// <summary>
    /// Called from ChaseState. The spider is moved back to its origin, its motion is zeroed and the
    /// character controller is disabled. If its collider is on camera there, it hides until it
    /// leaves view; otherwise it goes idle at once.
    /// </summary>
    private void _Reset()
    {
        transform.position = _origin;
        _stateMachine.Pop();
        _stateMachine.Pop();
        _rayController.Velocity = Vector2.zero;
        _rayController.enabled = false;
        _controller.SetInput(Vector2.zero);
        _isOnWeb = true;
        if (Misc.IsObjectVisibleByCamera(Camera.main, collider))
        {
            _Hide();
        }
        else
        {
            _Idle();
        }
        transform.position = _origin;
    }

    private void _UpdateWeb()
    {
        if (_isOnWeb)
        {
            // The web is placed midway between its origin and the spider and stretched by their
            // offset. For a spider 2 units straight below the origin, the centre is 1 unit down
            // and the scale is (1, 60, 1).
            Vector3 distance = transform.position - _webOrigin;
            _web.transform.position = _webOrigin + distance * 0.5f;
            _web.transform.localScale = -distance * 30.0f + new Vector3(1.0f, 0.0f, 1.0f);
        }
    }

    private void _Idle()
    {
        // The web is hidden, and LoadByProximityIgnore, which _OnTriggered adds when the drop
        // starts, is removed here.
        _web.SetActive(false);
        _stateMachine.Pop();
        _stateMachine.Push(new IdleState(this, this));
        Destroy(GetComponent<LoadByProximityIgnore>());
    }

    private void _OnTriggered()
    {
        gameObject.AddComponent<LoadByProximityIgnore>();
        _web.SetActive(true);
        _stateMachine.Pop();
        _stateMachine.Push(new DropState(this, this));
    }

    private void _Climb()
    {
        _stateMachine.Pop();
        _stateMachine.Push(new ClimbState(this, this));
    }

    private void _Fall(Collider hitCollider)
    {
        // Destroying the TweenPosition stops any drop or climb movement before FallState turns the
        // character controller on.
        _web.gameObject.SetActive(false);
        Destroy(GetComponent<TweenPosition>());
        AudioManager.GetInstance().PlayClip("spyder_fall");
        _stateMachine.Pop();
        _stateMachine.Push(new FallState(this, this, hitCollider));
    }

    private void _Landed()
    {
        // Input and velocity are zeroed so the chase starts from rest after the wait.
        _controller.SetInput(Vector2.zero);
        _rayController.Velocity = Vector2.zero;
        _stateMachine.Pop();
        _stateMachine.Push(new ChaseState(this, this));
    }

    private void _Hide()
    {
        // The sprite and movement are switched off, and the top state waits until the collider
        // leaves the camera view. OnMessage then brings the spider back.
        _sprite.enabled = false;
        _rayController.Velocity = Vector2.zero;
        _rayController.enabled = false;
        _controller.SetInput(Vector2.zero);
        _isHiding = true;
        _stateMachine.Pop();
        _stateMachine.Push(new NotifyWhenOffscreenState(Camera.main, collider, this));
    }

    private GameObject _FindWeb()
    {
        // The search starts at the parent and climbs toward the root, looking at each ancestor's
        // children for one named "Web". It returns null if none is found.
        Transform parent = transform.parent;
        GameObject webGameObject = null;
        while (webGameObject == null && parent != null)
        {
            Transform potentialWeb = parent.FindChild("Web");
            if (potentialWeb != null)
            {
                webGameObject = potentialWeb.gameObject;
            } else
            {
                parent = parent.parent;
            }
        }
        return webGameObject;
    }

    private class IdleState : State
    {
        private Spyder _spyder;

        public IdleState(IMessageReceiver observer, Spyder spyder) : base(observer)
        {
            _spyder = spyder;
            // Facing the player is switched back on here because FallState turns it off.
            if (_spyder._facePlayer != null)
            {
                _spyder._facePlayer.enabled = true;
            }
        }

        public override void Enter()
        {
            base.Enter();
            _spyder._rayController.enabled = false;
            Quaternion rotation = Quaternion.identity;
            // A rotation of 180 degrees about z makes the spider hang upside down, and Exit puts
            // it upright again.
            rotation.eulerAngles = new Vector3(0.0f, 0.0f, 180.0f);
            _spyder.transform.localRotation = rotation;
            _spyder._sprAnim.enabled = false;
            _spyder._sprite.spriteName = "spyder_anim_1";
            _spyder._sprite.MakePixelPerfect();
            if (_spyder._facePlayer != null)
            {
                _spyder._facePlayer.IsToTheRightFacingLeft = false;
            }
            // The spider is snapped back to its origin on every idle entry.
            _spyder.transform.position = _spyder._origin;
        }

        public override void Exit()
        {
            base.Exit();
            _spyder.transform.localRotation = Quaternion.identity;
            if (_spyder._facePlayer != null)
            {
                _spyder._facePlayer.IsToTheRightFacingLeft = true;
            }
        }

        public override void OnMessage(string message, object data)
        {
            if (message == "OnTriggered")
            {
                _spyder._OnTriggered();
            }
        }
    }

    private class DropState : State
    {
        private static string OnDropDone = "SpyderDropState.OnDropDone";
        
        private Spyder _spyder;
        private TimerManager.Timer _timer;

        public DropState(IMessageReceiver observer, Spyder spyder) : base(observer)
        {
            _spyder = spyder;
        }

        public override void Enter()
        {
            base.Enter();
            // A single timer covers both the drop and the pause. With a 2.5 s drop and
            // delayBeforeReclimb of 2, OnDropDone fires after 4.5 s and starts the climb.
            float time = _spyder.dropDistance / _spyder.dropSpeed;
            // The tween target uses local position, while _origin holds a world position.
            Vector3 toPos = _spyder.transform.localPosition + Vector3.down * _spyder.dropDistance;
            TweenPosition.Begin(_spyder.gameObject, time, toPos);
            _spyder._sprite.spriteName = "spyder_anim_0";
            _spyder._sprite.MakePixelPerfect();
            _spyder._sprAnim.enabled = false;
            if (_timer != null)
            {
                _timer.Cancel();
            }
            _timer = TimerManager.GetInstance().StartTimer(_spyder.delayBeforeReclimb + time, this, OnDropDone);
        }

        public override void Exit()
        {
            base.Exit();
            _timer.Cancel();
        }

        public override void OnMessage(string message, object data)
        {
            base.OnMessage(message, data);
            if (message == OnDropDone)
            {
                _spyder._Climb();
            }
        }
    }
    
    private class ClimbState : State
    {
        private static string OnClimbDone = "SpyderDropState.OnClimbDone";

        private Spyder _spyder;
        private TimerManager.Timer _timer;

        public ClimbState(IMessageReceiver observer, Spyder spyder) : base(observer)
        {
            _spyder = spyder;
        }

        public override void Enter()
        {
            base.Enter();
            _spyder.transform.localRotation = Quaternion.identity;
            _spyder._sprAnim.enabled = true;
            _spyder._sprAnim.framesPerSecond = 4.0f;
            // The climb tween lasts dropDistance / climbSpeed, and a timer of the same length
            // sends the spider back to idle.
            float time = _spyder.dropDistance / _spyder.climbSpeed;
            Vector3 toPos = _spyder.transform.localPosition + Vector3.up * _spyder.dropDistance;
            TweenPosition.Begin(_spyder.gameObject, time, toPos);
            if (_timer != null)
            {
                _timer.Cancel();
            }
            _timer = TimerManager.GetInstance().StartTimer(time, this, OnClimbDone);
        }

        public override void Exit()
        {
            base.Exit();
            _timer.Cancel();
            // Removing the tween stops the climb if the state is left before it finishes.
            Destroy(_spyder.GetComponent<TweenPosition>());
        }

        public override void OnMessage(string message, object data)
        {
            if (message == OnClimbDone)
            {
                _spyder._Idle();
            }
        }
    }

    private class FallState : State
    {
        private Spyder _spyder;
        private Collider _hitCollider;

        public FallState(IMessageReceiver observer, Spyder spyder, Collider hitCollider) : base(observer)
        {
            _spyder = spyder;
            _hitCollider = hitCollider;

            if (_spyder._facePlayer != null)
            {
                _spyder._facePlayer.enabled = false;
            }
        }

        public override void Enter()
        {
            base.Enter();
            // The character controller takes over with no input, so gravity alone moves the spider
            // until a foot touches ground.
            _spyder._rayController.enabled = true;
            _spyder._controller.SetInput(Vector2.zero);
        }

        public override void Process()
        {
            base.Process();
            // Any grounded foot ends the fall and starts the chase.
            if (_spyder._rayController.GroundedFeetCount > 0)
            {
                _spyder._Landed();
            }
        }
    }
    
    private class ChaseState : State
    {
        private static string OnChase = "Spyder.OnChase";

        private Vector3 _lastPosition = Vector3.zero;
        private Vector2 _lastDirection = Vector2.zero;
        private Spyder _spyder;
        private UISprite _UISprite;
        private TimerManager.Timer _timer;
        private bool _isChasing;
        private int _samePositionCount;
        private float _offScreenTimer;

        public ChaseState(IMessageReceiver observer, Spyder spyder) : base(observer)
        {
            _spyder = spyder;
            _UISprite = _spyder._sprite;
        }

        public override void Enter()
        {
            base.Enter();
            if (_timer != null)
            {
                _timer.Cancel();
            }
            // The spider waits waitTimeBeforeChase before it starts running.
            _timer = TimerManager.GetInstance().StartTimer(_spyder.waitTimeBeforeChase, this, OnChase);
        }

        public override void Process()
        {
            base.Process();
            if (_isChasing)
            {
                Vector3 pos = _spyder.transform.position;
                // The spider counts as stuck after more than 5 frames in a row within 0.0001 of
                // its last position, meaning the sixth still frame. That is treated as hitting a
                // wall.
                if (Misc.Vector3Equals(pos, _lastPosition, 0.0001f))
                {
                    if (++_samePositionCount > 5)
                    {
                        _HitWall();
                    }
                }
                else
                {
                    _samePositionCount = 0;
                }
                _lastPosition = pos;
            }
            // The off-screen check runs even while the spider waits between runs.
            _CheckForRanOffScreen();
        }

        public override void Exit()
        {
            base.Exit();
            _timer.Cancel();
        }

        public override void OnMessage(string message, object data)
        {
            base.OnMessage(message, data);
            if (message == OnChase)
            {
                _Chase();
            }
        }

        private void _Chase()
        {
            _samePositionCount = 0;
            _isChasing = true;
            if (_lastPosition == Vector3.zero)
            {
                // Without a last position, run towards the player
                Player player = _spyder._FindPlayer();
                // Only the sign of the x offset matters once the vector is normalised. With the
                // player 4 units to the left and runSpeed 3, the result is (-1, 0, 0) times 3, an
                // input of -3.
                float towardsPlayer = player.transform.position.x - _spyder.transform.position.x;
                Vector3 moveDirection = Vector3.right * towardsPlayer;
                Vector3 targetVelocity = moveDirection.normalized * _spyder.runSpeed;

                _spyder._controller.SetInput(targetVelocity);
            }
            else
            {
                _spyder._controller.SetInput(_lastDirection * -1.0f);
            }
            // The sprite is mirrored when moving right.
            _UISprite.flip = _spyder._controller.x > 0.0f ? UIBasicSprite.Flip.Horizontally : UIBasicSprite.Flip.Nothing;
            _spyder._sprAnim.enabled = true;
            _spyder._sprAnim.framesPerSecond = 10.0f;
        }

        /// <summary>
        /// The spider stops, shows the still frame and schedules another _Chase after
        /// waitTimeBeforeChase. Because _lastPosition is reset to zero and Process does not update
        /// it while not chasing, that _Chase steers by the player's position again.
        /// </summary>
        private void _HitWall()
        {
            if (_timer != null)
            {
                _timer.Cancel();
            }
            _isChasing = false;
            _lastPosition = Vector3.zero;
            _lastDirection = Vector2.right * _spyder._controller.x;
            _spyder._controller.SetInput(Vector2.zero);
            _spyder._sprAnim.enabled = false;
            _spyder._sprite.spriteName = "spyder_anim_0";
            _spyder._sprite.MakePixelPerfect();
            _timer = TimerManager.GetInstance().StartTimer(_spyder.waitTimeBeforeChase, this, OnChase);
        }

        private void _CheckForRanOffScreen()
        {
            if (!Misc.IsObjectVisibleByCamera(Camera.main, _spyder.collider))
            {
                // Off-screen time builds up frame by frame and resets whenever the collider is
                // seen. With offScreenTime 2 at 60 frames a second, just over 120 unseen frames in
                // a row trigger the reset.
                _offScreenTimer += Time.deltaTime;
                if (_offScreenTimer > _spyder.offScreenTime)
                {
                    _spyder._Reset();
                }
            }
            else
            {
                _offScreenTimer = 0.0f;
            }
        }
    }
}
