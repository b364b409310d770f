/*
 * Flips the sprite horizontally each frame so it faces the player along x, re-fetching the sprite
 * or player whenever either is missing.
 */
using UnityEngine;
using Engine.Utility;

[RequireComponent(typeof(UISprite))]
public class AlwaysFacePlayerViaXPosition : BaseAI
{
	private Player _player;
	private UISprite _sprite;
	/// <summary>
	/// When true, the sprite is flipped while the player is to its right; false inverts that rule.
	/// </summary>
	public bool isToTheRightFacingLeft = true;
	
	protected override void Start()
	{
		base.Start();
		_player = Rennomex.GetInstance().GetPlayer();
		_sprite = GetComponent<UISprite>();
	}
	
	private void Update()
	{
		if( _sprite == null )
		{
			_sprite = GetComponent<UISprite>();
		}
		
		if( _player != null && _sprite != null )
		{
			// Only the sign of p.x matters: player at x=5 and this object at x=2 give p.x=3, so
			// the sprite faces right.
			var p = _player.transform.position - transform.position;
			bool facingTheRight = p.x > 0;
			if( isToTheRightFacingLeft == false )
			{
				facingTheRight = !facingTheRight;
			}
			_sprite.flip = facingTheRight ? UIBasicSprite.Flip.Horizontally : UIBasicSprite.Flip.Nothing;
		}
		else
		{
			_player = Rennomex.GetInstance().GetPlayer();
		}
	}
	
	private void OnEnable()
	{
		// Applies the facing at once on enable instead of waiting for the next Update.
		Update();
	}
	
	public bool IsToTheRightFacingLeft
	{
		get
		{
			return isToTheRightFacingLeft;
		}
		set
		{
			isToTheRightFacingLeft = value;
			Update();
		}
	}
}
