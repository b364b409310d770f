/*
 * Plays two versions of one song on a menu, each unlocked by a collected note. Start greys out
 * labels for uncollected notes. PlayJukebox starts both clips together at zero volume, or resumes
 * them after a pause. _SwitchMusic then makes only the selected version audible and flashes its
 * label through a tween-and-timer loop that calls back into OnMessage. Update routes input by
 * _isPlaying: vertical moves switch versions, jump pauses, and when not playing, BACK or Start
 * disables the component.
 */
using UnityEngine;

public class Jukebox : MonoBehaviour, Engine.Messaging.IMessageReceiver {

  private const string OnFlash = "Jukebox.OnFlash";

  public UISprite[] notes;

  public UILabel[] musicLabels;

  /// <summary>
  /// Index 0 and 1 line up with notes, musicLabels and _audioControllers, so each note unlocks the
  /// clip at the same index.
  /// </summary>
  private bool[] _hasNote;

  private int _currentNote = 0;

  /// <summary>
  /// Latch for input: cleared after a switch or play, set again only once the vertical axis reads
  /// exactly 0, so a held stick switches once and pausing waits for a neutral frame.
  /// </summary>
  private bool _canMove = true;

  private AudioController[] _audioControllers = null;

  private TweenColor _tween = null;

  private Engine.Utility.TimerManager.Timer _timer = null;

  private bool _isPlaying = false;
	
  // Use this for initialization
  void Start () {

		// Stops the music so the jukebox tracks don't play over it.
		Engine.Utility.Singleton<Engine.Audio.AudioManager>.GetInstance( ).StopAudio( Engine.Audio.AudioId.MUSIC );
		
    _hasNote = new bool[] {
      Engine.Utility.Singleton<Rennomex>.GetInstance().MyGameData.HasCollectedNote(Rennomex.GlobalData.level1WhoCares, GameData.NOTE1),
      Engine.Utility.Singleton<Rennomex>.GetInstance().MyGameData.HasCollectedNote(Rennomex.GlobalData.level1WhoCares, GameData.NOTE2)
    };

    for(int j = 0; j < 2; ++j) {
      if(_hasNote[j]) {
        notes[j].spriteName = "note";
      }
      else {
        musicLabels[j].color = Color.gray;
      }
    }

		// With neither note the second menu label is greyed, and PlayJukebox plays a damage clip
		// instead of music.
		if(!_hasNote[0] && !_hasNote[1]) {
			GetComponent<SelectionMenu>().labelList[1].color = Color.gray;
		}
	}
	
	// Update is called once per frame
	void Update () {

    if(_isPlaying) {
      // Pausing keeps _audioControllers, so the next PlayJukebox resumes both clips from where
      // they stopped instead of starting new ones.
      if(Engine.Utility.Singleton<Rennomex>.GetInstance().JumpButtonDown && _canMove) {
        _isPlaying = false;
        GetComponent<SelectionMenu>().SetLabels(new string[] {"BACK", "PLAY"});
				GetComponent<SelectionMenu>().enabled = true;
        Object.Destroy(_tween);
        if(_timer != null) {
          _timer.Cancel();
        }
        musicLabels[_currentNote].color = Color.white;
        // Both clips are paused because they run in step; which one is heard depends only on
        // volume.
        Engine.Utility.Singleton<Engine.Audio.AudioManager>.GetInstance().PauseAudio(_audioControllers[0].audioName);
        Engine.Utility.Singleton<Engine.Audio.AudioManager>.GetInstance().PauseAudio(_audioControllers[1].audioName);
      }

      if(_canMove) {
        // Down moves from note 0 to note 1 and up moves back, each only if the target note was
        // collected.
        if(_currentNote == 0 && 
            Engine.Utility.Singleton<Rennomex>.GetInstance().JoypadVertical < 0 && _hasNote[1]) {
          _canMove = false;
          _currentNote = 1;
          _SwitchMusic();
        }
        else if(_currentNote == 1 && 
            Engine.Utility.Singleton<Rennomex>.GetInstance().JoypadVertical > 0 && _hasNote[0]) {
          _canMove = false;
          _currentNote = 0;
          _SwitchMusic();
        }
      }
      else if(Engine.Utility.Singleton<Rennomex>.GetInstance().JoypadVertical == 0) {
        _canMove = true;
      }
    }
    else if(((GetComponent<SelectionMenu>().CurrentSelection == 0) && 
        Engine.Utility.Singleton<Rennomex>.GetInstance().JumpButtonDown) ||
        (Engine.Utility.Singleton<Rennomex>.GetInstance().StartButtonDown)) {
      // Disabling the component stops Update, so no further jukebox input is read here.
      Engine.Utility.Singleton<Engine.Audio.AudioManager>.GetInstance().StopAudio(Engine.Audio.AudioId.MUSIC);
      Engine.Utility.Singleton<Engine.Audio.AudioManager>.GetInstance().PlayClip("activate");
      enabled = false;
    }
	}

  void OnDestroy() {
    if(_audioControllers != null) {
      Engine.Utility.Singleton<Engine.Audio.AudioManager>.GetInstance().StopAudio(_audioControllers[0].audioName);
      Engine.Utility.Singleton<Engine.Audio.AudioManager>.GetInstance().StopAudio(_audioControllers[1].audioName);
    }
  }

  public void PlayJukebox() {
    if(_hasNote[0] || _hasNote[1]) {
      _canMove = false;
      _isPlaying = true;
      GetComponent<SelectionMenu>().SetLabels(new string[] {"BACK", "PAUSE"});
			GetComponent<SelectionMenu>().enabled = false;

      // Both clips start at the same moment at volume 0, and _SwitchMusic raises one to 1. Only
      // the first clip is observed, so its OnClipDone ends playback for both.
      if(_audioControllers == null) {
        AudioController menu = Engine.Utility.Singleton<Engine.Audio.AudioManager>.GetInstance().PlayClip("whocares_8bit");
        AudioController game = Engine.Utility.Singleton<Engine.Audio.AudioManager>.GetInstance().PlayClip("whocares_album");
        menu.Volume = 0.0f;
        game.Volume = 0.0f;
        menu.setVolumeOnStart = false;
        game.setVolumeOnStart = false;
        menu.AddObserver(this);
        _audioControllers = new AudioController[] {menu, game};
      }
      else {
        Engine.Utility.Singleton<Engine.Audio.AudioManager>.GetInstance().ResumeAudio(_audioControllers[0].audioName);
        Engine.Utility.Singleton<Engine.Audio.AudioManager>.GetInstance().ResumeAudio(_audioControllers[1].audioName);
      }

      if(_hasNote[0]) {
        _currentNote = 0;
      }
      else if(_hasNote[1]) {
        _currentNote = 1;
      }
      else {
        _currentNote = -1;
      }

      _SwitchMusic();
    }
    else {
      Engine.Utility.Singleton<Engine.Audio.AudioManager>.GetInstance().PlayClip("player_damage");
    }
  }

  public void OnMessage(string message, object data = null) {
    // The timer fires every 0.3 s and each call retargets the 0.1 s tween to the other color,
    // giving a blue/white flash on the current label.
    if(message == OnFlash) {
      if(_tween.to == Color.blue) {
        _Tween(false);
      }
      else {
        _Tween(true);
      }
    }
    else if(message == AudioController.OnClipDone) {
      //restore the type of input
      _isPlaying = false;

      //restore the notification to play/back
      GetComponent<SelectionMenu>().SetLabels(new string[] {"BACK", "PLAY"});
			GetComponent<SelectionMenu>().enabled = true;

      //remove the flasher
      Object.Destroy(_tween);
      if(_timer != null) {
        _timer.Cancel();
      }

      //reset the label color
      musicLabels[_currentNote].color = Color.white;

      // Dropping the controllers makes the next play start fresh clips; OnDestroy then has nothing
      // to stop.
      _audioControllers = null;
    }
  }

  private void _SwitchMusic() {

    // The old tween and timer are removed before _Tween starts new ones, so only one flash loop
    // runs. The other label goes back to white only if its note was collected, keeping uncollected
    // labels grey.
    if(_currentNote == 0) {
      _audioControllers[0].Volume = 1.0f;
      _audioControllers[1].Volume = 0.0f;
      Object.Destroy(_tween);
      if(_timer != null) {
        _timer.Cancel();
        _timer = null;
      }
      if(_hasNote[1]) {
        musicLabels[1].color = Color.white;
      }
      _Tween(true);
    }
    else if(_currentNote == 1) {
      _audioControllers[0].Volume = 0.0f;
      _audioControllers[1].Volume = 1.0f;
      Object.Destroy(_tween);
      if(_timer != null) {
        _timer.Cancel();
        _timer = null;
      }
      if(_hasNote[0]) {
        musicLabels[0].color = Color.white;
      }
      _Tween(true);
    }
  }

  private void _Tween(bool toBlue) {
    if(toBlue) {
      _tween = TweenColor.Begin(musicLabels[_currentNote].gameObject, 0.1f, Color.blue);
    }
    else {
      _tween = TweenColor.Begin(musicLabels[_currentNote].gameObject, 0.1f, Color.white);
    }
    // The timer sends OnFlash to this object, which calls _Tween again and keeps the flash loop
    // going.
    _timer = Engine.Utility.Singleton<Engine.Utility.TimerManager>.GetInstance().StartTimer(0.3f, this, OnFlash);
  }
}
