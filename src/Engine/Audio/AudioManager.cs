/*
 * Loads every clip listed in the Resources text asset Audio/config and tracks the AudioControllers
 * it creates or that register with it. Each config line gives a name, an integer type and a file
 * path; loading fills the name-to-clip and name-to-type maps and gives each type a volume and a
 * master volume, both starting at 1.0. Active controllers are kept in three indexes (controller to
 * name, name to controllers, type to controllers) that _StoreAudioController and _RemoveAudio keep
 * in step, and the manager observes each controller so its OnClipDone removes it. Type-wide pause,
 * resume, stop, fade and volume calls go through the type's controller list to the matching
 * name-based call. Each frame the object moves to the attached camera, carrying the listener and
 * the child audio objects with it.
 */
using UnityEngine;
using System.Collections.Generic;

using Engine.Audio;
using Engine.Messaging;
using Engine.Utility;

namespace Engine.Audio {
	/// <summary>
	/// The audio types of Audio/config; ALL stands for every type.
	/// </summary>
	public static class AudioId {
		public const int MUSIC = 0;
		public const int EFFECTS = 1;
		public const int AMBIENCE = 2;
		/// <summary>
		/// Only SetVolume(int, float) treats ALL as every type; the other type-based methods look
		/// it up as an ordinary type.
		/// </summary>
		public const int ALL = -1;
	}

	[RequireComponent(typeof(AudioListener))]
	public class AudioManager : Singleton<AudioManager>, IMessageReceiver {
		Camera _camera;
		Dictionary<string, AudioClip> _nameToAudioClip;
		Dictionary<int, List<string>> _typeToName;
		Dictionary<string, int> _nameToType;
		Dictionary<int, float> _typeToVolume;
		Dictionary<int, float> _typeToMasterVolume;

		/// <summary>
		/// Membership in this dictionary is what counts as a tracked controller.
		/// </summary>
		Dictionary<AudioController, string> _playingClips;
		Dictionary<string, List<AudioController>> _nameToPlayingClip;
		Dictionary<int, List<AudioController>> _typeToPlayingClip;

        /// <summary>
        /// StopAudio(string) leaves the controllers in this list playing and tracked.
        /// </summary>
        List<AudioController> _externallyManaged;

		protected override void Awake() {
			base.Awake();
            
            // The manager and its child audio objects survive scene loads.
            DontDestroyOnLoad(gameObject);

            _nameToAudioClip = new Dictionary<string, AudioClip>();
            _typeToName = new Dictionary<int, List<string>>();
            _nameToType = new Dictionary<string, int>();
            _typeToVolume = new Dictionary<int, float>();
            _typeToMasterVolume = new Dictionary<int, float>();
            _playingClips = new Dictionary<AudioController, string>();
            _nameToPlayingClip = new Dictionary<string, List<AudioController>>();
            _typeToPlayingClip = new Dictionary<int, List<AudioController>>();
            _typeToName = new Dictionary<int, List<string>>();
            _externallyManaged = new List<AudioController>();

			_LoadMasterAudioList();
		}

		void Update() {
			if(AttachedCamera != null) {
				transform.position = AttachedCamera.transform.position;
			}
		}

		public Camera AttachedCamera{
			get {
				return _camera;
			}
			
			set {
				_camera = value;
			}
		}

		public AudioController PlayClip(string audioName) {
			return PlayClip(audioName, false);
		}

		/// <summary>
		/// Unknown names are logged and give null. The controller is indexed at once, but it only
		/// starts playing in its own Start, since playOnStart is set. Its volume is the type volume
		/// times the master volume, so 0.5 and 0.8 give 0.4.
		/// </summary>
		public AudioController PlayClip(string audioName, bool loop) {
			if(!_nameToType.ContainsKey(audioName)) {
				Debug.LogError(audioName + " does not exist in the audio list.");
				return null;
			}

			int type = _nameToType[audioName];
			AudioController controller = _CreateAudioObject<AudioController>();

			controller.name = audioName;
			controller.audioName = audioName;
			controller.playOnStart = true;
			controller.loop = loop;
			controller.Volume = GetTypeVolume(type) * GetTypeMasterVolume(type);

			_StoreAudioController(audioName, type, controller);

			return controller;
		}

		/// <summary>
		/// Always filed and scaled as MUSIC without a name check, so the config must have loaded at
		/// least one MUSIC clip; the volume lookups use the dictionary indexer.
		/// </summary>
		public IntroToLoopAudioController PlayClip(string audioName, List<string> introNames, List<string> loopNames) {
			IntroToLoopAudioController controller = _CreateAudioObject<IntroToLoopAudioController>();

			controller.name = audioName;
			controller.audioName = audioName;
			controller.introNames = introNames;
			controller.loopNames = loopNames;
			controller.playOnStart = true;
			controller.Volume = GetTypeVolume(AudioId.MUSIC) * GetTypeMasterVolume(AudioId.MUSIC);

			_StoreAudioController(audioName, AudioId.MUSIC, controller);

			return controller;
		}

		public void PauseAudio(int type) {
			if(_typeToPlayingClip.ContainsKey(type)) {
				foreach(AudioController controller in _typeToPlayingClip[type]) {
					// Pausing by name reaches every controller sharing this controller's name,
					// including the ones the loop has not reached yet.
					PauseAudio(_playingClips[controller]);
				}
			}
		}

		public void PauseAudio(string audioName) {
			foreach(AudioController controller in GetPlayingAudio(audioName)) {
				controller.enabled = false;
			}
		}

		public void ResumeAudio(int type) {
			if(_typeToPlayingClip.ContainsKey(type)) {
				foreach(AudioController controller in _typeToPlayingClip[type]) {
					ResumeAudio(_playingClips[controller]);
				}
			}
		}

		public void ResumeAudio(string audioName) {
			foreach(AudioController controller in GetPlayingAudio(audioName)) {
				controller.enabled = true;
			}
		}

		public void StopAudio(int type) {
			if(_typeToPlayingClip.ContainsKey(type)) {
				// Copied because stopping by name removes controllers from this type list during
				// the loop.
				List<AudioController> copy = new List<AudioController>(_typeToPlayingClip[type]);
				foreach(AudioController controller in copy) {
					// A stop by name also removes the later controllers of that name.
					if(_playingClips.ContainsKey(controller)) {
						StopAudio(_playingClips[controller]);
					}
				}
			}
		}

		public void StopAudio() {
			// The type keys don't change here, because removal only empties the lists and never
			// removes a type entry.
			foreach(int type in _typeToPlayingClip.Keys) {
				StopAudio(type);
			}
		}

		public void StopAudio(string audioName) {
			if(_nameToPlayingClip.ContainsKey(audioName)) {
				// Copied because _RemoveAudio edits this list and may drop it. The destroyed
				// controller's own OnClipDone then reaches _RemoveAudio, which returns early.
				List<AudioController> copy = new List<AudioController>(_nameToPlayingClip[audioName]);
				foreach(AudioController controller in copy) {
                    if(! _externallyManaged.Contains(controller)) {
					    _RemoveAudio(controller);
					    Destroy(controller.gameObject);
                    }
				}
			}
		}

		/// <summary>
		/// The value is a type-level volume that each controller multiplies by its master volume;
		/// it is not stored in _typeToVolume, so controllers created later use the stored volume.
		/// </summary>
		public void SetVolume(int type, float volume) {
			if(type == AudioId.ALL) {
				foreach(int eachType in _typeToPlayingClip.Keys) {
					SetVolume(eachType, volume);
				}
				return;
			}
			foreach(AudioController controller in _typeToPlayingClip[type]) {
				SetVolume(_playingClips[controller], volume);
			}
		}

		public void SetVolume(string audioName, float volume) {
			foreach(AudioController controller in GetPlayingAudio(audioName)) {
                if(controller is IntroToLoopAudioController) {
					// Intro-to-loop controllers are scaled by the MUSIC master, matching how
					// PlayClip filed them.
					controller.Volume = volume * _typeToMasterVolume[AudioId.MUSIC];
				}
				else {
					controller.Volume = volume * _typeToMasterVolume[_nameToType[audioName]];
				}
			}
		}

		public void FadeOut(int type, float delay = 1.0f, bool deleteWhenDone = false) {
			if(_typeToPlayingClip.ContainsKey(type)) {
				foreach(AudioController controller in _typeToPlayingClip[type]) {
					// False is passed so the name-level call schedules no removal; a name with n
					// controllers would otherwise get n timers for each one.
					FadeOut(_playingClips[controller], delay, false);

					if(deleteWhenDone) {
						// After the fade, OnClipDone reaches the controller, which notifies this
						// manager and destroys itself.
						Singleton<TimerManager>.GetInstance().StartTimer(delay, controller, AudioController.OnClipDone, true);
					}
				}
			}
		}

		public void FadeOut(string audioName, float delay = 1.0f, bool deleteWhenDone = false) {
			foreach(AudioController controller in GetPlayingAudio(audioName)) {
				controller.FadeOut(delay);

				if(deleteWhenDone) {
					Singleton<TimerManager>.GetInstance().StartTimer(delay, controller, AudioController.OnClipDone, true);
				}
			}
		}

		public void FadeIn(int type, float delay = 1.0f) {
			if(_typeToPlayingClip.ContainsKey(type)) {
				foreach(AudioController controller in _typeToPlayingClip[type]) {
					FadeIn(_playingClips[controller], delay);
				}
			}
		}

		public void FadeIn(string audioName, float delay = 1.0f) {
			foreach(AudioController controller in GetPlayingAudio(audioName)) {
				// Fades to the type volume times the master volume, so 0.5 and 0.8 give 0.4; the
				// name must be a loaded config entry.
				controller.FadeIn(delay, _typeToVolume[_nameToType[audioName]] * _typeToMasterVolume[_nameToType[audioName]]);
			}
		}

		public void StoreAudioController(AudioController controller) {
			// This lets you make a GameObject with an audio controller attached in the inspector
			// and register it with the AudioManager
			if(_nameToType.ContainsKey(controller.name)) {
				_StoreAudioController(controller.name, _nameToType[controller.name], controller);
			}
			else {
				// Names outside the config are filed under type 0 (MUSIC), so that type must have
				// been loaded.
				_StoreAudioController(controller.name, 0, controller);
			}
		}

		public AudioClip GetClip(string audioName) {
			AudioClip clip = null;
			if(_nameToAudioClip.ContainsKey(audioName)) {
				clip = _nameToAudioClip[audioName];
			}

			return clip;
		}

		public string GetAudioName(AudioController controller) {
			// Throws for a controller that is not tracked.
			return _playingClips[controller];
		}

		public int GetAudioType(AudioController controller) {
			return _nameToType[GetAudioName(controller)];
		}

		public int GetAudioType(string audioName) {
			if(_nameToType.ContainsKey(audioName)) {
				return _nameToType[audioName];
			}
			// -1 marks an unknown name; it is the same value as AudioId.ALL.
			return -1;
		}
		
		public float GetTypeVolume(int type) {
			return _typeToVolume[type];
		}
		
		public void SetTypeVolume(int type, float volume) {
			_typeToVolume[type] = volume;
			// Tracked controllers of the type take the new volume at once.
			_ResetVolumesForPlayingClips(type);
		}

		public float GetTypeMasterVolume(int type) {
			return _typeToMasterVolume[type];
		}
		
		public void SetTypeMasterVolume(int type, float volume) {
			_typeToMasterVolume[type] = volume;
			_ResetVolumesForPlayingClips(type);
		}

		/// <summary>
		/// Unknown names fall back to the type-0 volume product, and to 1.0 when type 0 was never
		/// loaded.
		/// </summary>
		public float GetNameVolume(string audioName) {
			int type = GetAudioType(audioName);
			if(type != -1) {
				return _typeToVolume[type] * _typeToMasterVolume[type];
			}
			else if(_typeToVolume.ContainsKey(0)) {
				return _typeToVolume[0] * _typeToMasterVolume[0];
			}

			return 1.0f;
		}

		/// <summary>
		/// Returns the live tracked list, so callers that stop or remove while iterating must copy
		/// it.
		/// </summary>
		public List<AudioController> GetPlayingAudio(int type) {
			if(_typeToPlayingClip.ContainsKey(type)) {
				return _typeToPlayingClip[type];
			}
			else {
				return new List<AudioController>();
			}
		}

		public List<AudioController> GetPlayingAudio(string audioName) {
			if(_nameToPlayingClip.ContainsKey(audioName)) {
				return _nameToPlayingClip[audioName];
			}
			else {
				return new List<AudioController>();
			}
		}

		public void OnMessage(string message, object data) {
			if(message == AudioController.OnClipDone) {
				// Controllers send themselves as the data, which is how the finished one is found.
				_RemoveAudio(data as AudioController);
			}
		}

		private void _LoadMasterAudioList() {
			TextAsset configAsset = Resources.Load("Audio/config") as TextAsset;
			if(configAsset == null) {
				Debug.LogError("Could not find audio config file.  Put it in Resources/audio.config");
				return;
			}

			TextParser parser = new TextParser(configAsset.text);
			// TextParser splits each line into a name word, a type word and the rest of the line
			// as the file path.
			while(! parser.EOF) {
				string line = parser.ParseLine();
				TextParser lineParser = new TextParser(line);
				string name = lineParser.ParseWord();
				string typeText = lineParser.ParseWord();
				string filename = lineParser.ParseLine();
				filename = _FormatAudioFilename(filename);

				int type;
				if(!int.TryParse(typeText, out type)) {
					Debug.LogError("Couldn't parse type as an 'int': " + typeText);
					continue;
				}

				AudioClip clip = Resources.Load("Audio/" + filename) as AudioClip;
				// The name is added even when the clip is missing, so GetClip answers null for it;
				// its type is then never recorded, so PlayClip refuses it.
				_nameToAudioClip.Add(name, clip);
				if(clip == null) {
					Debug.LogError("Couldn't find audio clip file: " + filename);
					continue;
				}

				if(!_typeToName.ContainsKey(type)) {
					_typeToName.Add(type, new List<string>());
				}
				_typeToName[type].Add(name);
				// Names must be unique; Dictionary.Add throws on a repeat.
				_nameToType.Add(name, type);

				// The first clip of a type creates its volume, master volume and active list, so
				// only types with a loaded clip get these entries.
				if(!_typeToVolume.ContainsKey(type)) {
					_typeToVolume.Add(type, 1.0f);
					_typeToMasterVolume.Add(type, 1.0f);
					_typeToPlayingClip.Add(type, new List<AudioController>());
				}
			}
		}

		// Formats the string for .,\,/ and file type
		// no /// should ever show up...
		string _FormatAudioFilename(string filename) {
			// Backslashes become slashes, runs of slashes collapse to one, and everything from the
			// first period is dropped, giving a Resources path without an extension.
			// "music\\intro.ogg" becomes "music//intro.ogg", then "music/intro.ogg", then
			// "music/intro".
			filename = filename.Replace('\\', '/');
			int lastSlash = -1;
			while(filename.IndexOf('/', lastSlash + 1) >= 0) {
				while(lastSlash + 1 < filename.Length && filename[lastSlash + 1] == '/') {
					filename = filename.Remove(lastSlash + 1, 1);
				}
				lastSlash = filename.IndexOf('/', lastSlash + 1);
			}

			int period = filename.IndexOf('.');
			// A period at index 0 is kept, so a leading dot survives.
			if(period > 0) {
				filename = filename.Remove(period, filename.Length - period);
			}

			return filename;
		}

		T _CreateAudioObject<T>() where T : AudioController {
			// Each audio object is a child at the manager's origin, so it follows the attached
			// camera.
			GameObject audioUnit = new GameObject();
			audioUnit.transform.parent = transform;
			audioUnit.transform.localPosition = Vector3.zero;

			return audioUnit.AddComponent<T>();
		}

		private void _StoreAudioController(string audioName, int type, AudioController controller) {
			// Storing the same controller twice does nothing, so the manager observes it only
			// once.
			if(!_playingClips.ContainsKey(controller)) {
                controller.AddObserver(this);
				_playingClips.Add(controller, audioName);
				if(!_nameToPlayingClip.ContainsKey(audioName)) {
					_nameToPlayingClip.Add(audioName, new List<AudioController>());
				}
				_nameToPlayingClip[audioName].Add(controller);
				// The type must already have a list, which loading creates.
				_typeToPlayingClip[type].Add(controller);
			}
		}

		private void _RemoveAudio(AudioController controller) {
			if(!_playingClips.ContainsKey(controller)) {
				return;
			}

			string clipName = _playingClips[controller];
			// Names outside the config were filed under type 0, so removal uses 0 for them too.
			int type = 0;
			if(_nameToType.ContainsKey(clipName)) {
				type = _nameToType[clipName];
			}
			_playingClips.Remove(controller);
			if(_nameToPlayingClip.ContainsKey(clipName)) {
				_nameToPlayingClip[clipName].Remove(controller);
				if(_nameToPlayingClip[clipName].Count == 0) {
					// Empty name lists are dropped, but empty type lists stay.
					_nameToPlayingClip.Remove(clipName);
				}
			}
			if(_typeToPlayingClip.ContainsKey(type)) {
				_typeToPlayingClip[type].Remove(controller);
			}
		}

		private void _ResetVolumesForPlayingClips(int type) {
			List<AudioController> controllers = _typeToPlayingClip[type];
			foreach(AudioController controller in controllers) {
				// Each controller gets the type volume times the master volume; a type with no
				// list throws.
				controller.Volume = _typeToVolume[type] * _typeToMasterVolume[type];
			}
		}
	}
}
