/*
 * Plays a series of intro clips once, then cycles through the loop clips. Each clip is fetched by
 * name from AudioManager, and a TimerManager timer schedules the next one at the clip's length
 * plus delayBetweenClips. That timer comes back through OnMessage with OnClipDone and calls
 * _PlayNextClip again, and Play and Stop reset the sequence.
 */
namespace Engine.Audio {
	using UnityEngine;
	
	using System.Collections.Generic;
	
	using Engine.Messaging;
	using Engine.Utility;
	
	[RequireComponent(typeof(AudioSource))]
	public class IntroToLoopAudioController : AudioController {
		public List<string> introNames;
		public List<string> loopNames;
		
		public int numLoops = -1;
		
		public float delayBetweenClips;
		
		bool _isLooping = false;
		int _clipIndex = 0;
		
		TimerManager.Timer _timer;
		
		public override void Play(int delay = 0) {
			Stop();
			
			_isLooping = false;
			// At -1, so the first _PlayNextClip pre-increments to index 0.
			_clipIndex = -1;
			
			_timer = TimerManager.GetInstance().StartTimer(delay, this, OnClipDone);
		}
		
		public override void Stop() {
			audio.Stop();
			
			if(_timer != null) _timer.Cancel();
			_timer = null;
			
			_isLooping = false;
			_clipIndex = -1;
		}
		
		public override void OnMessage ( string message, object data = null ) {
			if(message == OnClipDone) {
				_PlayNextClip();
				
				if(data != null) {
					// A true payload notifies observers and then destroys this object.
					if((bool) data == true) {
						_NotifyObservers();
						
						Destroy(gameObject);
					}
				}
			}
		}
		
		public void PlayNext() {
			_PlayNextClip();
		}
		
		void _PlayNextClip() {
			_notifiedObserver = false;
			
			audio.Stop();
			
			if(_timer != null) _timer.Cancel();
			_timer = null;
			
			// With two intro names, the first two calls play intros 0 and 1. The third call
			// switches to looping and plays loopNames[0], and the loop index wraps to 0 after the
			// last loop clip. An empty intro list goes straight to the loops.
			if(!_isLooping) {
				if(_clipIndex + 1 < introNames.Count) {
					audio.clip = AudioManager.GetInstance().GetClip(introNames[++_clipIndex]);
				}
				else {
					_isLooping = true;
					_clipIndex = -1;
				}
			}
			
			if(_isLooping) {
				if(_clipIndex + 1 >= loopNames.Count) _clipIndex = -1;
				
				audio.clip = AudioManager.GetInstance().GetClip(loopNames[++_clipIndex]);
			}
			
			audio.Play();
			
			// The timer fires 0.01 s before the clip length plus gap.
			_timer = TimerManager.GetInstance().StartTimer(audio.clip.length + delayBetweenClips - 0.01f, this, OnClipDone);
		}
		
		protected override void OnDestroy () {
			base.OnDestroy ();
			
			if(_timer != null) _timer.Cancel();
			_timer = null;
		}
		
	}
}
