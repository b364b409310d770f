/*
 * Acts as the persistent game manager: it survives scene loads, owns a stack-based state machine
 * that is processed every frame, and routes string messages that move the game between intro, main
 * menu, tutorial, level loading and gameplay states. On Start it restores saved settings, sets up
 * a Rewired player and, on mobile, a touch controller, registers dialog prefabs by CommonDialogs
 * id, and pushes a first state chosen from the loaded scene. Most transitions pop the top state
 * before pushing the next, so the top of the stack is the active state. That state receives
 * unhandled messages and answers HUD, player and spawn queries. The input properties merge touch
 * controls with Rewired axes and buttons whenever a touch controller exists, and a counter of
 * vertical-control requests reshapes the touch d-pad between a square and a flat layout.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Globalization;
using Engine.StateMachine;
using Engine.Messaging;
using Engine.Audio;
using Engine.Dialog;
using Engine.Utility;

/// <summary>
/// Single manager built on Engine.GameManager. Start must run before any input property is read,
/// because _input and _touchInput are only assigned during _Initialize.
/// </summary>
public class Rennomex : Engine.GameManager<Rennomex> {
	/// <summary>
	/// Static values shared across scenes. level1WhoCares is both the scene name that _GoToLevel
	/// loads and the prefix of the note save keys written by the cheat code.
	/// </summary>
	public static class GlobalData {
		/// <summary>
		/// Set when IntroSceneState reports done, as the inverse of that message's bool payload.
		/// </summary>
		public static bool watchedIntroAnimation;
		public static string level1WhoCares                   = "Level 1 - Who Cares";
		public static string level1IntroCinema                = "CinematicEvent - Who Cares/who cares intro";
	}

	GameData                                _gameData                             = null;
	/// <summary>
	/// Preliminary value. Awake overwrites it by platform, and _InitializeSavedData overwrites it
	/// again with the saved device name when that name matches a member.
	/// </summary>
	DeviceType                              _deviceType                           = DeviceType.Keyboard;
	/// <summary>
	/// Stack of states. Update processes it once per frame, and Peek gives the active state used by
	/// the query methods below.
	/// </summary>
	StateMachine                            _stateMachine                         = new StateMachine();
	string                                  _currentLevel                         = null;
	Dictionary<string, string>              _levelToMusicMap                      = new Dictionary<string, string>();
	Texture2D                               _fullscreenToggle                     = null;
	/// <summary>
	/// Stays null off mobile, which makes UseTouch false and routes every input property to Rewired
	/// alone.
	/// </summary>
	TouchControllerExample                  _touchInput                           = null;
	/// <summary>
	/// Rewired player 0, assigned in _InitializeInput; input properties read it without a null
	/// check.
	/// </summary>
	Rewired.Player                          _input                                = null;
	/// <summary>
	/// Set on quit or destroy. Start skips all initialization when it is already set.
	/// </summary>
	bool                                    _isQuiting                            = false;

	/// <summary>
	/// Each member is cast to int and used as a dialog id for DialogManager. Because ids come from
	/// member order, adding a member in the middle renumbers every member after it. Several ids
	/// share one prefab, for example MainMenuSmall3 backs GameStartMenu, ControlsMenu,
	/// InputDeviceMenu and GenericMenu3.
	/// </summary>
	public enum CommonDialogs {
		Empty,
		YesNo,
		Ok,
		Gameover,
		Chat,
		CharacterSelect,
		CinemaFrame,
		TheyShallComeToUs,
		MainMenu,
		GameStartMenu,
		DisplayMenu,
		ControlsMenu,
		OptionsMenu,
		ResolutionMenu,
		InputDeviceMenu,
		SoundsMenu,
		SettingsMenu,
		ControlConfigMenu,
		GenericMenu3,
		GenericMenu4,
		GenericLargeMenu,
		TutorialDialog,
		CenteredTransparentDialog,
		Jukebox,
		SkipTip,
		NewGameQuestion,
		DebugMenu,
		Credits,
		GamepadDetection,
		Checkpoint,
		NewHighScore,
		GrowDialog,
	}

	/// <summary>
	/// Saved to and loaded from save data by member name. Renaming a member means an old saved
	/// value no longer matches, and the Awake value is kept.
	/// </summary>
	public enum DeviceType {
		Keyboard,
		Gamepad,
		Touch,
	}

	/// <summary>
	/// Public so the timer started in AddVerticalControllerEnabler can deliver it back to this
	/// object after the d-pad tween.
	/// </summary>
	public static string OnHideHorizontalDPad = "GM.OnHideHorizontalDPad";

	private static string OnCheckIfLevelLoaded = "GM.OnCheckIfLevelLoaded";
	/// <summary>
	/// Passed to ScreenFade when backing out of the main menu; receiving it quits the application.
	/// </summary>
	private static string OnCloseOutGame       = "GM.OnCloseOutGame";

	/// <summary>
	/// Number of outstanding vertical-control requests. It is clamped so it never goes below zero.
	/// </summary>
	int _verticalJoystickEnablers = 0;

	/// <summary>
	/// DontDestroyOnLoad keeps this manager, and with it the state stack, alive across scene loads.
	/// </summary>
	protected override void Awake() {
		base.Awake();

		DontDestroyOnLoad(gameObject);
		_gameData = new GameData();

		if(Misc.IsMobile) {  _deviceType = DeviceType.Touch; } else {
			_deviceType = DeviceType.Keyboard;
		}
	}

	void Start() {
		if(_isQuiting == false) {
			_Initialize();
		}
	}

	void Update() {
		_stateMachine.Process();
	}

	/// <summary>
	/// Only on the web player: draws a fullscreen-toggle texture in the bottom-right corner and
	/// places an invisible button over the same rect. With a 1280x720 screen and a 64x64 texture,
	/// both sit at (1216, 656). The texture is loaded once, on first use.
	/// </summary>
	void OnGUI() {
		if(Application.isWebPlayer) {
			if(_fullscreenToggle == null) {
				_fullscreenToggle = Resources.Load("fullscreen_toggle") as Texture2D;
			}
			GUI.DrawTexture(new Rect(Screen.width - _fullscreenToggle.width,
			                         Screen.height - _fullscreenToggle.height,
			                         _fullscreenToggle.width,
			                         _fullscreenToggle.height),
			                _fullscreenToggle);
			// A clear background makes the button invisible, so only the texture drawn above it
			// shows.
			GUI.backgroundColor = Color.clear;
			if(GUI.Button(new Rect(Screen.width - _fullscreenToggle.width,
			                       Screen.height - _fullscreenToggle.height,
			                       _fullscreenToggle.width,
			                       _fullscreenToggle.height),
			              string.Empty)) {
				Screen.fullScreen = !Screen.fullScreen;
			}
		}
	}

	void OnApplicationQuit() {
		_isQuiting = true;
	}

	void OnDestroy() {
		_isQuiting = true;
	}

	public GameData MyGameData { get { return _gameData; } }

	/// <summary>
	/// Asks only the top state. Returns null when the stack is empty or the top is not a GameState,
	/// for example while a menu or load state is active.
	/// </summary>
	public PlayerHUD GetHud() {  
		State state = _stateMachine.Peek();
		if(state != null) {
			GameState gameState = state as GameState;
			if(gameState != null) {
				return gameState.GetHud();
			}
		}
		return null;
	}

	public PlayerSpawn GetLastPlayerSpawn() {  
		State state = _stateMachine.Peek();
		if(state != null) {
			GameState gameState = state as GameState;
			if(gameState != null) {
				return gameState.GetLastPlayerSpawn();
			}
		}
		return null;
	}

	/// <summary>
	/// Same top-state lookup as GetHud, returning 0 when no GameState is on top.
	/// </summary>
	public int TotalNumberPlanetPointsInScene() {  
		State state = _stateMachine.Peek();
		if(state != null) {
			GameState gameState = state as GameState;
			if(gameState != null) {
				return gameState.TotalNumberPlanetPointsInScene();
			}
		}
		return 0;
	}

	public Player GetPlayer() {
		State state = _stateMachine.Peek();
		// In scenes whose name contains that text, the player is found by a scene search instead.
		// _InitializeMockups pushes no GameState, so the state lookup would return null there.
		if(Application.loadedLevelName.Contains("ockup")) {
			return FindObjectOfType(typeof(Player)) as Player;
		}
		if(state != null) {
			GameState gameState = state as GameState;
			if(gameState != null) {
				return gameState.GetPlayer;
			}
		}
		return null;
	}

	/// <summary>
	/// Handles manager-level messages itself and forwards every other message, with its data, to
	/// the top state. Transition branches pop the finished state first, so the next state is pushed
	/// onto a clean top.
	/// </summary>
	public override void OnMessage(string message, object data = null) {
		if(message == OnCheckIfLevelLoaded) {
			_CheckIfLevelDoneLoading(data as AsyncOperation);
		} else if(message == IntroSceneState.OnDone) {
			_stateMachine.Pop();
			// The same bool payload is inverted here and passed unchanged to MainMenuState.
			GlobalData.watchedIntroAnimation = !((bool)data);
			_stateMachine.Push(new MainMenuState(this, (bool)data));
		} else if(message == MainMenuState.OnNewGame) {
			// A new game wipes saved progress before loading, so the level starts from a clean
			// GameData.
			MyGameData.ClearAllData();
			_stateMachine.Pop();
			_GoToLevel(0);
		} else if(message == MainMenuState.OnContinue) {
			_stateMachine.Pop();
			string savedLevel = MyGameData.SavedLevel();
			// Continue only loads a level when the saved level name equals the level 1 scene name.
			if(savedLevel == (GlobalData.level1WhoCares)) {
				_GoToLevel(0);
			} 
		} else if(message == MainMenuState.OnChallenge) {
			_stateMachine.Pop();
			_GoToLevel(0, true);
		} else if(message == MainMenuState.OnBackOutOfMainMenu) {
			_stateMachine.Pop();
			// Fades the screen out over one second, fading music over the same time. When the fade
			// ends it sends OnCloseOutGame, which quits.
			ScreenFade.FadeOut(this, OnCloseOutGame, null, 1.0f, 99);
			Singleton<AudioManager>.GetInstance().FadeOut(AudioId.MUSIC, 1.0f, false);
		} else if(message == GameState.OnGameExit) {
			_stateMachine.Pop(); // gamestate
			// Resets the touch d-pad to its square layout before the menu loads. The bool payload
			// becomes playBeginningAnimation.
			_SetDPad4Dir();
			_GoToMainMenu((bool)data);
		} else if(message == LoadLevelState.OnDone) {
			_stateMachine.Pop();
			// The load state's data decides whether the new scene starts the intro or gameplay.
			_InitializeScene(data as LoadLevelState.LoadLevelStateData);
		} else if(message == TutorialState.OnDone) {
			_stateMachine.Pop();
			_InitializeIntro(new LoadLevelState.LoadLevelStateData("Game Start"));
		} else if(message == GameState.OnReloadLevel) {
			_stateMachine.Pop();
			// The bool payload is passed on as the challenge flag for the reloaded level.
			_GoToLevel(0, (bool)data);
		} else if(message == OnCloseOutGame) {
			Application.Quit();
		} else if(message == Engine.Utility.InputCodeWatcher.OnCodePressed) {
			Engine.Utility.InputCodeWatcher.Code cheater = ((Engine.Utility.InputCodeWatcher.Code)data);
			// Only the code named "EnableAllSecrets" is acted on. It plays a sound, stores unlock
			// flags, both level 1 note keys and the intro cinema key, then tells the top state.
			if(cheater.name == "EnableAllSecrets") {
				Singleton<AudioManager>.GetInstance().PlayClip("1up");
				SaveLoad.Save(GameData.CHALLENGE_MODE_UNLOCKED, true);
				SaveLoad.Save(GameData.DEBUG_MODE_UNLOCKED, true);
				SaveLoad.Save(GlobalData.level1WhoCares + GameData.NOTE1, true);
				SaveLoad.Save(GlobalData.level1WhoCares + GameData.NOTE2, true);
				SaveLoad.Save(GlobalData.level1IntroCinema, true);
				_stateMachine.DistributeMessageToTopState(IntroSceneState.OnEnteredCheatCode);
			}
		} else if(message == Engine.Utility.JoystickManager.OnJoystickConnected) {
			// On mobile, a connected gamepad shows a notice that is destroyed after 3 seconds and
			// hides the touch controls. Saved bindings are reapplied on every platform so the new
			// controller gets them.
			if(Misc.IsMobile) {
				DialogBase gamepadDetectedNotice = Singleton<DialogManager>.GetInstance().OpenDialog((int)CommonDialogs.GamepadDetection, null);
				Destroy(gamepadDetectedNotice.gameObject, 3.0f);
				TouchInput.gameObject.SetActive(false);
			}

			_ReassignJoystickButtonsFromSave();
		} else if(message == Engine.Utility.JoystickManager.OnJoystickDisconnected) {
			// Touch controls come back only on mobile; nothing else changes on disconnect.
			if(Misc.IsMobile) {
				TouchInput.gameObject.SetActive(true);
			}
		} else if(message == OnHideHorizontalDPad) {
			if(Misc.IsMobile) {
				// Hides the first child sprite of the d-pad. It arrives from the timer 0.2 seconds
				// after the first vertical-control request, once the resize tween ends.
				UISprite horizontalDib = _touchInput.joysticks[0].transform.GetChild(0).GetComponent<UISprite>();
				horizontalDib.enabled = false;
			}
		} else {
			_stateMachine.DistributeMessageToTopState(message, data);
		}
	}

	public DeviceType CurrentDeviceType { get { return _deviceType; } set { _deviceType = value; } }

	public TouchControllerExample TouchInput { get { return _touchInput; } }
	public bool UseTouch { get { return _touchInput != null; } }

	/// <summary>
	/// With touch active, the touch stick and the Rewired axis are summed and clamped to [-1, 1]. A
	/// touch value of 0.8 plus a stick value of 0.5 gives 1.0. Without touch, the Rewired axis is
	/// returned as is.
	/// </summary>
	public float JoypadVertical { get { 
			return UseTouch ? Mathf.Clamp(_touchInput.joysticks[0].position.y + _input.GetAxis("Vertical"), -1.0f, 1.0f) : _input.GetAxis("Vertical"); } }
	public float JoypadHorizontal { get { 
			return UseTouch ? Mathf.Clamp(_touchInput.joysticks[0].position.x + _input.GetAxis("Horizontal"), -1.0f, 1.0f) : _input.GetAxis("Horizontal"); } }
	public Vector2 Joypad { get { return new Vector2(JoypadHorizontal, JoypadVertical); } }
	/// <summary>
	/// x and y are the d-pad's local position, and width serves as its uniform scale.
	/// _InitializeTouchInput uses these when nothing is saved and saves them as "x,y,1".
	/// </summary>
	public Rect DefaultJoypadRect { get {
			Rect rect = new Rect();
			rect.x = -510;
			rect.y = -168;
			rect.height = 1.0f;
			rect.width = 1.0f;
			return rect;
		} }

	/// <summary>
	/// buttons[0] is the A button, per the array order set in _InitializeTouchInput. Either the
	/// touch button or the Rewired Jump action counts.
	/// </summary>
	public bool JumpButtonDown { get { 
			return UseTouch ? _touchInput.buttons[0].isJustPressed || _input.GetButtonDown("Jump") : _input.GetButtonDown("Jump"); } }
	public bool JumpButton { get { 
			return UseTouch ? _touchInput.buttons[0].isPressed || _input.GetButton("Jump") : _input.GetButton("Jump"); } }

	public Rect DefaultARect { get {
			Rect rect = new Rect();
			rect.height = 1.0f;
			rect.width = 1.0f;
			rect.x = 510;
			rect.y = -168;
			return rect;
		} }

	/// <summary>
	/// buttons[1] is the touch start button, combined with the Rewired Start action the same way as
	/// jump.
	/// </summary>
	public bool StartButtonDown { get { 
			return UseTouch ? _touchInput.buttons[1].isJustPressed || _input.GetButtonDown("Start") : _input.GetButtonDown("Start"); } }
	public bool StartButton { get { 
			return UseTouch ? _touchInput.buttons[1].isPressed || _input.GetButton("Start") : _input.GetButton("Start"); } }

	public Rect DefaultStartRect { get {
			Rect rect = new Rect();
			rect.height = 1.0f;
			rect.width = 1.0f;
			rect.x = 510;
			rect.y = -288;
			return rect;
		} }

	/// <summary>
	/// Works only on mobile and in scenes whose name contains "Level" or "Mockup". Only the step
	/// from 0 to 1 acts: it tweens the d-pad to 208x208 over 0.2 seconds and schedules the
	/// horizontal-sprite hide after the same 0.2 seconds. Later calls only increment the count.
	/// </summary>
	public void AddVerticalControllerEnabler() {
		if((!Application.loadedLevelName.Contains("Level") && !Application.loadedLevelName.Contains("Mockup")) || (!Misc.IsMobile)) {
			return;
		}

		++_verticalJoystickEnablers;
		Debug.Log("vert enab " + _verticalJoystickEnablers);
		if(_verticalJoystickEnablers == 1) {
			TweenSpriteSize.Begin(_touchInput.joysticks[0].gameObject, 0.2f, new Vector2(208.0f, 208.0f));
			Singleton<TimerManager>.GetInstance().StartTimer(0.2f, this, OnHideHorizontalDPad);
		}
	}

	public void SubtractVerticalControllerEnabler() {
		if((!Application.loadedLevelName.Contains("Level") && !Application.loadedLevelName.Contains("Mockup")) || (!Misc.IsMobile)) {
			return;
		}

		// Clamped at zero, so a call at zero leaves the count at zero and still runs the restore
		// block below.
		_verticalJoystickEnablers = Mathf.Max(_verticalJoystickEnablers - 1, 0);
		Debug.Log("vert enab " + _verticalJoystickEnablers);
		if(_verticalJoystickEnablers == 0) {
			// Cancels a hide that is still pending, so a request ended within 0.2 seconds does not
			// hide the sprite after the restore.
			Singleton<TimerManager>.GetInstance().CancelTimersWithMessage(OnHideHorizontalDPad);
			UISprite horizontalDib = _touchInput.joysticks[0].transform.GetChild(0).GetComponent<UISprite>();
			horizontalDib.enabled = true;
			// Tweens back to the flat 208x68.333 layout over 0.2 seconds.
			TweenSpriteSize.Begin(_touchInput.joysticks[0].gameObject, 0.2f, new Vector2(208.0f, 68.333f));
		}
	}

	/// <summary>
	/// Forces the square layout at once, without a tween, and leaves _verticalJoystickEnablers
	/// unchanged.
	/// </summary>
	private void _SetDPad4Dir() {
		if(!Misc.IsMobile) {
			return;
		}

		Singleton<TimerManager>.GetInstance().CancelTimersWithMessage(OnHideHorizontalDPad);
		UISprite horizontalDib = _touchInput.joysticks[0].transform.GetChild(0).GetComponent<UISprite>();
		horizontalDib.enabled = false;
		UISprite joystick = _touchInput.joysticks[0].transform.GetComponent<UISprite>();
		joystick.SetDimensions(208, 208);
		// A TweenSpriteSize left running would keep resizing the sprite after SetDimensions.
		// Removing it immediately makes the 208x208 size stick.
		TweenSpriteSize spriteSizeTween = joystick.GetComponent<TweenSpriteSize>();
		if(spriteSizeTween != null) {
			DestroyImmediate(spriteSizeTween);
		}
	}
	
	/// <summary>
	/// Only re-shows the horizontal sprite and does not change the joystick size.
	/// </summary>
	private void _SetDPad2Dir() {
		if(!Misc.IsMobile) {
			return;
		}
		
		UISprite horizontalDib = _touchInput.joysticks[0].transform.GetChild(0).GetComponent<UISprite>();
		horizontalDib.enabled = true;
	}

	private void _CheckIfLevelDoneLoading(AsyncOperation op) {

	}

	private void _GoToMainMenu(bool playBeginningAnimation = true) {
		// When this load state finishes, LoadLevelState.OnDone leads through _InitializeScene to
		// _InitializeIntro, since the name is "Game Start".
		_stateMachine.Push(new LoadLevelState(this, "Game Start", playBeginningAnimation, false));
	}

	private void _GoToLevel(int level, bool isChallenge = false) {
		// Always loads the level 1 scene with the animation flag set, passing the challenge flag
		// through to the eventual GameState.
		_stateMachine.Push(new LoadLevelState(this, GlobalData.level1WhoCares, true, isChallenge));
	}

	/// <summary>
	/// Order matters: saved data first (volumes, device type, resolution), then input, which must
	/// create JoystickManager before joystick messages are subscribed. Dialogs are registered next,
	/// before any state can open one, and the first state is chosen last.
	/// </summary>
	private void _Initialize() {
		Screen.showCursor = false;
		Singleton<AudioManager>.GetInstance();
		_InitializeSavedData();
		_InitializeInput();

		// subscribe to joystick messages
		Singleton<MessageSubscription>.GetInstance().Subscribe(JoystickManager.OnJoystickConnected, this);
		Singleton<MessageSubscription>.GetInstance().Subscribe(JoystickManager.OnJoystickDisconnected, this);

		// dialogs
		Singleton<DialogManager>.GetInstance().LoadDialog(  (int)CommonDialogs.YesNo,               
		                                            "Prefabs/Dialogs/YesNo");
		Singleton<DialogManager>.GetInstance().LoadDialog(  (int)CommonDialogs.Gameover,            
		                                            "Prefabs/Dialogs/Gameover");
		Singleton<DialogManager>.GetInstance().LoadDialog(  (int)CommonDialogs.Chat,                
		                                            "Prefabs/Dialogs/ChatDialog");
		Singleton<DialogManager>.GetInstance().LoadDialog(  (int)CommonDialogs.CharacterSelect,                
		                                            "Prefabs/Dialogs/CharacterSelect");
		Singleton<DialogManager>.GetInstance().LoadDialog(  (int)CommonDialogs.CinemaFrame,         
		                                            "Prefabs/Dialogs/CinemaFrame");
		Singleton<DialogManager>.GetInstance().LoadDialog(  (int)CommonDialogs.TheyShallComeToUs,
		                                            "Prefabs/Dialogs/TheyShallComeToUsChatDialog");
		Singleton<DialogManager>.GetInstance().LoadDialog(  (int)CommonDialogs.MainMenu,            
		                                            "Prefabs/Dialogs/MainMenuTitle");
		Singleton<DialogManager>.GetInstance().LoadDialog(  (int)CommonDialogs.GameStartMenu,       
		                                            "Prefabs/Dialogs/MainMenuSmall3");
		Singleton<DialogManager>.GetInstance().LoadDialog(  (int)CommonDialogs.DisplayMenu,         
		                                            "Prefabs/Dialogs/MainMenuDisplay");
		Singleton<DialogManager>.GetInstance().LoadDialog(  (int)CommonDialogs.ControlsMenu,        
		                                            "Prefabs/Dialogs/MainMenuSmall3");
		Singleton<DialogManager>.GetInstance().LoadDialog(  (int)CommonDialogs.OptionsMenu,         
		                                            "Prefabs/Dialogs/MainMenuSmall4");
		Singleton<DialogManager>.GetInstance().LoadDialog(  (int)CommonDialogs.ResolutionMenu,      
		                                            "Prefabs/Dialogs/ResolutionMenu");
		Singleton<DialogManager>.GetInstance().LoadDialog(  (int)CommonDialogs.InputDeviceMenu,      
		                                            "Prefabs/Dialogs/MainMenuSmall3");
		Singleton<DialogManager>.GetInstance().LoadDialog(  (int)CommonDialogs.SoundsMenu,          
		                                            "Prefabs/Dialogs/SoundMenu");
		Singleton<DialogManager>.GetInstance().LoadDialog(  (int)CommonDialogs.SettingsMenu,        
		                                            "Prefabs/Dialogs/MainMenuSetting");
		Singleton<DialogManager>.GetInstance().LoadDialog(  (int)CommonDialogs.ControlConfigMenu,   
		                                            "Prefabs/Dialogs/MainMenuControlConfig");
		Singleton<DialogManager>.GetInstance().LoadDialog(  (int)CommonDialogs.TutorialDialog,   
		                                            "Prefabs/Dialogs/Tutorial");
		Singleton<DialogManager>.GetInstance().LoadDialog(  (int)CommonDialogs.CenteredTransparentDialog,   
		                                            "Prefabs/Dialogs/CenteredTransparentDialog");
		Singleton<DialogManager>.GetInstance().LoadDialog(  (int)CommonDialogs.Jukebox,   
		                                            "Prefabs/Dialogs/Jukebox");
		Singleton<DialogManager>.GetInstance().LoadDialog(  (int)CommonDialogs.SkipTip,   
		                                            "Prefabs/Dialogs/SkipTipDialog");
		Singleton<DialogManager>.GetInstance().LoadDialog(  (int)CommonDialogs.NewGameQuestion,   
		                                            "Prefabs/Dialogs/MainMenuAreYouSure");
		Singleton<DialogManager>.GetInstance().LoadDialog(  (int)CommonDialogs.GenericMenu3,          
		                                            "Prefabs/Dialogs/MainMenuSmall3");
		Singleton<DialogManager>.GetInstance().LoadDialog(  (int)CommonDialogs.GenericMenu4,        
		                                            "Prefabs/Dialogs/MainMenuSmall4");
		Singleton<DialogManager>.GetInstance().LoadDialog(  (int)CommonDialogs.DebugMenu,          
		                                            "Prefabs/Dialogs/DebugMenu");
		Singleton<DialogManager>.GetInstance().LoadDialog(  (int)CommonDialogs.Credits,          
		                                            "Prefabs/Dialogs/Credits");
		Singleton<DialogManager>.GetInstance().LoadDialog(  (int)CommonDialogs.GamepadDetection,    
		                                            "Prefabs/Dialogs/GamepadDetection");

		// The Mockups scene hands control to its MockupController. Any scene holding a Player
		// starts gameplay directly in that scene. "Game Start" starts the tutorial or intro. Any
		// other scene pushes no state.
		if(Application.loadedLevelName == "Mockups") {
			_InitializeMockups();
		} else {
			ScreenFade.FadeOut(null, 0.0f, 99);
			if(FindObjectOfType(typeof(Player)) != null) {
				_InitializeGame(new LoadLevelState.LoadLevelStateData(Application.loadedLevelName));
			} else if(Application.loadedLevelName == "Game Start") {
				_InitializeTutorial();
			}
		}
	}

	private void _InitializeInput() {
		// Creates Rewired's input manager from Resources only when the scene does not already
		// contain one.
		if(FindObjectOfType(typeof(Rewired.InputManager)) == null) {
			Instantiate(Resources.Load("Rewired Input Manager") as GameObject);
		}

		_input = Rewired.ReInput.players.GetPlayer(0);

		// Creates the JoystickManager singleton before _ReassignJoystickButtonsFromSave, which
		// calls into it.
		Singleton<JoystickManager>.GetInstance();

		_ReassignJoystickButtonsFromSave();

		if(Misc.IsMobile) {
			_InitializeTouchInput();
		}
	}

	/// <summary>
	/// Reapplies the six saved gamepad bindings. Runs at startup and again on each joystick
	/// connection.
	/// </summary>
	private void _ReassignJoystickButtonsFromSave() {
		_LoadSavedButtonReassignment(GameData.GAMEPAD_START, "Start");
		_LoadSavedButtonReassignment(GameData.GAMEPAD_A, "Jump");
		_LoadSavedButtonReassignment(GameData.GAMEPAD_UP, "Up");
		_LoadSavedButtonReassignment(GameData.GAMEPAD_DOWN, "Down");
		_LoadSavedButtonReassignment(GameData.GAMEPAD_RIGHT, "Right");
		_LoadSavedButtonReassignment(GameData.GAMEPAD_LEFT, "Left");
	}
	
	/// <summary>
	/// A saved binding is six comma-separated fields: element type, axis range and pole by enum
	/// name, then three integers. A wrong field count skips the binding silently. A bad enum name
	/// or number makes Enum.Parse or int.Parse throw.
	/// </summary>
	private void _LoadSavedButtonReassignment(string buttonId, string actionName) {
		if(SaveLoad.HasData(buttonId)) {
			string savedStartButton;
			SaveLoad.Load(buttonId, out savedStartButton);
			string[] start_config = savedStartButton.Split(new char[]{','});
			if(start_config.Length != 6) {
				return;
			}
			
			Singleton<JoystickManager>.GetInstance().ReassignButton(actionName,
			                                     (Rewired.ControllerElementType)System.Enum.Parse(typeof(Rewired.ControllerElementType), start_config[0]),
			                                     (Rewired.AxisRange)System.Enum.Parse(typeof(Rewired.AxisRange), start_config[1]),
			                                     (Rewired.Pole)System.Enum.Parse(typeof(Rewired.Pole), start_config[2]),
			                                     int.Parse(start_config[3]),
			                                     int.Parse(start_config[4]),
			                                     int.Parse(start_config[5]));
		}
	}

	private void _InitializeTouchInput() {
		// A value of -1 is Unity's SleepTimeout.NeverSleep, which keeps the screen on while touch
		// controls are in use.
		Screen.sleepTimeout = -1;
		GameObject g = Instantiate(Resources.Load("Touch Controls") as GameObject) as GameObject;
		g.transform.position = new Vector3(-9999, 9966, -2224);
		// The touch controls persist across scene loads like the manager. The dpad, abutton and
		// startbutton children are marked the same way below.
		DontDestroyOnLoad(g);

		_touchInput = g.GetComponent<TouchControllerExample>();

		// dpad
		GameObject jobj = _touchInput.transform.GetChild(0).GetChild(0).FindChild("dpad").gameObject;
		DontDestroyOnLoad(jobj);
		Rect joypadRect = DefaultJoypadRect;
		
		// A saved entry is "x,y,scale", parsed with the invariant culture, and the third field
		// fills both width and height. "-510,-168,1.5" places the d-pad at (-510,-168) with scale
		// 1.5. A scale above 5 falls back to 1. With no entry, the default is saved as "x,y,1".
		if(SaveLoad.HasData(GameData.TOUCH_JOYSTICK)) {
			string srect = string.Empty;
			SaveLoad.Load(GameData.TOUCH_JOYSTICK, out srect);
			string[] srects = srect.Split(new char[]{','});
			joypadRect = new Rect(float.Parse(srects[0], CultureInfo.InvariantCulture), float.Parse(srects[1], CultureInfo.InvariantCulture), float.Parse(srects[2], CultureInfo.InvariantCulture), float.Parse(srects[2], CultureInfo.InvariantCulture));
			if(joypadRect.width > 5.0f || joypadRect.height > 5.0f) {
				joypadRect.height = joypadRect.width = 1.0f;
			}
		} else {
			string sd = joypadRect.xMin + "," + joypadRect.yMin + "," + 1;
			SaveLoad.Save(GameData.TOUCH_JOYSTICK, sd);
		}

		jobj.transform.localPosition = new Vector3(joypadRect.x, joypadRect.y, 0.0f);
		jobj.transform.localScale = new Vector3(joypadRect.width, joypadRect.width, 1.0f);

		UISprite joyspr = jobj.GetComponent<UISprite>();
		(joyspr.collider as BoxCollider).size = new Vector3(joyspr.width + 42, joyspr.height + 42, 10);

		TouchJoystick joy = jobj.GetComponent<TouchJoystick>();
		// Stick movement within half the range on either axis is ignored.
		joy.deadZone = new Vector2(0.5f, 0.5f);
		
		// a button
		GameObject abobj = _touchInput.transform.GetChild(0).GetChild(0).FindChild("abutton").gameObject;
		DontDestroyOnLoad(abobj);
		joypadRect = DefaultARect;
		
		if(SaveLoad.HasData(GameData.TOUCH_A)) {
			string srect = string.Empty;
			SaveLoad.Load(GameData.TOUCH_A, out srect);
			string[] srects = srect.Split(new char[]{','});
			joypadRect = new Rect(float.Parse(srects[0], CultureInfo.InvariantCulture), float.Parse(srects[1], CultureInfo.InvariantCulture), float.Parse(srects[2], CultureInfo.InvariantCulture), float.Parse(srects[2], CultureInfo.InvariantCulture));
			if(joypadRect.width > 5.0f || joypadRect.height > 5.0f) {
				joypadRect.height = joypadRect.width = 1.0f;
			}
		} else {
			string sd = joypadRect.xMin + "," + joypadRect.yMin + "," + 1;
			SaveLoad.Save(GameData.TOUCH_A, sd);
		}
		
		abobj.transform.localPosition = new Vector3(joypadRect.x, joypadRect.y, 0.0f);
		abobj.transform.localScale = new Vector3(joypadRect.width, joypadRect.width, 1.0f);

		TouchButton jabutton = abobj.GetComponent<TouchButton>();

		// start button
		GameObject sbobj = _touchInput.transform.GetChild(0).GetChild(0).FindChild("startbutton").gameObject;
		DontDestroyOnLoad(sbobj);
		joypadRect = DefaultStartRect;
		
		if(SaveLoad.HasData(GameData.TOUCH_START)) {
			string srect = string.Empty;
			SaveLoad.Load(GameData.TOUCH_START, out srect);
			string[] srects = srect.Split(new char[]{','});
			joypadRect = new Rect(float.Parse(srects[0], CultureInfo.InvariantCulture), float.Parse(srects[1], CultureInfo.InvariantCulture), float.Parse(srects[2], CultureInfo.InvariantCulture), float.Parse(srects[2], CultureInfo.InvariantCulture));
			if(joypadRect.width > 5.0f || joypadRect.height > 5.0f) {
				joypadRect.height = joypadRect.width = 1.0f;
			}
		} else {
			string sd = joypadRect.xMin + "," + joypadRect.yMin + "," + 1;
			SaveLoad.Save(GameData.TOUCH_START, sd);
		}
		
		sbobj.transform.localPosition = new Vector3(joypadRect.x, joypadRect.y, 0.0f);
		sbobj.transform.localScale = new Vector3(joypadRect.width, joypadRect.width, 1.0f);
		
		TouchButton jstartbutton = sbobj.GetComponent<TouchButton>();

		// These arrays fix the indices the input properties read: joysticks[0] is the d-pad,
		// buttons[0] the A button and buttons[1] start.
		_touchInput.joysticks = new TouchJoystick[1] {joy};
		_touchInput.buttons = new TouchButton[2] {jabutton, jstartbutton};

		// Touch controls start in the square d-pad layout.
		_SetDPad4Dir();
	}

	private void _InitializeScene(LoadLevelState.LoadLevelStateData data) {
		// if we are at the main menu, play the intro animation
		if(data != null && data.levelName == "Game Start") {
			_InitializeIntro(data);
		} else { // otherwise just instantiate everything as usual
			// Any other level name, or null data, goes to gameplay.
			_InitializeGame(data);
		}
	}

	private void _InitializeIntro(LoadLevelState.LoadLevelStateData data) {
		if(Misc.IsMobile) {
			_SetDPad4Dir();
		}
		_currentLevel = data.levelName;
		// With animation, IntroSceneState runs first, and its OnDone message later swaps in
		// MainMenuState. Without it, the main menu is pushed directly.
		if(data.playAnimation) {
			_stateMachine.Push(new IntroSceneState(this));
		} else {
			_stateMachine.Push(new MainMenuState(this, true));
		}
	}

	private void _InitializeTutorial() {
		// The tutorial only runs when there is no saved game; otherwise the main menu intro is
		// used.
		if(_gameData.HasSavedGame()) {
			_InitializeIntro(new LoadLevelState.LoadLevelStateData("Game Start"));
		} else {
			_stateMachine.Push(new TutorialState(this));
		}
	}

	private void _InitializeGame(LoadLevelState.LoadLevelStateData data) {
		_currentLevel = data.levelName;
		// Records the level name and starts gameplay with the challenge flag carried in the load
		// data.
		_stateMachine.Push(new GameState(this, data.levelName, data.isChallenge));
	}

	private void _InitializeMockups() {
		// Pushes no state; the scene's MockupController drives everything, and nothing happens
		// when none is found.
		MockupController mockupController = FindObjectOfType(typeof(MockupController)) as MockupController;
		if(mockupController != null) {
			mockupController.RunMockupSequence(this);
		}
	}

	private void _InitializeSavedData() {
		float savedVolume = 0.0f;

		// Writes defaults for missing keys so later loads find a value. Shadows default to 0 only
		// on mobile.
		if(!SaveLoad.HasData(GameData.SETTINGS_MENU_SELECTION)) {
			SaveLoad.Save(GameData.SETTINGS_MENU_SELECTION, 0);
		}

		if(!SaveLoad.HasData(GameData.SHADOWS_KEY) && Misc.IsMobile) {
			SaveLoad.Save(GameData.SHADOWS_KEY, 0);
		}

		if(SaveLoad.HasData(GameData.AUDIO_MUSIC_KEY)) {
			SaveLoad.Load(GameData.AUDIO_MUSIC_KEY, out savedVolume);
			// The saved music volume also drives ambience. The effects volume is only loaded when
			// a music volume exists.
			Singleton<AudioManager>.GetInstance().SetTypeMasterVolume(AudioId.MUSIC, savedVolume);
			Singleton<AudioManager>.GetInstance().SetTypeMasterVolume(AudioId.AMBIENCE, savedVolume);

			SaveLoad.Load(GameData.AUDIO_SFX_KEY, out savedVolume);
			Singleton<AudioManager>.GetInstance().SetTypeMasterVolume(AudioId.EFFECTS, savedVolume);
		}

		// When no device type is saved, the platform default is stored by name. The saved name is
		// then matched against the enum below, and a name that does not match leaves the Awake
		// value in place.
		if(!SaveLoad.HasData(GameData.DEVICE_TYPE)) {
			DeviceType saveType = DeviceType.Keyboard;
			if(Misc.IsMobile) {
				saveType = DeviceType.Touch;
			} else if(Application.isEditor || Application.platform == RuntimePlatform.WindowsPlayer) {
				saveType = DeviceType.Keyboard;
			}
			SaveLoad.Save(GameData.DEVICE_TYPE, saveType.ToString());
		}

		string savedType;
		SaveLoad.Load(GameData.DEVICE_TYPE, out savedType);
		foreach(DeviceType type in System.Enum.GetValues(typeof(DeviceType))) {
			if(type.ToString() == savedType) {
				_deviceType = type;
				break;
			}
		}

		if(Misc.IsMobile) {
			// FULL is the default when no resolution has been saved.
			int sResolution = (int)GameData.ResolutionType.FULL;
			if(SaveLoad.HasData(GameData.RESOLUTION_KEY)) {
				SaveLoad.Load(GameData.RESOLUTION_KEY, out sResolution);
			}
			// The factor scales the current resolution. For example, PERFORMANCE turns 1280x720
			// into 640x360, and NORMAL turns it into 960x540. FULL, or any unknown value, leaves it
			// unchanged.
			Vector2 res = new Vector2(Screen.currentResolution.width, Screen.currentResolution.height);
			switch((GameData.ResolutionType)sResolution) {
			case GameData.ResolutionType.PERFORMANCE:
				res *= 0.5f;
				break;
			case GameData.ResolutionType.NORMAL:
				res *= 0.75f;
				break;
			default:
				break;
			}
			// Applies the scaled size while keeping the current fullscreen setting.
			Screen.SetResolution((int)res.x, (int)res.y, Screen.fullScreen);
		}
	}
}
