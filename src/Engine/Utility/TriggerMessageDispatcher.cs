/*
 * Forwards physics trigger enter, stay and exit events to an Actor as messages, passing this
 * component as the data. Before each message it sets hitCollider, so the receiver can read which
 * collider caused the event. An empty requiredTag accepts a collider with any tag.
 */
using UnityEngine;
using Engine.Utility;


namespace Engine.Utility
{
	public class TriggerMessageDispatcher : MonoBehaviour
	{
		public Actor actorMsgReceiver;
		public bool disableOnEnter;
		public bool disableOnExit;
		public string msgOnTriggerEnter;
		public string msgOnTriggerStay;
		public string msgOnTriggerExit;
		public Collider hitCollider;
		public string requiredTag = "Player";
		
		private void OnTriggerEnter(Collider collider)
		{
			if(actorMsgReceiver != null)
			{
				if(requiredTag == string.Empty || collider.tag == requiredTag)
				{
					hitCollider = collider;
					actorMsgReceiver.OnMessage(msgOnTriggerEnter, this);
					
					// The object is deactivated after the message is sent, so the receiver still
					// gets the event.
					if(disableOnEnter)
						gameObject.SetActive(false);
				}
			}
		}
		
		private void OnTriggerStay(Collider collider)
		{
			if(actorMsgReceiver != null)
			{
				if(requiredTag == string.Empty || collider.tag == requiredTag)
				{
					hitCollider = collider;
					
					// Only the stay message is skipped when it is empty; enter and exit messages
					// are sent whatever their value.
					if(msgOnTriggerStay != string.Empty)
						actorMsgReceiver.OnMessage(msgOnTriggerStay, this);	
				}
			}
		}
		
		private void OnTriggerExit(Collider collider)
		{
			if(actorMsgReceiver != null)
			{
				if(requiredTag == string.Empty || collider.tag == requiredTag)
				{
					hitCollider = collider;
					actorMsgReceiver.OnMessage(msgOnTriggerExit, this);
					
					if(disableOnExit)
						gameObject.SetActive(false);
				}
			}
		}
	}
}
