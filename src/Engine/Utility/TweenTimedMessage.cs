/*
 * Sends the strings in messages to receiver in order, one at start and then one every delay
 * seconds, wrapping back to the first.
 */
using UnityEngine;

namespace Engine.Utility
{
public class TweenTimedMessage : MonoBehaviour
{
	public string[] messages;
	public GameObject receiver;
	public float delay;
	
	private int index = 0;
	private float time;
	
	void Start()
	{
		_Next();
		time = delay;
	}
	
	void Update()
	{
		time -= Time.deltaTime;
		if (time <= 0)
		{
			// Makes up for any missed time.
			time += delay;
			_Next();
		}
	}
	
	void _Next()
	{
		receiver.SendMessage(messages[index++]);
		index = index % messages.Length;
	}
}
}
