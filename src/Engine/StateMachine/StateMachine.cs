/*
 * Stack of states where only the top one runs. Push defers Enter to the next Process, Pop exits
 * the top and resumes the one below through Return, and messages go either to the running state or
 * to every stacked state.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Engine.Messaging;
using Engine.StateMachine;
using System;

namespace Engine.StateMachine {
	public class StateMachine : IDisposable {	
		private Stack<State> _states = new Stack<State>();
		
		private State _currentState;
		/// <summary>
		/// True between a Push and the Process that enters the new top.
		/// </summary>
		private bool _hasNewState;
		
		public StateMachine() {
			_hasNewState = false;
		}
		
		public virtual void Process() {
			if(_states.Count > 0) {
				if(_hasNewState)
				{
					_hasNewState = false;
					_currentState = _states.Peek();
					// If several states are pushed before one Process, only the top is entered;
					// those under it never get Enter.
					_currentState.Enter();
				}
				
				_currentState.Process();
			}
		}
		
		public void Push(State state) {
			_states.Push(state);
			_hasNewState = true;
		}
		
		public void Pop() {
			if(_states.Count > 0) {
				State state = _states.Pop();
				
				if(state != null) {
					// A state popped before the next Process was never entered: it gets no Exit,
					// and the entered state below runs on unless another push is pending.
					if(_hasNewState && state != _currentState) {
						// Example: A is running, then B is pushed and popped before Process. The
						// top is A again, so the flag clears and A continues with no Return.
						_hasNewState = _states.Count > 0 && _states.Peek() != _currentState;
						return;
					}
					
					state.Exit();
					
					_currentState = null;
					
					if(!_hasNewState && _states.Count > 0) {
						_currentState = _states.Peek();
						_currentState.Return();
					}
				}
			}
		}
		
		public void PopAll() {
			while(_states.Count > 0) {
				State state = _states.Pop();
				state.Exit ();
			}
			_currentState = null;
		}
		
		public State Peek() {
			// Between a Push and the next Process, this still returns the running state, not the
			// new top.
			if(_currentState != null)
				return _currentState;
			
			if(_states.Count > 0)
				return _states.Peek();

			return null;
		}
		
		public void DistributeMessageToTopState(string message, object data = null) {
			State state = Peek();
			
			if(state != null)
				state.OnMessage(message, data);
		}
		
		public void DistributeMessageToAllStates(string message, object data = null) {
			State[] states = _states.ToArray();
			foreach(State state in states)
				state.OnMessage(message, data);
		}
		
		public virtual void Dispose() {
			PopAll();
		}

		public int NumState { get { return _states.Count; } }
	}
}
