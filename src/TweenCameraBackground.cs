/*
 * A UITweener that blends the camera's background colour from one colour to another by the tween
 * factor. Begin uses the camera's current background colour as the start colour.
 */
using UnityEngine;


public class TweenCameraBackground : UITweener
{
	public Color from;
	public Color to;
	
	
	protected override void OnUpdate( float factor, bool isFinished )
	{
		camera.backgroundColor = Color.Lerp( from, to, factor );
	}
	
	
	static public TweenCameraBackground Begin( GameObject go, float duration, Color color, bool makeNew = false )
	{
		TweenCameraBackground comp = UITweener.Begin<TweenCameraBackground>( go, duration, makeNew );
		comp.from = comp.camera.backgroundColor;
		comp.to = color;
		comp.duration = duration;
		
		// A duration of zero or less applies the final colour at once and disables the tween.
		if( duration <= 0.0f )
		{
			comp.Sample( 1.0f, true );
			comp.enabled = false;
		}
		return comp;
	}
	
}
