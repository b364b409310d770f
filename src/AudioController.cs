/*
 * Plays one named clip through the required AudioSource and reports when that clip has finished.
 * Start and _PlayClip fetch the clip and volume by name from AudioManager, and Start registers the
 * controller with it. A non-looping play starts a TimerManager timer that sends OnClipDone back to
 * this controller after the clip's length; that message notifies every observer once and destroys
 * the game object. Enabling and disabling the component resumes and pauses both the sound and that
 * end timer, and _notifiedObserver keeps each play to a single OnClipDone report, whether the clip
 * ends or the object is destroyed first.
 */
using UnityEngine;

using Engine.Audio;
using Engine.Messaging;

using System.Collections.Generic;
using Engine.Utility;

[RequireComponent(typeof(AudioSource))]
public class AudioController : MonoBehaviour, IMessageReceiver {
    /// <summary>
    /// Sent to this controller by the end timer, and then passed to observers with the controller
    /// as data.
    /// </summary>
    public static string OnClipDone = "AudioController.OnClipDone";
    /// <summary>
    /// Sent to this controller by the timer that Play starts when it is given a delay.
    /// </summary>
    private static string OnPlayClip = "AudioController.OnPlayClip";

    public string audioName;
    public bool loop = false;
    public bool playOnStart = false;
    public bool setVolumeOnStart = true;

    private List<IMessageReceiver> _observers = new List<IMessageReceiver>();
    private TimerManager.Timer _delayTimer;
    private TimerManager.Timer _playTimer;
    private bool _isDestroy;
    /// <summary>
    /// Starts true so that destroying a controller that never played sends no OnClipDone; _PlayClip
    /// sets it to false.
    /// </summary>
    protected bool _notifiedObserver = true;

    protected virtual void Start() {
        audio.clip = AudioManager.GetInstance().GetClip(audioName);

        if(setVolumeOnStart) {
            audio.volume = AudioManager.GetInstance().GetNameVolume(audioName);
        }

        // The game object's name becomes the audio name, because AudioManager.StoreAudioController
        // looks the type up by the object's name.
        name = audioName;
        audio.loop = loop;

        // A controller that AudioManager.PlayClip created is already tracked, so this registration
        // adds nothing for it.
        AudioManager.GetInstance().StoreAudioController(this);

        if(playOnStart) {
            Play();
        }
    }

    /// <summary>
    /// With a zero delay the clip plays at once; otherwise a timer sends OnPlayClip to this
    /// controller after the delay.
    /// </summary>
    public virtual void Play(int delay = 0) {
        if(delay == 0) {
            _PlayClip();
        }
        else {
            _delayTimer = Singleton<TimerManager>.GetInstance().StartTimer(delay, this, OnPlayClip);
        }
    }

    /// <summary>
    /// Clearing the clip keeps OnEnable from restarting a stopped controller. Stop notifies no
    /// observer itself.
    /// </summary>
    public virtual void Stop() {
        audio.Stop();
        audio.clip = null;

        if(_delayTimer != null) {
            _delayTimer.Cancel();
        }
        _delayTimer = null;

        if(_playTimer != null) {
            _playTimer.Cancel();
        }
        _playTimer = null;
    }

    /// <summary>
    /// Only tweens the volume to 0 over the given seconds; playback continues and the object stays
    /// alive.
    /// </summary>
    public void FadeOut(float delay = 1.0f) {
        TweenVolume.Begin(gameObject, delay, 0);
    }

    /// <summary>
    /// When nothing is playing, Play runs first, which can reset the volume from AudioManager; the
    /// tween then runs from that volume to the target.
    /// </summary>
    public void FadeIn(float delay, float volume) {
        if(!IsPlaying) {
            Play();
        }

        TweenVolume.Begin(gameObject, delay, volume);
    }

    public virtual void OnMessage(string message, object data) {
        if(message == OnPlayClip) {
            _PlayClip();
        }
        else if(message == OnClipDone) {
            _NotifyObservers();

            // Observers are notified before destruction; OnDestroy then finds _notifiedObserver
            // set and sends nothing more.
            Destroy(gameObject);
        }
    }

    public void AddObserver(IMessageReceiver observer) {
        _observers.Add(observer);
    }

    public void RemoveObserver(IMessageReceiver observer) {
        _observers.Remove(observer);
    }

    public bool IsPlaying {
        get {
            return audio.isPlaying;
        }
    }

    public float Volume {
        get {
            return audio.volume;
        }

        set {
            audio.volume = value;
        }
    }

    /// <summary>
    /// Length in seconds of the assigned clip, or of the clip AudioManager holds for audioName, or
    /// 0 if neither exists.
    /// </summary>
    public float Time {
        get {
            if(audio.clip != null) {
                return audio.clip.length;
            }
            else {
                AudioClip clip = AudioManager.GetInstance().GetClip(audioName);
                if(clip != null) {
                    return clip.length;
                }
            }

            return 0;
        }
    }

    public bool Loop {
        get {
            return loop;
        }

        set {
            loop = value;
            audio.loop = value;

            // Turning looping off during playback schedules OnClipDone for the rest of the clip; a
            // 10 s clip at 3.5 s gets a 6.5 s timer.
            if(! loop) {
                if(IsPlaying) {
                    if(_playTimer != null) {
                        _playTimer.Cancel();
                    }
                    _playTimer = Singleton<TimerManager>.GetInstance().StartTimer(audio.clip.length - audio.time, this, OnClipDone);
                }
            }
            else {
                // Turning looping on cancels the end timer, so a looping clip is never reported as
                // done.
                if(_playTimer != null) {
                    _playTimer.Cancel();
                }
                _playTimer = null;
            }
        }
    }

    /// <summary>
    /// Only a controller that still holds a clip resumes; AudioManager.ResumeAudio enables the
    /// component to reach this.
    /// </summary>
    void OnEnable() {
        if(audio.clip != null) {
            audio.Play();
            if(_playTimer != null) {
                _playTimer.Resume();
            }
        }
    }

    /// <summary>
    /// AudioManager.PauseAudio disables the component to pause both the sound and the end timer.
    /// </summary>
    void OnDisable() {
        if(audio.clip != null) {
            audio.Pause();
            if(_playTimer != null) {
                _playTimer.Pause();
            }
        }
    }

    protected virtual void OnDestroy() {
        Stop();

        // Skipped while the application quits, and when this play was already reported.
        if(! _isDestroy && ! _notifiedObserver) {
            _NotifyObservers();
        }
    }

    void OnApplicationQuit() {
        _isDestroy = true;
    }

    protected void _NotifyObservers() {
        if(! _notifiedObserver) {
            foreach(IMessageReceiver observer in _observers) {
                observer.OnMessage(OnClipDone, this);   
            }

            _notifiedObserver = true;
        }
    }

    /// <summary>
    /// Stop runs first so the timers of an earlier play are cancelled before new ones start.
    /// </summary>
    private void _PlayClip() {
        Stop();

        audio.enabled = true;

        audio.clip = AudioManager.GetInstance().GetClip(audioName);

        if(setVolumeOnStart) {
            audio.volume = AudioManager.GetInstance().GetNameVolume(audioName);
        }

        name = audioName;
        audio.loop = loop;
        audio.Play();

        if(! loop) {
            _playTimer = Singleton<TimerManager>.GetInstance().StartTimer(audio.clip.length, this, OnClipDone);
        }

        // Reset on every play, so each play is reported once.
        _notifiedObserver = false;
    }
}
