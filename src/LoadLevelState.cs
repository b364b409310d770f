/*
 * Loads a level on Enter and reports OnDone with a LoadLevelStateData carrying the level name,
 * animation flag and challenge flag. Completion is reported either when the 0.1 s timer calls back
 * through OnMessage or when Process sees that no level is loading.
 */
using UnityEngine;

using Engine.Messaging;
using Engine.Utility;

public class LoadLevelState : Engine.StateMachine.State {
	public class LoadLevelStateData {
		public string levelName;
		public bool playAnimation;
		public bool isChallenge;
		
		public LoadLevelStateData() {}
		// Enters the level with no intro animation, outside challenge mode.
		public LoadLevelStateData(string lvl) : this(lvl, false, false) {}
		
		public LoadLevelStateData(string lvl, bool playAnim, bool challenge) {
			levelName = lvl;
			playAnimation = playAnim;
			isChallenge = challenge;
		}
	}
	
	public static string OnDone = "LoadLevelState.OnDone";
	private LoadLevelStateData _data;
	private TimerManager.Timer _timer;
	
	public LoadLevelState(IMessageReceiver observer, string levelName, bool playAnimation, bool isChallenge) : base(observer) {
		//create load level data obj to pass to next level
		_data = new LoadLevelStateData();
		_data.levelName = levelName;
		_data.playAnimation = playAnimation;
		_data.isChallenge = isChallenge;
	}
	
	public override void Enter() {
		base.Enter();
		Application.LoadLevel(_data.levelName);

		_timer = TimerManager.GetInstance().StartTimer(0.1f, this, OnDone);
	}
	
	public override void Process() {
		base.Process();

		// While no level is loading, Process cancels a still-running timer and sends OnDone again
		// each time it runs, until the state stops being processed.
		if(!Application.isLoadingLevel) {
			if(_timer != null && _timer.IsRunning) {
				_timer.Cancel();
			}
			
			_observer.OnMessage(OnDone, _data);
		}
	}
	
	public override void OnMessage(string message, object data) {
		base.OnMessage(message, data);
		
		if(message == OnDone) {
			_observer.OnMessage(OnDone, _data);
		}
	}
}
