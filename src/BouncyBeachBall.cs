/*
 * Drives an enemy that hops along the x axis in repeated arcs, animating its sprite through
 * numbered frames, and that flies off along z when a player attack hits it. Start sets the
 * direction and calls Jump. Update advances each arc from the height Jump saved. On landing it
 * starts a timer with the OnJump message, which OnMessage turns into another Jump after jumpDelay.
 * _Hit switches Update to the fly-away branch and schedules OnColliderOn to turn the collider back
 * on after one second.
 */
using Engine.Utility;
using Engine.Messaging;
using UnityEngine;

public class BouncyBeachBall : Enemy
{
    public enum Direction
    {
        Left,
        Right
    }

    //timer messages
    private const string OnJump = "BouncyBeachBall.OnJump";
    private const string OnColliderOn = "BouncyBeachBall.OnColliderOn";

    public Direction initialDirection;

    UISprite _sprite;
    ProjectilePath _path;
    bool _isJumping = false;
    float _time;
    float _jumpPosY = 0f;
    bool _isMovingLeft = true;
    bool _isFlyingAway = false;
    Vector3 _originBeforeFly;

    public float jumpDelay = 0.1f;
    public float jumpTime = 0.5f;
    public float horizontalSpeed = 1.0f;
    
    //called from our timer
    public void Jump ()
    {
        // Records the starting height so each frame sets y to this baseline plus the path offset,
        // instead of adding to the current position.
        _isJumping = true; 
		_time = 0;
        _jumpPosY = transform.position.y;
    }
    
    public override void OnMessage(string message, object data)
    {
        base.OnMessage(message, data);

        if (message == OnJump)
        {
            Jump();
        }
        else if (message == OnColliderOn)
        {
            collider.enabled = true;
        }
    }

    protected override void Awake()
    {
        base.Awake();
        _sprite = GetComponentInChildren<UISprite>();
    }

    protected override void Start ()
    {
        base.Start();

        _isMovingLeft = initialDirection == Direction.Left;
        Jump();
    }

    protected override void OnTriggerEnter(Collider colliderObject)
    {
        base.OnTriggerEnter(colliderObject);

        if (colliderObject.gameObject.layer == LayerMask.NameToLayer ("PlayerAttack"))
        {
            _Hit();
        }
    }

    void Update ()
    {
        if (_isJumping)
        {
            _time += Time.deltaTime;
            // The path's Time property decides both the animation fraction and the moment the arc
            // ends.
            _path = new ProjectilePath(jumpTime, Vector3.zero, Vector3.zero, 9.8f);
            Vector3 position = transform.position;
            position.x += (_isMovingLeft ? -1 : 1) * horizontalSpeed * Time.deltaTime;
            position.y = _jumpPosY;
            position.y += _path.ProjectilePosition (_time).y;
            transform.position = position;

            // Drops the last character of the sprite name, so names must end in a single-digit
            // frame number.
            string baseName = _sprite.spriteName.Substring (0, _sprite.spriteName.Length - 1);
            float percentJump = _time / _path.Time;
            // Splits the arc into thirds. Halfway, percentJump 0.5 gives frame 1, and moving left
            // mirrors it to 2. A 3 from either branch wraps to 0, so suffixes stay 1 to 3.
            int frame = Mathf.Min (3, (int) (percentJump * 3));
            if (_isMovingLeft)
            {
                frame = 3 - frame;
            }
            if (frame >= 3)
            {
                frame = 0;
            }
            baseName += (frame + 1);
            if (_sprite.spriteName != baseName)
            {
                _sprite.spriteName = baseName;
                _sprite.MakePixelPerfect();
            }

            // On landing, snaps y back to the baseline, shows frame 4 and waits jumpDelay before
            // the next jump.
            if (_time >= _path.Time)
            {
                _time = 0;
                _isJumping = false;
                baseName = _sprite.spriteName.Substring (0, _sprite.spriteName.Length - 1);
                _sprite.spriteName = baseName + 4.ToString ();
                _sprite.MakePixelPerfect ();
                position.y = _jumpPosY;
                transform.position = position; 
                TimerManager.GetInstance ().StartTimer (jumpDelay, this, OnJump);
            }
        }
        else if (_isFlyingAway)
        {
            _time += Time.deltaTime;
            Vector3 position = _originBeforeFly;
            Vector2 positionOut = _path.ProjectilePosition (_time);
            // The path's x becomes depth along z, so the ball recedes from where it stood when
            // hit.
            position += Vector3.forward * positionOut.x;
            position.y += positionOut.y;
            transform.position = position;
        }
    }

    void _Hit ()
    {
        // With the collider off, no further hits register during the flight until the OnColliderOn
        // timer re-enables it.
        collider.enabled = false;
        _isJumping = false;
        _isFlyingAway = true;
        _originBeforeFly = transform.position;
        _path = new ProjectilePath (_originBeforeFly, _originBeforeFly + Vector3.forward * 50, 4f, 9.8f);
        _time = 0;
        Sparks quickHit = Sparks.PlayQuickHit (transform.parent, transform.position);
        quickHit.transform.localScale = transform.localScale;
        TimerManager.GetInstance().StartTimer(1f, this, OnColliderOn);
    }
}
