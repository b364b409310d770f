/*
 * A UITweener that blends the light's colour from one colour to another by the tween factor. Begin
 * starts from the light's current colour.
 */
using UnityEngine;


public class TweenLightColor : UITweener
{
	public Color from;
	public Color to;
	
	
	protected override void OnUpdate( float factor, bool isFinished )
	{
		light.color = Color.Lerp( from, to, factor );
	}
	
	
	static public TweenLightColor Begin( GameObject go, float duration, Color color, bool makeNew = false )
	{
		TweenLightColor comp = UITweener.Begin<TweenLightColor>( go, duration, makeNew );
		comp.from = comp.light.color;
		comp.to = color;
		comp.duration = duration;
		
		// A duration of zero or less sets the target colour at once and turns the tween off.
		if( duration <= 0.0f )
		{
			comp.Sample( 1.0f, true );
			comp.enabled = false;
		}
		return comp;
	}
	
}
