/*
 * Tweens the width and height of the UISprite on the same GameObject from a start size to a target
 * size. Begin uses the sprite's current localSize as the start size.
 */
using UnityEngine;


public class TweenSpriteSize : UITweener
{
	public Vector2 from;
	public Vector2 to;
	
	private UISprite _sprite;

	
	public UISprite cachedSprite
	{
		get {
			if( _sprite == null )
				_sprite = GetComponent<UISprite>();
			
			return _sprite;
		}
	}
	
	
	public Vector2 SpriteSize
	{
		get {
			return cachedSprite.localSize;
		}
		set {
			// The size is cut to whole numbers, so 10.7 becomes 10.
			cachedSprite.SetDimensions( (int)value.x, (int)value.y );
		}
	}
	
	
	protected override void OnUpdate( float factor, bool isFinished )
	{
		// For example, from (0,0), to (100,50) and factor 0.5 give (50,25).
		SpriteSize = from + ( to - from ) * factor;
	}
	
	
	static public TweenSpriteSize Begin( GameObject go, float duration, Vector2 size, bool makeNew = false )
	{
		TweenSpriteSize comp = UITweener.Begin<TweenSpriteSize>( go, duration, makeNew );
		comp.from = comp.cachedSprite.localSize;
		comp.to = size;
		
		// A duration of zero or less applies the final size at once and disables the tween.
		if( duration <= 0.0f )
		{
			comp.Sample( 1.0f, true );
			comp.enabled = false;
		}
		return comp;
	}
		
}
