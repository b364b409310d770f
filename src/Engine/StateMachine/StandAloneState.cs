/*
 * Runs one State outside any state machine on its own persistent GameObject: Start enters it, each
 * Update processes it, and destruction exits it.
 */
using UnityEngine;
using Engine.Messaging;

namespace Engine.StateMachine {
	public class StandAloneState : MonoBehaviour, IMessageReceiver {
		public static StandAloneState RunStandAloneState(State state, string destroyMessage) {
			GameObject handleObject = new GameObject("StandAloneState - " + state.GetType().ToString());
			StandAloneState handle = handleObject.AddComponent<StandAloneState>();
			
			handle._state = state;
			handle._observer = state.Observer;
			// The handle becomes the state's observer, so it sees each message before passing it
			// to the original observer.
			handle._state.Observer = handle;
			
			handle._destroyMessage = destroyMessage;

			return handle;
		}
		
		private IMessageReceiver _observer;
		private State _state;
		private string _destroyMessage = string.Empty;
		
		public void OnMessage(string message, object data) {
			_observer.OnMessage(message, data);
			
			// The destroy message is forwarded first; destroying the host then triggers OnDestroy
			// and the state's Exit.
			if(message == _destroyMessage) {
				Destroy(gameObject);
			}
		}
		
		void Start () {
			DontDestroyOnLoad(gameObject);
			_state.Enter();
		}
		
		void Update () {
			_state.Process();
		}
		
		void OnDestroy() {
			_state.Exit();
		}
	}
}
