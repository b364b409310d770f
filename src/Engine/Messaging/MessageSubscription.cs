/*
 * Persistent singleton message bus: receivers subscribe to a message string, and Dispatch (or
 * OnMessage, which forwards to it) calls each subscriber of that string. The table is created in
 * Awake, so Subscribe and Dispatch need Awake to have run.
 */
using UnityEngine;
using System.Collections.Generic;
using Engine.Messaging;
using Engine.Utility;

namespace Engine.Messaging {
	public class MessageSubscription : Singleton<MessageSubscription>, IMessageReceiver {
		private Dictionary<string, List<IMessageReceiver>> _messageSubscription;
		
		protected override void Awake () {
			base.Awake();
			_messageSubscription = new Dictionary<string, List<IMessageReceiver>>();
			DontDestroyOnLoad(gameObject);
		}
		
		public void Subscribe(string message, IMessageReceiver subscriber) {
			if(!_messageSubscription.ContainsKey(message)) {
				_messageSubscription.Add(message, new List<IMessageReceiver>());
			}
			// A receiver appears at most once per message, so subscribing twice does not double
			// delivery.
			if(!_messageSubscription[message].Contains(subscriber)) {
				_messageSubscription[message].Add(subscriber);
			}
		}
		
		public void Unsubscribe(string message, IMessageReceiver subscriber) {
			if(_messageSubscription.ContainsKey(message)) {
				_messageSubscription[message].Remove(subscriber);
			}
		}	

		public void Dispatch(string message, object data = null) {
			if(_messageSubscription.ContainsKey(message)) {
				IMessageReceiver[] subscribers = new IMessageReceiver[_messageSubscription[message].Count];
				// Subscribers are copied first so a handler may subscribe or unsubscribe during
				// dispatch; such changes apply from the next Dispatch.
				_messageSubscription[message].CopyTo(subscribers);

				foreach(IMessageReceiver subscriber in subscribers) {
					subscriber.OnMessage(message, data);
				}
			}
		}
		
		public void OnMessage(string message, object data) {
			Dispatch(message, data);	
		}
	}
}
