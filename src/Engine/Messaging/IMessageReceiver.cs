/*
 * Defines the engine's message callback, plus a GameObject extension that forwards a message to
 * each of its components implementing it.
 */
using UnityEngine;

namespace Engine.Messaging {
	public interface IMessageReceiver {
		void OnMessage(string message, object data);
	}
	
	public static class IMessageReceiverExt {
		public static void OnMessage(this GameObject go, string message, object data = null) {
			MonoBehaviour[] behaviours = go.GetComponents<MonoBehaviour>();
			foreach(MonoBehaviour mb in behaviours) {
				if(mb == null)
					continue;
                // The interface is matched by its simple name rather than by type.
                if(mb.GetType().GetInterface("IMessageReceiver") != null) {
                    (mb as IMessageReceiver).OnMessage(message, data);
                }
			}
		}

		public static void LogUnhandedMessage(string key) {
			Debug.LogWarning("Unhandled message: " + key);
		}
	}
}
