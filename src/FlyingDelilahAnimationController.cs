/*
 * Plays sounds and effects for a flying character through public On* methods called from outside,
 * and shortens then restores the first segment of its rope. OnZap plays a sound, spawns sparks
 * that are destroyed after three seconds and flags a shortening. OnMessage flags the restore when
 * the timer message arrives. Update applies whichever rope change is pending and regenerates the
 * rope.
 */
using UnityEngine;
using Engine.Messaging;
using Engine.Utility;
using Engine.Audio;

public class FlyingDelilahAnimationController : MonoBehaviour, IMessageReceiver 
{
    private const string OnResetRope = "FlyingDelilahAnimationController.OnResetRope";
	public UltimateRope rope;
	private bool _resetRope;
	private bool _makeShort;
	private float _origLen;
	private bool _isShort;
	
	public string zapSound = "electrocute";
	public string landedSound = "player_land";
	public string chipSound = "flying_delilah";
	public string flapSound = "paper";
	
	void Update()
	{
		// Each flag clears before it is acted on, so every OnZap or OnResetRope request causes
		// exactly one rope change and one regenerate.
		if(_resetRope){
			_resetRope = false;
			
			// A zap shortens the first segment to 1, and the timer message one second later
			// restores the saved length. A zap while still short keeps the length saved first.
			if(_makeShort){
				if(rope != null){
					if(!_isShort){
						_origLen = rope.RopeNodes[0].fLength;
					}
					rope.RopeNodes[0].fLength = 1f;
				}
				_isShort = true;
				_makeShort = false;
				Singleton<TimerManager>.GetInstance().StartTimer(1, this, OnResetRope);
			}else{
				if(rope != null){
 					rope.RopeNodes[0].fLength = _origLen;
				}
				_isShort = false;
			}
			
			// When rope is null, only the flags and the timer change and nothing is rebuilt.
			if(rope != null){
				bool hasDynamicSegmentNodes = rope.HasDynamicSegmentNodes();
			    rope.Regenerate(hasDynamicSegmentNodes);
			}
		}
	}
	
	//IMessageReceiver implementation
    public void OnMessage(string message, System.Object data = null){
		if(message == OnResetRope){
			_resetRope = true;
			_makeShort = false;
		}
    }
	
	//Use these to call programmatically
	public void OnZap()
	{ 
		AudioManager.GetInstance().PlayClip(zapSound); 
		
		//Create particles.
		GameObject particles = Resources.Load("Prefabs/Spark particles") as GameObject;
		particles = Instantiate(particles) as GameObject;
		particles.transform.position = transform.position;
		Destroy(particles, 3);
		
		_resetRope = true;
		_makeShort = true;
	}
    public void OnLanded()
    {
        AudioManager.GetInstance().PlayClip(landedSound);
    }

    public void OnFlip()
    {
        gameObject.GetComponent<UISprite>().flip = UISprite.Flip.Horizontally;
    }

    public void OnUnflip()
    {
        gameObject.GetComponent<UISprite>().flip = UISprite.Flip.Nothing;
    }

    public void OnChirp()
    {
        // The returned sound object is parented here so it moves with the character.
        Component soundObject = AudioManager.GetInstance().PlayClip(chipSound);
        soundObject.transform.parent = transform;
    }
	
	public void OnFlap()
	{
		AudioManager.GetInstance().PlayClip(flapSound);
	}
}
