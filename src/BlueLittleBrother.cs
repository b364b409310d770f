/*
 * Drives this enemy's sprite animation from jump path messages: it freezes one frame while jumping
 * and restarts the animation on landing, timed to the path's visit time.
 */
using UnityEngine;

[RequireComponent(typeof(JumpPath))]
public class BlueLittleBrother : Enemy {
    private UISprite        _sprite;
    private UISpriteAnimation       _anim;
    private JumpPath        _jumpPath;
	public int numAnimCycles = 5;

	protected override void Awake () {
        base.Awake();

        _sprite = GetComponentInChildren<UISprite>();
        _sprite.MakePixelPerfect();

        _anim = GetComponentInChildren<UISpriteAnimation>();
        _jumpPath = GetComponent<JumpPath>();

	}

    public override void OnMessage(string key, object data)
    {
        if (key == JumpPath.OnJump)
        {
            _anim.enabled = false;
            _sprite.spriteName = "spybot_blue_anim_1";
        }
        else if (key == JumpPath.OnLanded)
        {
            _anim.enabled = true;
			// Clamping keeps the frame count below at least one.
			if (numAnimCycles < 0) {
				numAnimCycles = 0;
			}
            // Fits numAnimCycles*2+1 frames into visitTime; for example, 5 cycles over a visitTime
            // of 2 give 11/2 = 5.5 frames per second.
            _anim.framesPerSecond = (numAnimCycles * 2f + 1f) / _jumpPath.visitTime;
            _anim.ResetToBeginning();

            //hack to make it start at the right time
            _anim.currentFrame = 1;
        }
    }
}
