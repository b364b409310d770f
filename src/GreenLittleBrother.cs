using UnityEngine;
using Engine.Utility;
using Engine.Messaging;
using Engine.Audio;

/// <summary>
/// GreenLittleBrother
/// walks along its path and blows up when the player hits it
/// </summary>
public class GreenLittleBrother : Enemy {
    private const string OnDoneExploding = "GreenLittleBrother.OnDoneExploding";

    private UISprite _sprite;
    private UISpriteAnimation _sprAnim;

    // this is so we can see if we should return to the patrol path.
    private WalkPath _walkPath;

    // No walk path? check for this
    private AlwaysFacePlayerViaXPosition _alwaysFacePlayer;

    private bool _isDying = false;

    protected override void Awake() {
        base.Awake();
        _sprite = GetComponentInChildren<UISprite>();
        _sprAnim = GetComponentInChildren<UISpriteAnimation>();
        _walkPath = GetComponent<WalkPath>();
        _alwaysFacePlayer = GetComponentInChildren<AlwaysFacePlayerViaXPosition>();

        _sprite.MakePixelPerfect();
    }

    public override void OnMessage(string key, object data) {
        // Handles its own messages without calling the base handler.
        if (key == WalkPath.OnDirectionChanged) {
            _OnDirectionChanged((Vector3)data);
        } else if (key == OnDoneExploding) {
            // Rewinding before disabling leaves the legacy animation at its first frame for the
            // next activation.
            animation.Rewind();
            animation.enabled = false;
            gameObject.SetActive(false);
        }
    }

    protected override void OnTriggerEnter(Collider colliderObject) {
        base.OnTriggerEnter(colliderObject);

        if (colliderObject.gameObject.layer == LayerMask.NameToLayer("PlayerAttack")) {
            _Hit();
        }
    }

    private void _OnDirectionChanged(Vector3 direction) {
        // if we have a face player script, don't flip
        if (_alwaysFacePlayer != null) {
            return;
        }

        // A zero x direction keeps the current flip.
        if (direction.x != 0) {
            direction.x /= Mathf.Abs(direction.x);
            if (_sprite != null) {
                _sprite.flip = direction.x > 0 ? UIBasicSprite.Flip.Horizontally : UIBasicSprite.Flip.Nothing;
            }
        }
    }

    private void _Hit( ) {
        // Disabling the collider first stops further hits from re-running the explosion.
        collider.enabled = false;
        _sprAnim.enabled = false;
        _sprite.enabled = false;

        // create a cool little animation for doing something big
        Sparks.PlaySmallExplosion( transform, transform.TransformPoint( Vector3.up * 7f ) );

        // stop walking along the path
        if (_walkPath != null) {
            _walkPath.enabled = false;
        }

        // start the timer so when we're done dying we can hide it
        _isDying = true;
        // After one second the object is hidden through OnDoneExploding.
        TimerManager.GetInstance().StartTimer(1f, this, OnDoneExploding);
    }
}
