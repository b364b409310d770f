/*
 * Runs one play session of a level as a state that owns a nested state machine of sub-states and
 * reacts to messages from scene objects, timers and those sub-states. Enter subscribes to the
 * message bus and gathers scene objects into lists. It then hides pickups, sets up lights, and
 * either restores a saved run (lives, spawn index, health, consumed planet points) or prepares a
 * new or challenge run, scheduling the level-start flow with timers. Process ticks the nested
 * machine, keeps most lights on the player, and handles the start button for pausing through
 * _canPause and _enableSafePause. OnMessage is the central dispatcher: a finished sub-state
 * usually reports back, is popped, and the next sub-state is chosen. Exit pops every sub-state and
 * unsubscribes exactly the messages Enter subscribed.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Engine.StateMachine;
using Engine.Messaging;
using Engine.Dialog;
using Engine.Utility;
using Rewired;
using Engine.Audio;
using Engine.Cameras;

class GameState : State, ITextReplaceMapper
{
	/// <summary>
	/// Private timer message fired when a scripted spawn walk ends. PlayerHUD.OnQuitGame also uses
	/// it as the key to cancel that pending timer.
	/// </summary>
	const string OnEnableController = "GameState.OnEnableController";
    /// <summary>
    /// Lives given at Enter and after _OnContinue. A saved game replaces it with the stored count.
    /// </summary>
    const int _startLives = 5;
    /// <summary>
    /// Nested machine for the sub-state running on top of normal play. A Peek result of null means
    /// plain play with no sub-state, which _CanTeleport and _OnTriggeredBoss rely on.
    /// </summary>
    private StateMachine _stateMachine = new StateMachine();
    /// <summary>
    /// Only stores the level name and challenge flag. All scene lookups wait until Enter.
    /// </summary>
    public GameState(IMessageReceiver observer, string levelName, bool isChallenge) : base(observer)
	{
        _levelName = levelName;
        _isChallenge = isChallenge;
	}

    /// <summary>
    /// Message names used by this state and its observers. Several are sent to this state itself
    /// through TimerManager, so that a step runs after a delay.
    /// </summary>
    public static string OnGameInit = "GameState.OnGameInit";
    public static string OnGameStart = "GameState.OnGameStart";
	public static string OnGameExit = "GameState.OnGameExit";
    public static string OnResetGame = "GameState.OnResetGame";
    public static string OnResetAfterGameOver = "GameState.OnResetAfterGameOver";
    public static string OnCanPause = "GameState.OnCanPause";
    public static string OnReloadLevel = "GameState.OnReloadLevel";
    public static string OnShowLevelText = "GameState.OnShowLevelText";
    public static string OnDoneShowingLevelText = "GameState.OnDoneShowingLevelText";
    public static string OnEnableNote = "GameState.OnEnableNote";
    public static string OnEnableChallenge = "GameState.OnEnableChallenge";
    public static string OnEnableSafePause = "GameState.OnEnableSafePause";
    /// <summary>
    /// Set after a start-button press, so pausing is re-armed only once the button has been
    /// released (see Process). OnEnableSafePause can also set it.
    /// </summary>
    private bool _enableSafePause;


    public override void Enter()
    {
        base.Enter();

        // Every subscription here has a matching Unsubscribe in Exit. Adding a message to one list
        // needs the same change in the other.
        MessageSubscription.GetInstance().Subscribe(Player.OnDeath, this);
        MessageSubscription.GetInstance().Subscribe(ExtraLife.OnConsumeLife, this);
        MessageSubscription.GetInstance().Subscribe(Note.OnConsumeNote, this);
        MessageSubscription.GetInstance().Subscribe(Engine.Utility.CinemaTrigger.OnCinemaTriggered, this);
        MessageSubscription.GetInstance().Subscribe(Teleport.OnTeleport, this);
        MessageSubscription.GetInstance().Subscribe(CheckPoint.OnCheckPointTriggered, this);
        MessageSubscription.GetInstance().Subscribe(WizardController.OnWizardTriggered, this);
        MessageSubscription.GetInstance().Subscribe(PlayerHUD.OnQuitGame, this);
        MessageSubscription.GetInstance().Subscribe(BossTrigger.OnBossTriggered, this);
        MessageSubscription.GetInstance().Subscribe(OnCanPause, this);
        MessageSubscription.GetInstance().Subscribe(ChattableNPC.OnChattingWithNPC, this);
        MessageSubscription.GetInstance().Subscribe(OnEnableSafePause, this);
        MessageSubscription.GetInstance().Subscribe(DisplayMenu.OnSetShadows, this);
        MessageSubscription.GetInstance().Subscribe(PlayerHUD.OnChallengeFailed, this);
        // Lives are reset before the saved-game branch below, which may replace the count.
        _lives = _startLives;   
        // These lookups fill the lists that later helpers iterate. _HideItems, the light setup and
        // _SetUpChallenge all need them done first.
        _FindGameHUD();
        _FindPlayer();
        _FindSpawns();
        _FindEnemies();
        _FindExtraLives();
        _FindPlanetPoints();
        _FindHearts();
        _FindNotes();
        _FindLights();
        _FindWizardControllers();
        _LoadTextReplaceMap();
		// Pickups, proximity loading and enemies start switched off here. _ResetGame later
		// re-enables proximity loading and resets enemies and hearts.
		_HideItems();
		_TurnOffAllLights();
        _SetLightBias();
        _EnableLoadByProximity(false);
        _EnableEnemies(false);

        // A fresh machine drops any sub-states left over from an earlier Enter.
        _stateMachine = new StateMachine();

        // The default spawn is the one named "Start", or the first spawn found if none has that
        // name.
        _lastSpawnLocation = _FindStartSpawn();

        if (_lastSpawnLocation == null)
        {
            _lastSpawnLocation = _spawns[0];
        }

        // Saved runs are ignored in challenge mode.
        if (Rennomex.GetInstance().MyGameData.HasSavedGame() && (!_isChallenge))
        {
            // Cleared first, so a saved spawn index below zero leaves it null. OnGameInit then
            // falls back to the start spawn.
            _lastSpawnLocation = null;
            _lives = Rennomex.GetInstance().MyGameData.SavedLives();
            MessageSubscription.GetInstance().Dispatch(PlayerHUD.OnUpdateLives, new PlayerHUD.UpdateLivesData(_lives));
            int saveSpawn = Rennomex.GetInstance().MyGameData.SavedSpawn();
            if (saveSpawn >= 0)
            {
                // The saved index is a position in _spawns, as written by _QuickSaveGame through
                // IndexOf. It only points at the same spawn if the lookup lists spawns in the same
                // order on each load.
                _lastSpawnLocation = _spawns[saveSpawn];  
            }
            _player.GetComponent<Health>().health = Rennomex.GetInstance().MyGameData.SavedHealth();
            // The health and planet-point HUD updates go out by timer one second later, on the
            // same delay as OnGameInit.
            TimerManager.GetInstance().StartTimer(1f, MessageSubscription.GetInstance(), Health.OnHealthChanged, _player.GetComponent<Health>().health);
            List<int> consumedPlanetPoints = Rennomex.GetInstance().MyGameData.SavedPlanetPoints();
            foreach (int v in consumedPlanetPoints)
            {
                // The saved values are indices into _planetPointsObjects, written by
                // _GetCollectedPPs.
                _planetPointsObjects[v].ShortCircuitConsume();  
            }
            TimerManager.GetInstance().StartTimer(1f, MessageSubscription.GetInstance(), PlanetPoint.OnConsumePlanetPoint, consumedPlanetPoints.Count);
            // The player is told the restored count directly. For example, three saved indices
            // send 3 here, and the HUD gets 3 a second later.
            _player.OnMessage(PlanetPoint.OnShortCircuit, consumedPlanetPoints.Count);
            // Start game after 1 second delay
            TimerManager.GetInstance().StartTimer(1f, this, OnGameInit);
        }
        else
        {
            // New and challenge runs show the level title first. When its chat finishes,
            // ChatDialog.OnDoneProcessingChat leads to OnGameInit.
            if (_isChallenge)
            {
                _SetUpChallenge();
            }
            TimerManager.GetInstance().StartTimer(1f, this, OnShowLevelText);
        }

        // Raises a counter on Rennomex. Exit lowers it again, and several spawn and game-over
        // paths also lower or raise it.
        Rennomex.GetInstance().AddVerticalControllerEnabler();
    }   

    public override void Process()
    {
        base.Process();
        // The top sub-state ticks before the light and pause handling below.
        _stateMachine.Process();

        // Lights whose name lacks "Cookie" follow the player every frame. Destroyed lights compare
        // equal to null under Unity's check and are skipped.
        foreach (Light l in _lights)
        {
            if (l == null)
            {
                continue;
            }
            if (!l.name.Contains("Cookie"))
            {
                l.transform.position = _player.transform.position;
            }
        }

        // Pausing toggles on the start-button press. Whether a PauseScreen singleton exists
        // decides between pausing, which stops the challenge timer, and unpausing, which resumes
        // it.
        if (_canPause)
        {
            if (Rennomex.GetInstance().StartButtonDown)
            {
                if (PauseScreen.DoesSingletonExist())
                {
                    _gameHUD.EnableChallengeTimer(true);
                    PauseScreen.GetInstance().Unpause();
                }
                else
                {
                    _gameHUD.EnableChallengeTimer(false);
                    PauseScreen.GetInstance().Pause();
                }

                // Pausing stays blocked until the else branch sees the start button released, so
                // one long press cannot toggle twice.
                _canPause = false;
                _enableSafePause = true;
            }
        }
        else
        {
            // Re-arms pausing only once the start button reads as up. This covers both a press
            // handled above and OnEnableSafePause from elsewhere.
            if (_enableSafePause && (!Rennomex.GetInstance().StartButton))
            {
                _enableSafePause = false;
                _canPause = true;
            }

            // While pausing is blocked, Jump skips the intro in the control room scene, once that
            // intro's CinemaState is on top (not during the level title before it).
            if (Rennomex.GetInstance().JumpButtonDown && 
                Misc.FindGameObjectExt("Control Room Scene") != null &&
                Rennomex.GlobalData.watchedIntroAnimation &&
                _stateMachine.Peek() is CinemaState)
            {

                (_stateMachine.Peek() as CinemaState).SkipEntireEvent();
            }
        }

    }

	public override void Exit()
	{
        base.Exit();
        // Pops every sub-state before announcing OnGameExit and dropping the subscriptions.
        _stateMachine.PopAll();
		MessageSubscription.GetInstance().Dispatch(OnGameExit, null);
		MessageSubscription.GetInstance().Unsubscribe(Player.OnDeath, this);
        MessageSubscription.GetInstance().Unsubscribe(ExtraLife.OnConsumeLife, this);
        MessageSubscription.GetInstance().Unsubscribe(Note.OnConsumeNote, this);
        MessageSubscription.GetInstance().Unsubscribe(Engine.Utility.CinemaTrigger.OnCinemaTriggered, this);
        MessageSubscription.GetInstance().Unsubscribe(Teleport.OnTeleport, this);
        MessageSubscription.GetInstance().Unsubscribe(CheckPoint.OnCheckPointTriggered, this);
        MessageSubscription.GetInstance().Unsubscribe(WizardController.OnWizardTriggered, this);
        MessageSubscription.GetInstance().Unsubscribe(PlayerHUD.OnQuitGame, this);
        MessageSubscription.GetInstance().Unsubscribe(BossTrigger.OnBossTriggered, this);
        MessageSubscription.GetInstance().Unsubscribe(OnCanPause, this);
        MessageSubscription.GetInstance().Unsubscribe(ChattableNPC.OnChattingWithNPC, this);
        MessageSubscription.GetInstance().Unsubscribe(OnEnableSafePause, this);
        MessageSubscription.GetInstance().Unsubscribe(DisplayMenu.OnSetShadows, this);
        MessageSubscription.GetInstance().Unsubscribe(PlayerHUD.OnChallengeFailed, this);

        // Undoes the increment made in Enter.
        Rennomex.GetInstance().SubtractVerticalControllerEnabler();
	}

	/// <summary>
	/// Handles subscribed messages and the messages that sub-states and timers send back. A new run
	/// flows OnShowLevelText, then chat done, then OnGameInit two seconds later, then an intro or
	/// character select. A death flows DeathState, then ShowLivesLeftState or straight to
	/// post-death, then character select or GameoverState.
	/// </summary>
	public override void OnMessage (string message, object data)
	{
        base.OnMessage (message, data);

        if (message == OnGameStart)
        {
            // Pops the top sub-state, resets the scene and spawns the player at _lastSpawnLocation
            // before the HUD is shown.
            _stateMachine.Pop();
            _ResetGame();
            _SpawnPlayer();
            _gameHUD.gameObject.SetActive(true);
        }
        else if (message == OnShowLevelText)
        {
            ChatDialog diag = DialogManager.GetInstance().OpenDialog((int)Rennomex.CommonDialogs.CenteredTransparentDialog, this) as ChatDialog;
            string levelString = 
                // Level 1
                "LEVEL 1 - WHO CARES?"
                ;
            // The label is first measured with the full text so it can be centred, then emptied so
            // the chat dialog writes it out itself. A printed width of 400 puts it at x = -200.
            UILabel componentLabel = diag.GetComponentInChildren<UILabel>();
            componentLabel.text = levelString;
            componentLabel.ProcessText();
            componentLabel.transform.localPosition = Vector2.right * -componentLabel.printedSize.x * 0.5f;
            componentLabel.text = string.Empty;
            CinematicEvent.EventData chatData = new CinematicEvent.EventData();
            chatData.tag = CinematicEvent.TagType.chat.ToString();
            chatData.attributes.Add(CinematicEvent.ChatAttributes.text.ToString(), levelString);
            diag.ProcessChatDialog(chatData);

            // Ends at gameInit through message below
        }
        else if (message == Engine.Utility.CinemaTrigger.OnCinemaTriggered)
        {
            _canPause = false;
            // Cinema triggers pass themselves as data. Their key and raw text go to the new
            // CinemaState.
            _stateMachine.Push(new CinemaState(this, this, (data as Engine.Utility.CinemaTrigger).cinemaKey, (data as Engine.Utility.CinemaTrigger).RawText));
        }
        else if (message == ChattableNPC.OnChattingWithNPC)
        {
            _canPause = false;
            string text = string.Empty;
            // The chat CinemaState is pushed only when the NPC's event loads.
            if (Engine.Utility.CinematicEvent.LoadEvent((data as ChattableNPC).cinemaKey, out text))
            {
                _chattingNPC = data as ChattableNPC;
                _isChattingWithNPC = true;
                // The NPC flag makes the CinematicEvent.OnDone branch hand control back instead of
                // fading in and spawning.
                _stateMachine.Push(new CinemaState(this, this, (data as ChattableNPC).cinemaKey, text, true, true, null, false));
            }
        }
        else if (message == Engine.Utility.CinematicEvent.OnDone)
        {
            // The data is cast to CinemaState.CinemaStateData to reach the finished event.
            Engine.Utility.CinematicEvent currentEvent = (data as CinemaState.CinemaStateData).cinematicEvent;
            // An event whose name contains "nate intro" re-enables the boss trigger's collider,
            // which _OnTriggeredBoss switches off when fired.
            if (currentEvent.name.Contains("nate intro"))
            {
                BossTrigger bt = Engine.Utility.Misc.FindObjectOfType<BossTrigger>();
                if (bt != null)
                {
                    bt.collider.enabled = true;
                }
            }
            // Once popped, pausing returns after 0.2 s unless a GameIntroState is now on top.
            _stateMachine.Pop();
            if (!(_stateMachine.Peek() is GameIntroState))
            {
                TimerManager.GetInstance().StartTimer(0.2f, this, OnCanPause, true);
            }

            // If another sub-state is still active, the message is forwarded to it and the spawn
            // and NPC handling below is skipped.
            if (_stateMachine.Peek() != null)
            {
                _stateMachine.DistributeMessageToTopState(message, data);
            }
            else
            {
                if (!_isChattingWithNPC)
                {
                    // A finished non-NPC cinematic fades in. When its data asks for spawnPlayer,
                    // it moves the camera to the spawn's node if needed and starts the spawn walk.
                    ScreenFade.FadeIn(null, 1f);
                
                    if (_lastSpawnLocation != null)
                    {   
                        CinemaState.CinemaStateData d = (CinemaState.CinemaStateData)data;
                        if (d.spawnPlayer)
                        {
                            if (UnityEngine.Camera.main.GetComponent<CameraVisitor>().currentNode != _lastSpawnLocation.cameraNode)
                            {
                                CameraSwitch.TeleportCamera(_lastSpawnLocation.cameraNode);
                            }
                                    
                            _ControlPlayerViaSpawn();
                            // Lowers the enabler count, as the no-cinematic path in _SpawnPlayer
                            // does.
                            Rennomex.GetInstance().SubtractVerticalControllerEnabler();
                        }
                    }
                }
                else
                {
                    // End of an NPC chat: input and pausing come back, the NPC stops speaking, and
                    // the early return skips the control-room cleanup below.
                    _player.EnableInput(true);
                    _canPause = true;
                    _isChattingWithNPC = false;
                    _player.OnMessage(Player.OnDoneChattingWithNPC, null);
                    if (_chattingNPC != null)
                    {
                        _chattingNPC.OnSpeak(false);
                    }
                    _chattingNPC = null;
                    return;
                }
            }
            // After any finished cinematic, the control-room scene and the HUD object are removed
            // if present and the music stops. Because DestroyImmediate removes the scene at once,
            // _HasIntroCinematic then only checks Cutscenes/Intro, and character select follows if
            // nothing is found.
            GameObject gob = Misc.FindGameObjectExt("Control Room Scene");
            if (gob != null)
            {
                GameObject.DestroyImmediate(gob);
                GameObject.DestroyImmediate(Misc.FindGameObjectExt("HUD"));
                AudioManager.GetInstance().StopAudio(AudioId.MUSIC);
                if (!_HasIntroCinematic())
                {
                    _GotoCharacterSelect();
                }
            }
        }
        else if (message == ChatDialog.OnDoneProcessingChat)
        {
            // Waits 2 s after the title text finishes before OnGameInit closes the dialog.
            TimerManager.GetInstance().StartTimer(2f, this, OnGameInit);

        }
        else if (message == OnGameInit)
        {
            DialogManager.GetInstance().CloseDialog((int)Rennomex.CommonDialogs.CenteredTransparentDialog);
            if (UnityEngine.Camera.main != null)
            {
                UnityEngine.Camera.main.enabled = true;
            }

        	// A PlayerSpawnOverride in the scene bypasses saves, intros and character select. It
        	// sets the character and optional god mode, then spawns at the PlayerSpawn on the
        	// override's own object.
        	if (MonoBehaviour.FindObjectOfType(typeof(PlayerSpawnOverride)) != null)
        	{
				PlayerSpawnOverride psoverride = MonoBehaviour.FindObjectOfType(typeof(PlayerSpawnOverride)) as PlayerSpawnOverride;
                if (psoverride.enableGodMode)
                {
                    _player.isGod = true;
                }
                _player.ChangeCharacter((int)psoverride.player);
				PlayerSpawn spawn = (MonoBehaviour.FindObjectOfType(typeof(PlayerSpawnOverride)) as MonoBehaviour).GetComponent<PlayerSpawn>();
				_ResetGame();
				_SpawnPlayer(spawn);
				_gameHUD.gameObject.SetActive(true);
                ScreenFade.FadeIn(null, 1f);
                AudioManager.GetInstance().FadeIn(AudioId.AMBIENCE, 1f);

                return;
        	}

            // Ambience is silenced at once. The intro paths fade it back in.
            AudioManager.GetInstance().FadeOut(AudioId.AMBIENCE, 0f, false);

			// A saved run sitting at a spawn other than the start goes straight to character
			// select, with no intro.
			if (Rennomex.GetInstance().MyGameData.HasSavedGame() && _lastSpawnLocation != null && _lastSpawnLocation != _FindStartSpawn())
			{
				_GotoCharacterSelect();
			}
			else 
			{
				// Otherwise the start spawn (or the first spawn) is used, and an intro cinematic,
				// if the scene has one, plays before character select.
				if (_lastSpawnLocation == null)
				{
					_lastSpawnLocation = _FindStartSpawn();
					if (_lastSpawnLocation == null)
					{
						_lastSpawnLocation = _spawns[0];
					}
				}
				_player.Revive();
				if (!_HasIntroCinematic())
				{
					_GotoCharacterSelect();
				}
			}
            // The lives HUD is refreshed on every path except the override's early return.
            MessageSubscription.GetInstance().Dispatch(PlayerHUD.OnUpdateLives, new PlayerHUD.UpdateLivesData(_lives));
        }
        else if (message == GameIntroState.OnDone)
        {
            // The intro finished, so character select follows.
            _stateMachine.Pop();
            _GotoCharacterSelect();
        }
        else if (message == Player.OnDeath)
        {
            _OnPlayerDeath();
        }
        else if (message == ExtraLife.OnConsumeLife)
        {
            _OnExtraLife();
        }
        else if (message == Note.OnConsumeNote)
        {
            // The note's enum value arrives as a boxed int and is stored by name under the loaded
            // scene's name. _FindNotes checks the same pair on the next load.
            Rennomex.GetInstance().MyGameData.CollectNote(Application.loadedLevelName, ((Note.NoteType)(int)data).ToString());
        }
        else if (message == DeathState.OnDeathStateDone)
        {
            // With zero lives the lives screen is skipped, and _GotoPostDeathState drops _lives to
            // -1 and goes to game over. From 2 lives, the screen shows 2, then post-death leaves 1
            // and respawns.
            _stateMachine.Pop();
            if (_lives == 0)
            {
                _GotoPostDeathState();
            }
            else
            {
                _GotoShowLivesLeftState();
            }
        }
        else if (message == ShowLivesLeftState.OnDone)
        {
            _stateMachine.Pop();
            _GotoPostDeathState();
        }
        else if (message == GameoverState.OnGameoverResponse)
        {
            _stateMachine.Pop();
            // A false response reloads the level through the observer, passing the challenge flag.
            // A true response hides the main camera and exits.
            if (!(bool)data)
            {
                ScreenFade.StaticFade(1f);
                _observer.OnMessage(OnReloadLevel, _isChallenge);
            }
            else
            {
                if (UnityEngine.Camera.main != null)
                {
                    UnityEngine.Camera.main.gameObject.SetActive(false);
                }
                _observer.OnMessage(OnGameExit, true);
            }
            
            // Lowers the enabler count as the game-over choice ends.
            Rennomex.GetInstance().SubtractVerticalControllerEnabler();
        }
        else if (message == Teleport.OnTeleport)
        {
            // Teleporting is allowed only in plain play or during a boss fight. A BossState on top
            // is popped before the TeleportState is pushed.
            if (_CanTeleport())
            {
                _stateMachine.Pop();
                _canPause = false;
                _gameHUD.EnableChallengeTimer(false);
                _stateMachine.Push(new TeleportState(this, data as Teleport));
            }
        }
        else if (message == TeleportState.OnTeleportSpawnPlayer)
        {
            // TeleportState reports either a Teleport, whose destination is used, or a PlayerSpawn
            // directly.
            if (data is Teleport)
            {
                _SpawnPlayer((data as Teleport).destination);
            }
            else if (data is PlayerSpawn)
            {
                _SpawnPlayer((data as PlayerSpawn));
            }
        }
        else if (message == TeleportState.OnDone)
        {
            // The arrival spawn becomes the respawn point and is saved. The `as` cast gives null
            // for data that is not a PlayerSpawn.
            _lastSpawnLocation = data as PlayerSpawn;
            _QuickSaveGame();
            _stateMachine.Pop();
            _canPause = true;
        }
        else if (message == CheckPoint.OnCheckPointTriggered)
        {
            // A checkpoint without a spawn logs the error and keeps the last spawn for respawns.
            if ((data as CheckPoint).spawn == null)
            {
                Debug.LogError("No spawn attached to checkpoint.");
            }
            else
            {
                _lastSpawnLocation = (data as CheckPoint).spawn;
            }
            // Saves even when the checkpoint had no spawn, storing the previous one.
            _QuickSaveGame();
        }
        else if (message == WizardController.OnWizardTriggered)
        {
            _OnTriggeredWizard((data as WizardController));
        }
        else if (message == WizardState.OnDone)
        {
            // Wizards stay hidden after a visit, and play, pausing and the challenge timer resume.
            _EnableWizards(false);
            _stateMachine.Pop();
            _player.EnableInput(true);
            _canPause = true;
            _gameHUD.EnableChallengeTimer(true);
        }
        else if (message == PlayerHUD.OnQuitGame)
        {
            // Cancels a pending spawn-walk timer so it cannot fire after quitting. Challenge runs
            // are not saved.
            TimerManager.GetInstance().CancelTimersWithMessage(OnEnableController);
            if (!_isChallenge)
            {
                _QuickSaveGame();
            }
            _stateMachine.PopAll();
            
            // The observer is handed OnGameExit through the fade call.
            ScreenFade.FadeOut(_observer, OnGameExit, false, 1f);

        }
        else if (message == OnEnableController)
        {
            // Zeroes the scripted walk direction before giving input back.
            _player.GetComponent<SimpleCharacterInput2>().SetInput(Vector2.zero);
            _player.GetComponent<SimpleCharacterInput2>().EnableInput = true;
        }
        else if (message == BossTrigger.OnBossTriggered)
        {
            _OnTriggeredBoss(data as BossTrigger);
        }
        else if (message == OnCanPause)
        {
            // Data is a boxed bool, including when sent by the 0.2 s timer in the
            // CinematicEvent.OnDone branch.
            _canPause = (bool)data;
        }
        else if (message == OnEnableSafePause)
        {
            _enableSafePause = (bool)data;
        }
        else if (message == BossState.OnDeath)
        {
            _gameHUD.EnableChallengeTimer(false);
        }
        else if (message == BossState.OnDone)
        {
            // Pops the boss state and restores mobile touch controls and the enabler count.
            // Challenge mode is unlocked only when the player's collected count reaches the scene
            // total, then the credits open.
            _stateMachine.Pop();
            if (Misc.IsMobile)
            {
                Rennomex.GetInstance().TouchInput.enabled = true;
                Rennomex.GetInstance().TouchInput.gameObject.SetActive(true);
                Rennomex.GetInstance().AddVerticalControllerEnabler();
            }
            if (_player.NumCollectedPlanetPoints >= Rennomex.GetInstance().TotalNumberPlanetPointsInScene())
            {
                SaveLoad.Save(GameData.CHALLENGE_MODE_UNLOCKED, true);
            }
            _GoToCredits();
        }
        else if (message == OnEnableNote)
        {
            // Sent by the timer in _FindNotes for notes collected earlier.
            _gameHUD.EnableNote((data as Note).type);
        }
        else if (message == OnEnableChallenge)
        {
            _gameHUD.EnableChallengeTimer((bool)data);
        }
        else if (message == DisplayMenu.OnSetShadows)
        {
            // Reapplies the saved shadow setting after the display menu changes it.
            _SetLightsFromSave();
        }
        else if (message == PlayerHUD.OnChallengeFailed)
        {
            // Zeroing lives first makes the death chain skip the lives screen and end in game
            // over.
            _lives = 0;
            _player.OnMessage(Player.OnInstantDeath, null);
        }
        else if (message == CreditsMenu.OnSubmit)
        {
            // Both credits choices go to game over without clearing data, which writes fresh
            // starting values instead.
            _GoToGameOver(false);
        }
        else if (message == CreditsMenu.OnNoThanks)
        {
            _GoToGameOver(false);
        }
	}

    /// <summary>
    /// Answers text-replacement keys for dialog. "PlayerName" becomes the player object's name in
    /// upper case. Any other key goes to the mapper set up by _LoadTextReplaceMap, which Enter
    /// runs.
    /// </summary>
    public string ReplaceText(string key)
    {
        // replace PlayerName
        if (key == "PlayerName")
        {
            return _player.name.ToUpper();
        }
        return _textReplaceMapper.ReplaceText(key);
    }

    /// <summary>
    /// Prefers a mapper already in the scene. Otherwise one is added to the Rennomex object and
    /// loaded from the text map. The else branch looks it up again, which gives the same result as
    /// the first lookup.
    /// </summary>
    private void _LoadTextReplaceMap()
    {
        if (_textReplaceMapper == null)
        {
            _textReplaceMapper = MonoBehaviour.FindObjectOfType(typeof(TextReplaceMapper)) as TextReplaceMapper;
        }
        if (_textReplaceMapper == null)
        {
           _textReplaceMapper = Rennomex.GetInstance().gameObject.AddComponent<TextReplaceMapper>();
            // The mapping file is loaded only into a newly added mapper. A mapper already in the
            // scene is used as it is.
            _textReplaceMapper.LoadMappingFile("Cinema Events/text_map");    
        }
        else 
        {
            _textReplaceMapper = MonoBehaviour.FindObjectOfType(typeof(TextReplaceMapper)) as TextReplaceMapper;
        }
    }

    /// <summary>
    /// Starts the level's intro if there is one and returns whether a sub-state was pushed, so
    /// callers go to character select on false. The control-room scene with an "Intro" event is
    /// checked first; otherwise a CinemaTrigger on Cutscenes/Intro is wrapped in a GameIntroState.
    /// The screen fades in on every call, even when it returns false.
    /// </summary>
    private bool _HasIntroCinematic()
    {
        ScreenFade.FadeIn(null, 1f);
        GameObject gob = Misc.FindGameObjectExt("Control Room Scene");
        if (gob != null)
        {
            string text = string.Empty;
            if (CinematicEvent.LoadEvent("Intro", out text))
            {
                AudioManager.GetInstance().FadeIn(AudioId.AMBIENCE, 1f);
                _canPause = false;
                CinemaState c = new CinemaState(this, null, "Intro", text, false, false);
                _stateMachine.Push(c);
            }
            else
            {
                return false;
            }
            return true;
        }
        gob = Misc.FindGameObjectExt("Cutscenes/Intro");
        if (gob != null)
        {
            CinemaTrigger ct = gob.GetComponent<CinemaTrigger>();
            if (ct != null)
            {
                _canPause = false;
                _stateMachine.Push(new GameIntroState(ct, this, _SetLightsFromSave));
                return true;
            }
        }
        return false;


    }

    /// <summary>
    /// True in plain play, or while a boss fight is the top sub-state.
    /// </summary>
    private bool _CanTeleport()
    {
        return _stateMachine.Peek() == null || (_stateMachine.Peek() is BossState);

    }

    private void _FindGameHUD()
    {
        _gameHUD = PlayerHUD.GetOrCreateHud();
    }

    private void _FindExtraLives()
    {
        _extraLives = Misc.FindObjectsOfType<ExtraLife>();
    }

    private void _FindEnemies()
    {
        _enemies = Misc.FindObjectsOfType<Enemy>();
    }

	private void _FindPlanetPoints()
	{
		_planetPointsObjects = Misc.FindObjectsOfType<PlanetPoint>();
	}

    private void _FindHearts()
    {
        _hearts = Misc.FindObjectsOfType<Heart>();
    }

    /// <summary>
    /// Notes already collected in this scene are destroyed and dropped from _notes, and the HUD is
    /// told to show each one 0.1 s later. The loop walks a copy so _notes can shrink during it.
    /// </summary>
    private void _FindNotes()
    {
        _notes = Misc.FindObjectsOfType<Note>();
        List<Note> toRemove = new List<Note>(_notes);
        foreach (Note n in toRemove)
        {
            if (Rennomex.GetInstance().MyGameData.HasCollectedNote(Application.loadedLevelName, n.type.ToString()))
            {
                _notes.Remove(n);
                GameObject.Destroy(n.gameObject);
                TimerManager.GetInstance().StartTimer(0.1f, this, OnEnableNote, n);
            }
        }
    }

    /// <summary>
    /// Once the saved VISITED_WIZARD flag is true, every wizard is hidden for the level.
    /// </summary>
    private void _FindWizardControllers()
    {
        _wizardTriggers = Misc.FindObjectsOfType<WizardController>();

        if (SaveLoad.HasData(GameData.VISITED_WIZARD))
        {
            bool foundWizard = false;
            SaveLoad.Load(GameData.VISITED_WIZARD, out foundWizard);
            if (foundWizard)
            {
                _EnableWizards(false);
            }
        }
    }

    private void _FindSpawns()
    {
        _spawns = Misc.FindObjectsOfType<PlayerSpawn>();
    }

    private void _FindLights()
    {
        _lights = Misc.FindObjectsOfType<Light>();
    }

    /// <summary>
    /// Matches the exact object name "Start" and returns null if no spawn has it.
    /// </summary>
    private PlayerSpawn _FindStartSpawn()
    {
        foreach (PlayerSpawn spawn in _spawns)
        {
            if (spawn.name == "Start")
            {
                return spawn;
            }
        }
        return null;
    }
	
	/// <summary>
	/// The player is found once and deactivated until a spawn or _ResetGame activates it. The first
	/// Rewired player is also cached.
	/// </summary>
	private void _FindPlayer()
	{
		if (_player == null)
		{
			_player = MonoBehaviour.FindObjectOfType(typeof(Player)) as Player;
			_player.gameObject.SetActive(false);
		}
        if (_input == null)
        {
            _input = ReInput.players.GetPlayer(0);
        }
	}

	/// <summary>
	/// Places the player at the given spawn, or at _lastSpawnLocation when none is given, then
	/// either plays the spawn's cinematic or starts the walk-in. Passing a spawn also switches
	/// every light off and makes it the respawn point.
	/// </summary>
	private void _SpawnPlayer(PlayerSpawn spawn = null)
	{
        if (_spawns.Count == 0)
        {
            _FindSpawns();
        }
        if (spawn != null)
        {
            foreach (Light l in _lights)
            {
                l.enabled = false;
            }
            _lastSpawnLocation = spawn;
        }

        _player.gameObject.SetActive(true);
        if (_lastSpawnLocation != null)
        {
            _lastSpawnLocation.EnableObjects();
            _lastSpawnLocation.Spawn(_player);
            Camera.main.backgroundColor = _lastSpawnLocation.cameraBackgroundColor;
        }
        // Challenge runs skip a spawn cinematic whose key contains "nate intro".
        bool playCinematic = true;
        if (_isChallenge && _lastSpawnLocation.cinemaKey.Contains("nate intro"))
        {
            playCinematic = false;
        }
        if (_lastSpawnLocation.cinemaKey != string.Empty && playCinematic)
        {
            string text = string.Empty;
            if (CinematicEvent.LoadEvent(_lastSpawnLocation.cinemaKey, out text))
            {
                _canPause = false;
                // Pausing stays off until this cinematic's OnDone, which then runs the camera move
                // and walk-in.
                _stateMachine.Push(new CinemaState(this, this, _lastSpawnLocation.cinemaKey, text, true, true, new CinemaState.CinemaStateData(false, true)));

            }
        }
        else
        {
            _ControlPlayerViaSpawn();
            // The enabler count is lowered only when the player is not climbing.
            if (!_player.IsClimbing)
            {
            Rennomex.GetInstance().SubtractVerticalControllerEnabler();
            }
        }
	}

    /// <summary>
    /// Walks the player in automatically when the spawn has a positive walk distance and the player
    /// is not on a conveyor. Timers then return control and start the challenge timer. A distance
    /// of 6 with runSpeed 4 gives 6 / (0.5 × 4) = 3 s.
    /// </summary>
    private void _ControlPlayerViaSpawn()
    {
        RaycastCharacterController c = _player.GetComponent<RaycastCharacterController>();
        if (!_player.IsOnConveyor && _lastSpawnLocation.distanceToWalk > 0f)
        {
            c.GetComponent<SimpleCharacterInput2>().EnableInput = false;
            c.GetComponent<SimpleCharacterInput2>().SetInput((Vector2)_lastSpawnLocation.directionToWalk);
            float timeToStop = (_lastSpawnLocation.distanceToWalk / (0.5f * c.movement.runSpeed));
            TimerManager.GetInstance().StartTimer(timeToStop, this, OnEnableController);
            TimerManager.GetInstance().StartTimer(timeToStop, this, OnEnableChallenge, true);
        }
        else
        {
            _gameHUD.EnableChallengeTimer(true);
        }
    }

    /// <summary>
    /// Acts on every controller in _wizardTriggers, so the list must hold all of them; see
    /// _OnTriggeredWizard.
    /// </summary>
    private void _EnableWizards(bool flag = true)
    {
        foreach (WizardController wc in _wizardTriggers)
        {
            wc.gameObject.SetActive(flag);
        }
    }
	
	/// <summary>
	/// Enabling also calls Evaluate on each loader. The list is looked up again on each call rather
	/// than cached.
	/// </summary>
	private void _EnableLoadByProximity(bool flag = true)
	{
		List<LoadByProximity> lbps = Misc.FindObjectsOfType<LoadByProximity>();
		foreach (LoadByProximity lbp in lbps)
		{
			lbp.enabled = flag;
            if (flag)
            {
                lbp.Evaluate();
            }
		}
	}
	
	private void _EnableEnemies(bool flag = true)
	{
		foreach (Enemy e in _enemies) 
		{
			e.gameObject.SetActive(flag);
		}
	}
	
	/// <summary>
	/// Applies the saved shadow setting first, then disables every light.
	/// </summary>
	private void _TurnOffAllLights()
	{
        _SetLightsFromSave();
		foreach (Light light in _lights)
		{
			light.enabled = false;
		}
	}

    /// <summary>
    /// Shadow bias is chosen by light name. Every matched light gets 0.4 on mobile. Elsewhere,
    /// Afternoon gets 0.5, Forest 1 and Evening 0.05, and Secret 1 and Underground 0.2. Afternoon
    /// must match exactly, the others by substring, and the first matching branch wins.
    /// </summary>
    private void _SetLightBias()
    {
        foreach (Light light in _lights)
        {
            if (light.name == "Afternoon")
            {
                if (Misc.IsMobile)
                {
                    light.shadowBias = 0.4f;
                }
                else
                {
                    light.shadowBias = 0.5f;
                }
            }
            else if (light.name.Contains("Forest 1"))
            {
                if (Misc.IsMobile)
                {
                    light.shadowBias = 0.4f;
                }
                else
                {
                    light.shadowBias = 0.05f;
                }
            }
            else if (light.name.Contains("Secret 1"))
            {
                if (Misc.IsMobile)
                {
                    light.shadowBias = 0.4f;
                }
                else
                {
                    light.shadowBias = 0.2f;

                }
            }
            else if (light.name.Contains("Underground"))
            {
                if (Misc.IsMobile)
                {
                    light.shadowBias = 0.4f;
                }
                else
                {
                    light.shadowBias = 0.2f;
                }
            }
            else if (light.name.Contains("Evening"))
            {
                if (Misc.IsMobile)
                {
                    light.shadowBias = 0.4f;
                }
                else
                {
                    light.shadowBias = 0.05f;
                }
            }
        }
    }

    /// <summary>
    /// Called from Enter, from the intro state's callback and on DisplayMenu.OnSetShadows. It
    /// always writes the key back, so the first call stores MEDIUM when nothing was saved.
    /// </summary>
    private void _SetLightsFromSave()
    {
        // MEDIUM and any unknown key both mean hard shadows. ALWAYS_ON still goes through the
        // quality-settings step and is saved back, but leaves each light's shadow mode alone.
        int shadowKey = (int)GameData.ShadowSettings.MEDIUM;
        LightShadows shadowValue = LightShadows.Hard; // Default
        if (SaveLoad.HasData(GameData.SHADOWS_KEY))
        {
            SaveLoad.Load(GameData.SHADOWS_KEY, out shadowKey);
            switch (shadowKey)
            {
                case (int)GameData.ShadowSettings.OFF:
                    shadowValue = LightShadows.None;
                    break;
                case (int)GameData.ShadowSettings.MEDIUM:
                    shadowValue = LightShadows.Hard;
                    break;
                case (int)GameData.ShadowSettings.ON:
                    shadowValue = LightShadows.Soft;
                    break;
                default:
                    break;
            }
        }
        foreach (Light light in _lights)
        {
            // Lights carrying IgnoreSettingShadow keep their own shadow mode.
            if (shadowKey != (int)GameData.ShadowSettings.ALWAYS_ON && light.GetComponent<IgnoreSettingShadow>() == null)
            {
                light.shadows = shadowValue;
            }
        }
        // Hard shadows also set a shadow distance of 150 with stable-fit projection. Other modes
        // leave the quality settings unchanged.
        if (shadowValue == LightShadows.Hard)
        {
            QualitySettings.shadowDistance = 150f;
            QualitySettings.shadowProjection = ShadowProjection.StableFit;
        }
        SaveLoad.Save(GameData.SHADOWS_KEY, shadowKey);
    }

    /// <summary>
    /// Challenge mode removes extra lives and planet points and starts at zero lives, so any death
    /// leads to game over. The HUD gets a 600-second limit (10 × 60).
    /// </summary>
    private void _SetUpChallenge()
    {
        foreach (ExtraLife e in _extraLives)
        {
            GameObject.Destroy(e.gameObject);
        }
        _extraLives.Clear();
        foreach (PlanetPoint pp in _planetPointsObjects)
        {
            GameObject.Destroy(pp.gameObject);
        }
        _planetPointsObjects.Clear();
        _lives = 0;
        _gameHUD.EnableChallengeMode((int)((10f * 60f)));


    }

    /// <summary>
    /// Pushes DeathState on top of whatever sub-state is current. Its done message is handled in
    /// OnMessage.
    /// </summary>
    private void _OnPlayerDeath()
    {
        _canPause = false;
        _gameHUD.EnableChallengeTimer(false);
        _stateMachine.Push(new DeathState(this));
	}

	private void _OnExtraLife()
	{
        // The pre-increment means the HUD receives the new count, so 2 lives become 3.
        MessageSubscription.GetInstance().Dispatch(PlayerHUD.OnUpdateLives, new PlayerHUD.UpdateLivesData(++_lives, true));
	}
	
	/// <summary>
	/// Resets lives to the start count, returns to the start spawn (or first spawn), and clears
	/// every sub-state.
	/// </summary>
	private void _OnContinue()
	{
		_player.Revive();
		_lives = _startLives;
		MessageSubscription.GetInstance().Dispatch(PlayerHUD.OnUpdateLives, new PlayerHUD.UpdateLivesData(_lives));
		MessageSubscription.GetInstance().Dispatch(OnResetAfterGameOver, null);
		_lastSpawnLocation = _FindStartSpawn();
        if (_lastSpawnLocation == null)
        {
            _lastSpawnLocation = _spawns[0];
        }

        _stateMachine.PopAll();
    }

    /// <summary>
    /// Ignored in challenge mode. The triggering wizard is taken out of the list while the others
    /// are hidden, then added back, so it alone stays active during WizardState.
    /// </summary>
    private void _OnTriggeredWizard(WizardController wizardController)
    {
        if (_isChallenge)
        {
            return;
        }
        _player.EnableInput(false);
        _player.StopMoving();
        _wizardTriggers.Remove(wizardController);
        _EnableWizards(false);
        _wizardTriggers.Add(wizardController);
        _gameHUD.EnableChallengeTimer(false);
        _canPause = false;
        _stateMachine.Push(new WizardState(this, wizardController, Camera.main));
    }

    /// <summary>
    /// The trigger's collider is switched off so it fires once. The first trigger pushes a
    /// BossState; later triggers, while a BossState is on top, call its Trigger method.
    /// </summary>
    private void _OnTriggeredBoss(BossTrigger bossTrigger)
    {
        bossTrigger.collider.enabled = false;
        if (_stateMachine.Peek() == null || (_stateMachine.Peek() != null && !(_stateMachine.Peek() is BossState)))
        {
            _stateMachine.Push(new BossState(this, bossTrigger, _player, Camera.main));
        }
        else
        {
            (_stateMachine.Peek() as BossState).Trigger();
        }
    }

    /// <summary>
    /// Hides pickups again and blocks pausing before pushing character select.
    /// </summary>
    private void _GotoCharacterSelect()
    {
		_HideItems();
        _canPause = false;
        _stateMachine.Push(new CharacterSelectState(this, _player));
    }

    private void _GotoShowLivesLeftState()
    {
        _canPause = false;
        _stateMachine.Push(new ShowLivesLeftState(this, _lives, _gameHUD.centerLivesCamera, _gameHUD.centerPlayerHead, _gameHUD.centerLives));
    }

    /// <summary>
    /// Decrements lives: below zero goes to game over, otherwise the HUD is updated and the player
    /// revived for character select. The HUD and proximity loading stay off until the OnGameStart
    /// path turns them on.
    /// </summary>
    private void _GotoPostDeathState()
    {
        _gameHUD.gameObject.SetActive(false);
        _EnableLoadByProximity(false);
        if (--_lives < 0)
        {
            // Go to Game Over screen;
            _GoToGameOver();
        }
        else
        {
            MessageSubscription.GetInstance().Dispatch(PlayerHUD.OnUpdateLives, new PlayerHUD.UpdateLivesData(_lives));
            _player.Revive();
            _GotoCharacterSelect();
        }
    }

    /// <summary>
    /// With clearData true, GameData.GameOver is called. With false, fixed progress values are
    /// written instead: level one, 3 lives, no planet points, spawn -1 (read by Enter as no saved
    /// spawn) and 3 health.
    /// </summary>
    private void _GoToGameOver(bool clearData = true)
    {
        if (UnityEngine.Camera.main != null)
        {
            UnityEngine.Camera.main.enabled = false;
        }

        if (clearData)
        {
            Rennomex.GetInstance().MyGameData.GameOver();
        }
        else
        {
            SaveLoad.Save(GameData.CURRENT_LEVEL, Rennomex.GlobalData.level1WhoCares);
            SaveLoad.Save(GameData.CURRENT_LIVES, 3);
            SaveLoad.Save(GameData.CURRENT_PLANETPOINTS, 0);
            SaveLoad.Save(GameData.CURRENT_SPAWN, -1);
            SaveLoad.Save(GameData.CURRENT_HEALTH, 3);
        }
        _canPause = false;
        _lastSpawnLocation = null;
        // The player stays active only in the scene named "Mockups".
        if (Application.loadedLevelName != "Mockups")
        {
            _player.gameObject.SetActive(false);
        }
        _stateMachine.Push(new GameoverState(this, _isChallenge));
    }

    private void _GoToCredits()
    {
        DialogManager.GetInstance().OpenDialog((int)Rennomex.CommonDialogs.Credits, this);
    }

	private void _HideItems()
	{
		foreach (PlanetPoint pp in _planetPointsObjects)
		{
			pp.gameObject.SetActive(false);
		}	
        foreach (Heart heart in _hearts)
        {
            heart.gameObject.SetActive(false);
        }
        foreach (ExtraLife ep in _extraLives)
        {
            ep.gameObject.SetActive(false);
        }
    }
	
	/// <summary>
	/// Prepares the scene for play from a spawn. Proximity loaders move to the Environment layer
	/// and are re-enabled, enemies and hearts are reset, and audio follows the main camera. The
	/// player is activated, pausing is allowed, and OnResetGame is broadcast last.
	/// </summary>
	private void _ResetGame()
	{
		LoadByProximity[] lbps = MonoBehaviour.FindObjectsOfType<LoadByProximity>();
		foreach (LoadByProximity lbp in lbps)
		{
			lbp.gameObject.layer = LayerMask.NameToLayer("Environment");
		}
		_EnableLoadByProximity();
		foreach (Enemy e in _enemies)
		{
			e.Reset();
		}
        foreach (Heart h in _hearts)
        {
            h.Restore();
        }
		
		if (Camera.main.GetComponent<CameraVisitor>() != null)
		{
			Camera.main.GetComponent<CameraVisitor>().Reset();
		}
        AudioManager.GetInstance().AttachedCamera = Camera.main;
		_player.gameObject.SetActive(true);
        _canPause = true;
        MessageSubscription.GetInstance().Dispatch(OnResetGame, null);
	}

    /// <summary>
    /// Challenge runs never save. IndexOf gives -1 when _lastSpawnLocation is null or not in
    /// _spawns, which Enter reads as no saved spawn.
    /// </summary>
    private void _QuickSaveGame()
    {
        if (_isChallenge)
        {
            return;
        }
        int spawnIndex = _spawns.IndexOf(_lastSpawnLocation);
        Rennomex.GetInstance().MyGameData.SaveCurrentSpawn(spawnIndex);
        Rennomex.GetInstance().MyGameData.SaveCurrentLives(_lives);
        Rennomex.GetInstance().MyGameData.SaveCurrentHealth(_player.GetComponent<Health>().health);
        Rennomex.GetInstance().MyGameData.SaveCurrentPlanetPoints(_GetCollectedPPs());
    }

    /// <summary>
    /// With five points where 0 and 3 are consumed, this returns [0, 3].
    /// </summary>
    private List<int> _GetCollectedPPs()
    {
        List<int> consumed = new List<int>();
        for (int i = 0; i < _planetPointsObjects.Count; ++i)
        {
            if (_planetPointsObjects[i].IsConsumed)
            {
                consumed.Add(i);
            }
        }
        return consumed;
    }

    public PlayerHUD GetHud()
    {
        return _gameHUD;
    }

    public PlayerSpawn GetLastPlayerSpawn()
    {
        return _lastSpawnLocation;
    }

    /// <summary>
    /// Counts the planet points found at Enter. In challenge mode the list is cleared, so this
    /// returns 0.
    /// </summary>
    public int TotalNumberPlanetPointsInScene() {
		return _planetPointsObjects.Count;
	}

    private string _levelName;
    private bool _isChallenge;

    /// <summary>
    /// Can reach -1 in _GotoPostDeathState just before game over.
    /// </summary>
    private int _lives;

    private Player _player;
    private PlayerHUD _gameHUD;

    private List<PlayerSpawn> _spawns;
    /// <summary>
    /// Respawn point. Null means none chosen yet, and OnGameInit resolves it to the start spawn.
    /// </summary>
    private PlayerSpawn _lastSpawnLocation;
    private List<ExtraLife> _extraLives;
    private List<PlanetPoint> _planetPointsObjects;
    private List<Heart> _hearts;
    private List<Note> _notes;
    private List<Enemy> _enemies;
    private List<WizardController> _wizardTriggers;
    private List<Light> _lights;
    private TextReplaceMapper _textReplaceMapper;

    /// <summary>
    /// Gates the start-button check in Process. Pushing most sub-states clears it.
    /// </summary>
    private bool _canPause;
    private Rewired.Player _input;
    /// <summary>
    /// True from an NPC chat's start until its CinematicEvent.OnDone, which then restores input
    /// instead of spawning.
    /// </summary>
    private bool _isChattingWithNPC = false;
    private ChattableNPC _chattingNPC;

    public Player GetPlayer
    {
        get { return _player; }
    }

}
