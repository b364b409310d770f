/*
 * Tweens the world position of a transform along one chosen axis only, leaving the other two
 * coordinates as they are each frame. Begin uses the current coordinate on that axis as the start
 * value, and the tween moves to the given target.
 */
using UnityEngine;


/// <summary>
/// Revised TweenPosition to include only a single axis for position of a transform.
/// </summary>
public class TweenPositionAxis : UITweener
{
	public enum Axis
	{
		X = 0,
		Y,
		Z
	}
	
	public Axis axis;
	public float from;
	public float to;
	
	private Transform mTrans;
	
	
	/// <summary>
	/// The transform is looked up once and kept for later reads.
	/// </summary>
	public Transform cachedTransform
	{
		get {
			if( mTrans == null ) mTrans = transform;
			return mTrans;
		}
	}
	
	
	/// <summary>
	/// Reads or writes only the selected axis of the world position; writing leaves the other two
	/// axes as they are.
	/// </summary>
	public float position
	{
		get {
			float val = 0.0f;
		    switch( axis )
		    {
				case Axis.X: val = cachedTransform.position.x; break;
				case Axis.Y: val = cachedTransform.position.y; break;
				case Axis.Z: val = cachedTransform.position.z; break;
			}
			
			return val;
		}
		set {
			Vector3 temp = cachedTransform.position;
		    switch( axis )
		    {
			    case Axis.X: temp.x = value; break;
			    case Axis.Y: temp.y = value; break;
			    case Axis.Z: temp.z = value; break;
		    }
			cachedTransform.position = temp;
		}
	}
	
	
	protected override void OnUpdate( float factor, bool isFinished )
	{
		Vector3 temp = cachedTransform.position;
		
		switch( axis )
	    {
		    // Linear blend of the two values. For example, from 0, to 10 and factor 0.25 give 2.5.
		    case Axis.X: temp.x = ( from * ( 1f - factor ) + to * factor ); break;
		    case Axis.Y: temp.y = ( from * ( 1f - factor ) + to * factor ); break;
		    case Axis.Z: temp.z = ( from * ( 1f - factor ) + to * factor ); break;
	    }
		
		cachedTransform.position = temp;
	}
	
	
	/// <summary>
	/// Starts the tween.
	/// </summary>
	static public TweenPositionAxis Begin( GameObject go, float duration, float pos, Axis axis, bool makeNew = false )
	{
		TweenPositionAxis comp = UITweener.Begin<TweenPositionAxis>( go, duration, makeNew );
		comp.axis = axis;
		// The axis has to be set before position is read, or the start value would come from the
		// wrong axis.
		comp.from = comp.position;
		comp.to = pos;
		
		// A duration of zero or less moves to the target at once and disables the tween.
		if( duration <= 0.0f )
		{
			comp.Sample( 1.0f, true );
			comp.enabled = false;
		}
		return comp;
	}
	
}
