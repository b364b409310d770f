/*
 * Runs one-shot timers that send a message to an IMessageReceiver when they expire. StartTimer
 * registers a Timer, and Update checks every timer once per frame. Expired or cancelled timers are
 * taken out only after that frame's scan has finished. The manager is a Singleton that persists
 * across scene loads. DisableAllActiveTimers and EnableAllActiveTimers pause and resume one shared
 * set of timers, so they are meant to be called in pairs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Engine.Utility;
using Engine.Messaging;


namespace Engine.Utility
{
	public class TimerManager : Singleton<TimerManager>
	{
		public class Timer
		{
			public float timeout;
			public IMessageReceiver receiver;
			public string message;
			public object data;
			
			private float _startTime;
			private float _pauseTime;
			private float _initialTimeout;
			private bool _isRunning;
			private bool _isPaused;

			// Properties.
			public bool IsRunning { get { return _isRunning; } }
			public bool IsPaused { get { return _isPaused; } }
			/// <summary>
			/// Remaining time is measured from _startTime. While the timer is paused, the clock
			/// stays frozen at _pauseTime.
			/// </summary>
			public float TimeRemaining
			{
				get {
					if(_isPaused)
						return _startTime + timeout - _pauseTime;
					
					return (_startTime + timeout) - Time.time;	
				}
			}
			
			// Methods.
			public Timer(float timeout)
			{
				_initialTimeout = timeout;
				_isRunning = true;
				_startTime = Time.time;
			}
			
			public void Pause()
			{
				if(!_isPaused)
				{
					_isPaused = true;
					_pauseTime = Time.time;
				}
			}
			
			public void Resume()
			{
				if(_isPaused)
				{
					// Worked example: a timer starts at t=10, is paused at 12 and resumed at 20.
					// The start becomes 18, so at t=20 it still has 3 of its 5 seconds left.
					_isPaused = false;
					
					// modifies the start time to account for the pause time
					_startTime = _startTime + (Time.time - _pauseTime);
				}
			}
			
			public void Cancel()
			{
				_isRunning = false;
			}
			
			public void Reset()
			{
				_startTime = Time.time;
			}
			
			public void Run()
			{
				// The timer is marked finished before the callback runs, so the receiver sees it
				// as no longer running.
				_isRunning = false;
				
				if (receiver != null)
					receiver.OnMessage(message, data);
			}
		}
		
		private bool _isDestroy;
		private List<Timer> _timers = new List<Timer>();
		private List<Timer> _removeTimers = new List<Timer>();
		private List<Timer> _enabledTimersOnDisable = new List<Timer>();

		// Overrides.
		protected override void Awake()
		{
			base.Awake();
			// Keeps the manager and its pending timers alive when a new scene is loaded.
			DontDestroyOnLoad(this);
		}
		
		private void Update()
		{
			_removeTimers.Clear();
			
			// Copy the time list in case a timer adds another.
			Timer[] timers = new Timer[_timers.Count];
			// Timers started from inside a callback go into _timers but not into this copy, so
			// they are first checked on the next frame.
			_timers.CopyTo(timers);
			
			for(int x=0; x<timers.Length; ++x)
			{
				Timer timer = timers[x];
				
				if( timer.IsRunning && !timer.IsPaused )
				{
					if(timer.TimeRemaining <= 0)
					{
						_removeTimers.Add(timer);
						
						// A timer with no receiver is still removed once it expires; it simply
						// sends nothing.
						if (timer.receiver != null)
							timer.Run();
					}
				}
				else if (!timer.IsRunning )
				{
					_removeTimers.Add(timer);
				}
			}
			
			// Removal happens after the loop so that the list is never changed while it is being
			// scanned.
			for(int x=0; x<_removeTimers.Count; ++x)
			{
				_timers.Remove(_removeTimers[x]);
			}
		}
		
		public Timer StartTimer(float timeout, IMessageReceiver receiver, string message)
		{
			return StartTimer(timeout, receiver, message, null);
		}
		
		public Timer StartTimer(float timeout, IMessageReceiver receiver, string message, object data)
		{
			Timer timer = new Timer(timeout);
		    timer.timeout = timeout;
			timer.receiver = receiver;
			timer.message = message;
			timer.data = data;
			_timers.Add(timer);
			return timer;
		}
		
		public void CancelTimer(Timer timer)
		{
			// Cancelling only marks the timer. It stays in the list until the next Update takes it
			// out.
			timer.Cancel();
		}
		
		public void CancelTimersWithMessage(string message)
		{
			foreach( Timer timer in _timers )
			{
				if( timer.message == message )
				{
					timer.Cancel();
				}
			}
		}
		
		public void DisableAllActiveTimers( List<string> ignoreMessages = null ) 
		{
			_enabledTimersOnDisable.Clear();
			foreach( Timer timer in _timers )
			{
				if( !timer.IsPaused && timer.IsRunning ) 
				{
					// A null or empty ignore list pauses every running, unpaused timer. Otherwise,
					// timers whose message is on the list keep running.
					if( ignoreMessages == null || ignoreMessages.Count == 0 || ignoreMessages.Contains( timer.message ) == false ) 
					{
						_enabledTimersOnDisable.Add(timer);
					}
				}
			}

			foreach( Timer timer in _enabledTimersOnDisable ) 
			{
				timer.Pause(); 
			}
		}
		
		public void EnableAllActiveTimers() 
		{
			// Only the timers paused by DisableAllActiveTimers are resumed; timers the caller
			// paused directly stay paused.
			foreach( Timer timer in _enabledTimersOnDisable ) 
			{
				timer.Resume(); 
			}
			
			_enabledTimersOnDisable.Clear();
		}
		
		void OnDestroy()
		{
			_isDestroy = true;
		}
		
		void OnApplicationQuit()
		{
			_isDestroy = true;
		}
	}
}
