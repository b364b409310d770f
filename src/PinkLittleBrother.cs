/*
 * Enemy that switches its child sprite between two frames on JumpPath messages, one at the jump
 * and one on landing; the base handler is not called.
 */
using UnityEngine;

[RequireComponent(typeof(JumpPath))]
public class PinkLittleBrother : Enemy {
	
	private UISprite _sprite;
	
	protected override void Awake() {
		base.Awake();		
		_sprite = GetComponentInChildren<UISprite>();
		_sprite.MakePixelPerfect();
	}
	
	public override void OnMessage (string key, object data)
	{
		if (key == JumpPath.OnJump) {
			_sprite.spriteName = "spybot_pink_anim_1";
		}
		else if (key == JumpPath.OnLanded) {
			_sprite.spriteName = "spybot_pink_anim_2";
		}
	}
}
