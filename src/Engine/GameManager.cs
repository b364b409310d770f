/*
 * Abstract singleton game manager that must handle messages; T names the concrete subclass.
 */
using UnityEngine;
using Engine.Utility;
using Engine.Messaging;

namespace Engine {
	public abstract class GameManager<T> : Singleton<T>, IMessageReceiver where T : GameManager<T> {
		public abstract void OnMessage(string message, object data);			
	}
}
