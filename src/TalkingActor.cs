/*
 * Keeps an Actor's sprite flashing and animating only while it speaks. Awake finds the sprite and
 * switches its FlashingSprite and UISpriteAnimation off. OnSpeak switches them on or off with the
 * speaking flag.
 */
using Engine.Utility;
using UnityEngine;

public class TalkingActor : Actor 
{
	public UISprite sprite;
	private FlashingSprite _flashingSprite;
	private UISpriteAnimation _sprAnim;
	
	protected virtual void Awake()
	{
		if( sprite == null )
		{
			sprite = GetComponent<UISprite>();
		}
		
		if( sprite != null )
		{
			_flashingSprite = sprite.GetComponent<FlashingSprite>();
			if( _flashingSprite != null )
			{
				_flashingSprite.enabled = false;
			}
			
			_sprAnim = sprite.GetComponent<UISpriteAnimation>();
			if( _sprAnim != null )
			{
				_sprAnim.enabled = false;
			}
		}
	}
	
	public override void OnSpeak( bool isSpeaking )
	{
		base.OnSpeak (isSpeaking);
		if( _flashingSprite != null )
		{
			_flashingSprite.enabled = isSpeaking;
			// The sprite itself is hidden while silent, but only when it has a FlashingSprite.
			sprite.enabled = isSpeaking;
		}
		
		if( _sprAnim != null )
		{
			_sprAnim.enabled = isSpeaking;
		}
	}
}
