/*
 * Runs a list of states side by side: all are processed in insertion order on each Process, Push
 * enters a state at once, and Pop exits it.
 */
using UnityEngine;
using System.Collections.Generic;
using Engine.StateMachine;
using System;

public class ParallelStateMachine : IDisposable {	
	private List<State> _states = new List<State>();
	
	public ParallelStateMachine() {
	}
	
	public virtual void Process () {
		// Copying lets a state pop itself or push others during Process; newly pushed states are
		// processed from the next call.
		State[] copyOfStates = _states.ToArray();
		foreach(State state in copyOfStates) {
			state.Process();
		}
	}
	
	public void Push(State state) {
		_states.Add(state);
		state.Enter();
	}
	
	public void Pop(int stateIndex) {
		// An index at or past the count is ignored.
		if(stateIndex < _states.Count) {
			Pop(_states[stateIndex]);
		}
	}
	
	public void Pop(State state) {
		if(_states.Contains(state)) {
			_states.Remove(state);
			state.Exit();
		}
	}
	
	public void PopAll() {
		while(_states.Count > 0) {
			Pop(0);
		}
	}
	
	public void DistributeMessageToStates(string message, object data = null) {
		State[] states = _states.ToArray();
		foreach(State state in states) {
			state.OnMessage(message, data);
		}
	}
	
	public virtual void Dispose() {
		PopAll();
	}
	
	public int NumState { get { return _states.Count; } }
	public List<State> States { get { return _states; } }
}
