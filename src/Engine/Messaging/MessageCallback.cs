/*
 * Stores a receiver, method name and argument for a later call; Send uses Unity's SendMessage to
 * invoke the method named by message.
 */
using UnityEngine;

namespace Engine.Messaging {
	public class MessageCallback {
		private GameObject receiver;
		private string message;
		private object data;
		
		public MessageCallback(GameObject receiver, string message, object data)
		{
			this.receiver = receiver;
			this.message = message;
			this.data = data;
		}
		
		public void Send() {
			receiver.SendMessage(message, data);
		}
	}
}
