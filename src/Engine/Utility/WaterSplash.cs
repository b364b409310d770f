/*
 * Spawns a splash animation where a collider enters the water trigger. _CreateSplash places a copy
 * of splashTemplate on the trigger's top surface and queues its sprite animation. Update later
 * starts that animation, plays a sound and schedules a timed message whose handler destroys the
 * splash.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Engine.Messaging;
using Engine.Audio;

namespace Engine.Utility
{
public class WaterSplash : MonoBehaviour, IMessageReceiver
{
	private const string OnSplashDone = "WaterSplash.OnSplashDone";
	
	public GameObject splashTemplate;
	
	private Queue<UISpriteAnimation> _anims = new Queue<UISpriteAnimation>();
	
	void Update()
	{
		while (_anims.Count > 0)
		{
			// Waits until the front animation reports frames; a zero stops draining and leaves the
			// rest queued for a later frame.
			if (_anims.Peek().frames > 0)
			{
				UISpriteAnimation anim = _anims.Dequeue();
				anim.ResetToBeginning();
				// Clip length in seconds, e.g. 12 frames at 24 fps gives a 0.5 s timer.
				float time = (float)anim.frames / anim.framesPerSecond;
				Singleton<TimerManager>.GetInstance().StartTimer(time, this, OnSplashDone, anim.gameObject);
				if (Application.loadedLevelName != "Mockups")
				{
					Singleton<AudioManager>.GetInstance().PlayClip("splash");
				}
			}
			else
			{
				break;
			}
		}
	}
	
	void OnTriggerEnter(Collider otherCollider)
	{
		if (otherCollider.transform.position.y > transform.position.y ||
		   otherCollider.GetComponent<ConveyorIgnore>() != null)
		{
			_CreateSplash(otherCollider);
		}
	}
	
	void _CreateSplash(Collider otherCollider)
	{
		if (splashTemplate == null)
		{
			return;
		}
		
		Vector3 pos = otherCollider.transform.position;
		pos.y = transform.position.y;
		// Top face of the box collider: the water's origin height plus half its size plus its
		// center offset; the cast requires the collider to be a BoxCollider.
		pos.y += ((BoxCollider)collider).size.y * 0.5f;
		pos.y += ((BoxCollider)collider).center.y;
		
		GameObject obj = Instantiate(splashTemplate) as GameObject;
		obj.transform.parent = transform;
		obj.transform.position = pos;
		
		UISpriteAnimation anim = obj.GetComponentInChildren<UISpriteAnimation>();
		
		_anims.Enqueue(anim);
	}
	
	
	//IMessageReceiver implementation
	public void OnMessage(string message, object data)
	{
		if (message == OnSplashDone)
		{
			Destroy(data as GameObject);
		}
	}
}
}
