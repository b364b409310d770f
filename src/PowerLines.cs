/*
 * Shocks any Actor that enters its trigger and shakes the attached ropes. On entry it messages the
 * actor, then schedules three timer messages. At 0.01 s OnMessage disables the trigger, shortens
 * each rope's first segment and spawns sparks. At 2 s it restores the saved lengths, and at 5 s it
 * re-enables the trigger.
 */
using Engine.Audio;
using Engine.Messaging;
using Engine.Utility;
using UnityEngine;
using System.Collections.Generic;

public class PowerLines : MonoBehaviour, IMessageReceiver
{
    public static string OnHitPowerLines = "PowerLines.OnHitPowerLines";
	private const string OnShakeLines = "PowerLines.OnShakeLines";
	private const string OnResetLines = "PowerLines.OnResetLines";
    private const string OnEnableCollider = "PowerLines.OnEnableCollider";
	
    public List<UltimateRope> ropes;
	
	/// <summary>
	/// Each rope's first-segment length to restore after the shake.
	/// </summary>
	private Dictionary<UltimateRope, float> _origLen = new Dictionary<UltimateRope, float>();
	
	void Start()
	{
		collider.isTrigger = true;
	}

	void OnTriggerEnter(Collider other)
	{
        // Several entries before the 0.01 s timer fires each schedule their own set of three
        // timers.
        if (other.GetComponent<Actor>() != null)
        {
		    // Send signal to game.
		    other.gameObject.OnMessage(OnHitPowerLines);
		
		    // Shake lines.
		    Singleton<TimerManager>.GetInstance().StartTimer(.01f, this, OnShakeLines);
		
		    // Revert back.
		    Singleton<TimerManager>.GetInstance().StartTimer(2f, this, OnResetLines);
		
        	// Enable collider 3 seconds after
        	Singleton<TimerManager>.GetInstance().StartTimer(5f, this, OnEnableCollider);
        }
	}

	public void OnMessage(string message, System.Object data)
	{
		if (message == OnShakeLines)
		{
			collider.enabled = false;
			
			foreach (UltimateRope rope in ropes)
			{
				if(rope == null){
					continue;	
				}
	 			_origLen[rope] = rope.RopeNodes[0].fLength;
				rope.RopeNodes[0].fLength = 0.5f;
				
				bool hasDynamicSegmentNodes = rope.HasDynamicSegmentNodes();
			    // Regenerate is called after each length change so the rope reflects it.
			    rope.Regenerate(hasDynamicSegmentNodes);



 			}
			
			//Create particles.
			GameObject particles = Instantiate(Resources.Load("Prefabs/Spark particles") as GameObject) as GameObject;
			particles.transform.position = transform.position;
			Destroy(particles, 3);
		}
		else if (message == OnResetLines)
		{
			foreach (UltimateRope rope in ropes)
			{
				if(rope == null){
					continue;	
				}
				
				// The length is read from the dictionary filled by the shake, so every rope reset
				// here must have been shaken first.
				rope.RopeNodes[0].fLength = _origLen[rope];
				
				bool hasDynamicSegmentNodes = rope.HasDynamicSegmentNodes();
				rope.Regenerate(hasDynamicSegmentNodes);
 			}
		}
		else if (message == OnEnableCollider)
		{
			collider.enabled = true;	
		}
	}
}
