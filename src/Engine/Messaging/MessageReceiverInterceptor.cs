/*
 * When its OnInterceptMessage is invoked by name, relays the stored message and data to another
 * GameObject's receivers; a null or destroyed receiver tests false and is skipped.
 */
using UnityEngine;

namespace Engine.Messaging {
	public class MessageReceiverInterceptor : MonoBehaviour {
		public GameObject receiver;
		public string message;
		public object data;
		
		public void SetReceiver(GameObject receiver, string message, object data = null) {
			this.receiver = receiver;
			this.message = message;
			this.data = data;
		}
		
		void OnInterceptMessage() {
			if(receiver)
				IMessageReceiverExt.OnMessage(receiver, message, data);
		}
	}
}
