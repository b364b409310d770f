/*
 * MonoBehaviour with empty message and speaking hooks; BaseController.Move ignores hits on
 * colliders carrying one.
 */
using UnityEngine;
using Engine.Messaging;

namespace Engine.Utility {
	public abstract class Actor : MonoBehaviour, IMessageReceiver {
		public virtual void OnMessage(string message, object data = null) {}
		public virtual void OnSpeak(bool isSpeaking = true) {}
	}
}
