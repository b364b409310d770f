/*
 * Drives the title menu and its submenus as a stack of SelectionMenu dialogs. Only the top menu is
 * active: opening a menu hides the one below and offsets the new one along z, and closing one
 * re-shows the menu underneath. Closing the last menu tells the observer. Selection and highlight
 * messages are routed by the top menu's dialog id to handlers registered in the constructor. Those
 * handlers open further menus, close the top one, or fade out to a game-start message for the
 * observer. Several transitions stop the music and start a one-second timer whose message comes
 * back to this state.
 */
using System.Collections.Generic;
using System.Linq;

using Engine.Messaging;
using Engine.StateMachine;
using Engine.Dialog;
using Engine.Utility;
using Engine.Audio;

using UnityEngine;

public class MainMenuState : State
{
    /// <summary>
    /// Timer messages sent back to this state; the delayed main-menu message carries the chosen
    /// option index as its data.
    /// </summary>
    private const string OnOpenDelayedMainMenu = "MainMenuState.OnOpenDelayedMainMenu";
    private const string OnOpenTitleMenu = "MainMenuState.OnOpenTitleMenu";
    private delegate void ChooseOptionDelegate(int option);
    
    /// <summary>
    /// Keyed by dialog id. Every menu opened here needs an entry, because the selection lookup has
    /// no fallback. Highlight lookups check the key first, so only the sounds menu reacts to
    /// highlighting.
    /// </summary>
    private Dictionary<int, ChooseOptionDelegate> _menuSelectionDelegates;
    private Dictionary<int, ChooseOptionDelegate> _menuHighlightDelegates;

	/// <summary>
	/// The last pushed menu is the only enabled one; the rest stay deactivated until the menus
	/// above them close.
	/// </summary>
	private Stack<SelectionMenu> _dialogStack;
    private bool _playMusic = false;
    private bool _isOptionsMenu = false;
    private bool _isDebugMenu = false;
    private bool _isQuitingGame = false; // so we don't delete the duplicate options menu that is currently covered by the title menu

    public static string OnSelectDevice                 = "MainMenuState.OnSelectDevice";
    public static string OnBackOutOfMainMenu            = "MainMenuState.OnBackOutOfMainMenu";
	public static string OnNewGame                      = "MainMenuState.OnNewGame";
	public static string OnContinue                     = "MainMenuState.OnContinue";
    public static string OnChallenge                    = "MainMenuState.OnChallenge";

    public static string OnClosedLastMenu               = "MainMenuState.OnClosedLastMenu";

    /// <summary>
    /// The flags choose what Enter opens: the options menu alone, the debug menu, or the title menu
    /// with optional music and a fade-in.
    /// </summary>
    public MainMenuState(IMessageReceiver observer, bool playMusic = true, bool isOptionsMenu = false, bool isDebugMenu = false) : base(observer)
    {
        _playMusic = playMusic;
        _isOptionsMenu = isOptionsMenu;
        _isDebugMenu = isDebugMenu;

        _dialogStack = new Stack<SelectionMenu>();

        _menuSelectionDelegates = new Dictionary<int, ChooseOptionDelegate>();
        _menuSelectionDelegates.Add((int)Rennomex.CommonDialogs.MainMenu, _OnSelectedMainMenuOption);
        _menuSelectionDelegates.Add((int)Rennomex.CommonDialogs.GameStartMenu, _OnSelectedGameStartOption);
        _menuSelectionDelegates.Add((int)Rennomex.CommonDialogs.Jukebox, _OnSelectedJukeboxOption);
        _menuSelectionDelegates.Add((int)Rennomex.CommonDialogs.DisplayMenu, _OnSelectedDisplayOption);
        _menuSelectionDelegates.Add((int)Rennomex.CommonDialogs.OptionsMenu, _OnSelectedOptionsOption);
        _menuSelectionDelegates.Add((int)Rennomex.CommonDialogs.ResolutionMenu, _OnSelectedResolutionOption);
        _menuSelectionDelegates.Add((int)Rennomex.CommonDialogs.InputDeviceMenu, _OnSelectedDevicesOption);
        _menuSelectionDelegates.Add((int)Rennomex.CommonDialogs.SoundsMenu, _OnSelectedSoundOption);
        _menuSelectionDelegates.Add((int)Rennomex.CommonDialogs.SettingsMenu, _OnSelectedSettingsOption);
        _menuSelectionDelegates.Add((int)Rennomex.CommonDialogs.ControlConfigMenu, _OnSelectedControlConfigOption);
        _menuSelectionDelegates.Add((int)Rennomex.CommonDialogs.NewGameQuestion, _OnSelectedNewGameQuestionOption);
        // GenericMenu4 shares the game-start handler because it is the four-entry variant picked
        // in _OnOpenDelayedMainMenu.
        _menuSelectionDelegates.Add((int)Rennomex.CommonDialogs.GenericMenu4, _OnSelectedGameStartOption);
        _menuSelectionDelegates.Add((int)Rennomex.CommonDialogs.DebugMenu, _OnSelectedDebugOption);

        _menuHighlightDelegates = new Dictionary<int, ChooseOptionDelegate>();
        _menuHighlightDelegates.Add((int)Rennomex.CommonDialogs.SoundsMenu, _OnHighlightSoundOption);
    }

    public override void Enter()
    {
        base.Enter();

        if (_isOptionsMenu)
        {
            // In options-only mode no music or fade-in starts, and _OpenMenu gives this menu the
            // transparent background.
            SelectionMenu optionsMenu = _OpenMenu((int)Rennomex.CommonDialogs.OptionsMenu);
            optionsMenu.SetTitle("OPTIONS");
			optionsMenu.SetLabels(new string[]{"DISPLAY", "CONTROLS", "SOUND", "BACK"});
        }
        else if (_isDebugMenu)
        {
            _OpenMenu((int)Rennomex.CommonDialogs.DebugMenu);
        }
        else
        {
            _OpenMenu((int)Rennomex.CommonDialogs.MainMenu);

            if (_playMusic)
            {
                AudioManager.GetInstance().PlayClip("gamestart_loop", true);
            }

            ScreenFade.FadeIn(null, 1f, 99);
        }
    }

    public override void Exit()
    {
        base.Exit();

        // Every menu is popped, and when not quitting each one is destroyed. When quitting, a menu
        // is destroyed only if more than one remain beneath it, so the bottom two survive. With
        // three menus, only the top one is destroyed.
        while (_dialogStack.Count > 0)
        {
            SelectionMenu menu = _dialogStack.Pop();
            if (!_isQuitingGame || _dialogStack.Count > 1) // so we don't delete the duplicate options menu that is currently covered by the title menu
            {
                Object.Destroy(menu.gameObject);
            }
        }
    }

    public override void OnMessage(string message, object data)
    {
        base.OnMessage(message, data);

        if (message == SelectionMenu.OnSelectOption)
        {
            _OnSelectOption();
        }
        else if (message == SelectionMenu.OnHighlightOption)
        {
            _OnHighlightOption();
        }
        else if (message == OnOpenDelayedMainMenu)
        {
            _OnOpenDelayedMainMenu((int)data);
        }
        else if (message == OnOpenTitleMenu)
        {
            _OnOpenTitleMenu();
        }
    }

    private void _OnHighlightOption()
    {
        SelectionMenu currentMenu = _dialogStack.Peek();

        if (_menuHighlightDelegates.ContainsKey(currentMenu.Id))
        {
            // Highlight handlers receive the top menu's current selection index.
            _menuHighlightDelegates[currentMenu.Id](currentMenu.CurrentSelection);
        }
    }

    private void _OnSelectOption()
    {
        SelectionMenu currentMenu = _dialogStack.Peek();

        _menuSelectionDelegates[currentMenu.Id](currentMenu.CurrentSelection);
    }

    private SelectionMenu _OpenMenu(int menuId)
    {
        if(_dialogStack.Count > 0)
        {
            // Both the component and its GameObject are switched off, so only the new menu shows
            // and responds.
            _dialogStack.Peek().enabled = false;
            _dialogStack.Peek().gameObject.SetActive(false);
        }

        SelectionMenu menu = DialogManager.GetInstance().OpenDialog(menuId, this) as SelectionMenu;
        
        //move the new menu off z = 0 in case it's the options menu temporarily on top of something
        menu.transform.localPosition = Vector3.back * 10 * _dialogStack.Count;

        if(_isOptionsMenu)//We want a transparent background for the options menu
        {
            //Making only the outer background sprite transparent
            UISprite background = menu.transform.FindChild("Background").GetComponent<UISprite>();

            // Loads every asset under the transparent atlas path and takes the UIAtlas from the
            // first one that is a GameObject; assets of other types are skipped.
            var objs = Resources.LoadAll("Atlas/MenuTransparentAtlas");
            foreach (var i in objs)
            {
                var go = i as GameObject;
                if (go != null)
                {
                    background.atlas = go.GetComponent<UIAtlas>();
                    break;
                }
            }
        }

        // The z offset above uses the count from before this push: the first menu sits at z 0, the
        // second at −10 and the third at −20.
        _dialogStack.Push(menu);

        return menu;
    }
    
    private void _CloseTopMenu()
    {
        //If it's possible that we will have 0 things left in the stack, then the main menu gets closed too.
        if (_dialogStack.Count > 0)
        {
            // Close runs before the pop, so the Peek below sees the menu underneath.
            _dialogStack.Peek().Close();
            _dialogStack.Pop();
        }

        if(_dialogStack.Count > 0)
        {
            _dialogStack.Peek().enabled = true;
            _dialogStack.Peek().gameObject.SetActive(true);
        }
        else
        {
            // With nothing left, the observer gets OnClosedLastMenu; in options-only mode this is
            // how backing out of the options menu ends.
            _observer.OnMessage(OnClosedLastMenu, null);
        }
    }

    private void _BackOutOfMainMenu()
    {
        _observer.OnMessage(OnBackOutOfMainMenu, null);
    }

    /// <summary>
    /// Runs one second after a title choice. Option 0 builds the game-start list, 1 opens options
    /// and 2 opens the jukebox; the menu clip plays in every case.
    /// </summary>
    private void _OnOpenDelayedMainMenu(int option)
    {
        SelectionMenu menu = null;

        switch (option)
        {
            case 0:
                // Labels depend on save state. With a saved game and challenge unlocked, the list
                // is CONTINUE, NEW GAME, CHALLENGE, BACK, so it has four entries and GenericMenu4
                // is used; any shorter list uses GameStartMenu.
                List<string> labels = new List<string>();
                if (Singleton<Rennomex>.GetInstance().MyGameData.HasSavedGame())
                {
                    labels.Add("CONTINUE");
                }
                labels.Add("NEW GAME");

                if (SaveLoad.HasData(GameData.CHALLENGE_MODE_UNLOCKED))
                {
                    labels.Add("CHALLENGE");
                }

                labels.Add("BACK");

                if (labels.Count < 4)
                {
                    menu = _OpenMenu((int)Rennomex.CommonDialogs.GameStartMenu);
                }
                else{
                    menu = _OpenMenu((int)Rennomex.CommonDialogs.GenericMenu4);
                }
                menu.SetTitle("GAME START");
                menu.SetLabels(labels.ToArray());
                // The last entry is always BACK, so the cancel option points at it: index 1 when
                // only NEW GAME and BACK exist.
                menu.cancelOption = labels.Count - 1;
                break;
            case 1:
                menu = _OpenMenu((int)Rennomex.CommonDialogs.OptionsMenu);
                menu.SetTitle("OPTIONS");
                menu.SetLabels(new string[] { "DISPLAY", "CONTROLS", "SOUND", "BACK" });
                break;
            case 2:
                menu = _OpenMenu((int)Rennomex.CommonDialogs.Jukebox);
                break;
        }

        AudioManager.GetInstance().PlayClip("menu", true);
    }

    private void _OnOpenTitleMenu()
    {
        // Closing the delayed submenu re-enables and shows the title menu beneath it, and then the
        // title loop restarts.
        _CloseTopMenu();

        AudioManager.GetInstance().StopAudio(AudioId.MUSIC);
        AudioManager.GetInstance().PlayClip("gamestart_loop", true);
    }

    private void _OnHighlightSoundOption(int option)
    {
        // Only the slider matching the highlighted row is enabled; highlighting BACK disables
        // both.
        SoundMenu menu = _dialogStack.Peek().GetComponent<SoundMenu>();

        switch (option)
        {
            case 0://music
                menu.sliderMusic.enabled = true;
                menu.sliderSFX.enabled = false;
                break;
            case 1://sfx
                menu.sliderSFX.enabled = true;
                menu.sliderMusic.enabled = false;
                break;
            default:
                menu.sliderSFX.enabled = false;
                menu.sliderMusic.enabled = false;
                break;
        }
    }

	private void _OnSelectedMainMenuOption(int option)
	{
		switch (option)
        {
			case 0:                
                //the AudioManager.GetInstance().PlayClip("menu", true) in the message will fix it
			case 1:
			case 2:
                // Options 0 to 2 share this path. The option index travels on the timer message so
                // _OnOpenDelayedMainMenu knows which submenu to open, and the title menu is
                // disabled meanwhile so it can't take another choice.
                TimerManager.GetInstance().StartTimer(1f, this, OnOpenDelayedMainMenu, option);
                AudioManager.GetInstance().StopAudio(AudioId.MUSIC);
                _dialogStack.Peek().enabled = false;
                break;
			case 3:
                // Quitting is marked before the observer is told, so Exit applies its quitting
                // rule to the remaining menus.
                _isQuitingGame = true;
				_BackOutOfMainMenu();
				break;
		}
	}

    private void _OnSelectedJukeboxOption(int option)
    {
        switch (option)
        {
            case 0:
                // Option 0 returns to the title after a one-second delay; option 1 plays the
                // jukebox in place.
                _dialogStack.Peek().enabled = false;
                TimerManager.GetInstance().StartTimer(1f, this, OnOpenTitleMenu);
                break;
            case 1:
                _dialogStack.Peek().GetComponent<Jukebox>().PlayJukebox();
                break;
        }
    }

    private void _OnSelectedGameStartOption(int option)
    {
        _dialogStack.Peek().enabled = false;
        // The choice is read from the label text, not the index, because the list's length and
        // order vary with save state.
        string optionSelected = _dialogStack.Peek().labelList[option].text;

        if (optionSelected == "CONTINUE")
        {
            // The observer and OnContinue are handed to the fade-out instead of being sent
            // directly.
            ScreenFade.FadeOut(_observer, OnContinue, null, 1f, 50);
            AudioManager.GetInstance().StopAudio(AudioId.MUSIC);
        }
        else if (optionSelected == "NEW GAME")
        {
            if (Singleton<Rennomex>.GetInstance().MyGameData.HasSavedGame())
            {
                // With an existing save, NEW GAME asks for confirmation first. The game-start menu
                // stays disabled underneath until that question closes, which re-enables it.
                _OpenMenu((int)Rennomex.CommonDialogs.NewGameQuestion);
            }
            else
            {
                ScreenFade.FadeOut(_observer, OnNewGame, null, 1f, 50);
                AudioManager.GetInstance().StopAudio(AudioId.MUSIC);
            }
        }
        else if (optionSelected == "CHALLENGE")
        {
            ScreenFade.FadeOut(_observer, OnChallenge, null, 1f, 50);
            AudioManager.GetInstance().StopAudio(AudioId.MUSIC);
        }
        else
        {
            //Must be back, go back to the Title menu
            TimerManager.GetInstance().StartTimer(1f, this, OnOpenTitleMenu);
            AudioManager.GetInstance().StopAudio(AudioId.MUSIC);
        }
    }
    
    private void _OnSelectedNewGameQuestionOption(int option)
    {
        switch (option)
        {
            case 0://yes
                AudioManager.GetInstance().StopAudio(AudioId.MUSIC);
                ScreenFade.FadeOut(_observer, OnNewGame, null, 1f, 50);
                break;
            case 1://no
                // Declining pops only the question and returns to the game-start menu.
                _CloseTopMenu();
                break;
        }
    }

	private void _OnSelectedOptionsOption(int option)
	{
        SelectionMenu menu = null;

		switch (option)
		{
			case 0:
				menu = _OpenMenu((int)Rennomex.CommonDialogs.DisplayMenu);
				break;
			case 1:
                // On desktop the controls configuration opens directly; on mobile an input-device
                // chooser comes first.
                if (!Misc.IsMobile)
                {
                    menu = _OpenMenu((int)Rennomex.CommonDialogs.ControlConfigMenu);
                    menu.SetTitle("CONTROLS");
                }
                //If on a mobile device, choose which controller to open for the controls. 
                //This is kind of hacky vs instantly open TouchLayout1_AzBot, but allows players to use other custom layouts
                else
                {
                    menu = _OpenMenu((int)Rennomex.CommonDialogs.InputDeviceMenu);
                    menu.SetTitle("INPUT DEVICE");
                    menu.SetLabels(new string[] { "TOUCH", "OTHER", "BACK" });
                }
				break;
			case 2:
				menu = _OpenMenu((int)Rennomex.CommonDialogs.SoundsMenu);
                menu.SetTitle("SOUNDS");
                menu.SetLabels(new string[] { "MUSIC", "SFX", "BACK" });
				break;
            case 3:
                // In options-only mode, BACK closes the menu, and emptying the stack sends
                // OnClosedLastMenu. From the title path, it returns to the title after the
                // one-second delay.
                if (_isOptionsMenu)
                {
                    _CloseTopMenu();
                }
                else
                {
                    _dialogStack.Peek().enabled = false;
                    AudioManager.GetInstance().StopAudio(AudioId.MUSIC);
                    TimerManager.GetInstance().StartTimer(1f, this, OnOpenTitleMenu);
                }
                break;
		}
	}

    private void _OnSelectedDisplayOption(int option)
    {
		switch (option)
		{
			case 0:
	            break;
            // Only option 3 closes the display menu; every other index does nothing here.
            case 3:
                _CloseTopMenu();
                break;
		}
    }

    private void _OnSelectedDevicesOption(int option)
    {
        switch (option)
        {
            case 0:
            case 1:
                SelectionMenu menu = _OpenMenu((int)Rennomex.CommonDialogs.ControlConfigMenu);

                //We open the PC Control Menu, so switch it to the mobile TouchController configuration
                if(option == 0)
                {
                    // Only TOUCH (0) switches the control menu to the mobile setup; OTHER (1)
                    // opens it unchanged.
                    menu.gameObject.GetComponent<ControlConfigMenu>().InitializeForMobile();
                }
                break;
            case 2://Back
                _CloseTopMenu();
                break;
        }
    }

    private void _OnSelectedSoundOption(int option)
    {
        switch (option)
        {
            case 0:
                //Slider is immediately active, trigger is OnHover
                break;
            case 1:
                //Slider is immediately active, trigger is OnHover
                break;
            case 2://Back
                _CloseTopMenu();
                break;
        }
    }

	private void _OnSelectedResolutionOption(int option)
	{
		ScreenResolutionIndexer indexer = _dialogStack.Peek().gameObject.GetComponent<ScreenResolutionIndexer>();

		// Indices below the resolution count set that resolution, and the first index past them
		// closes the menu. With five resolutions, option 5 backs out.
		if (option < indexer.Resolutions.Length)
		{
			 indexer.SetResolution(option);
		}
		else
		{
			_CloseTopMenu();
		}
	}

	private void _OnSelectedControlConfigOption(int option)
	{
        SelectionMenu selectedMenu = _dialogStack.Peek();
        // The cancel option closes the menu with an activate sound; any other index reassigns that
        // button.
        if (option == selectedMenu.cancelOption)
        {
            AudioManager.GetInstance().PlayClip("activate");
            _CloseTopMenu();
        }
        else
        {
            selectedMenu.gameObject.GetComponent<ControlConfigMenu>().ReassignButton(option);
        }
	}

	private void _OnSelectedSettingsOption(int option)
	{
        SettingsMenu menu = _dialogStack.Peek().GetComponent<SettingsMenu>();

		// Options 0 and 1 apply presets, 2 opens the custom settings and 3 closes the menu.
		switch (option)
		{
			case 0:
                menu.SetForQuality();
	            break;
        	case 1:
                menu.SetForPerformance();
                break;
            case 2:
                menu.EnableCustomMenu(true);
                break;
            case 3:
                _CloseTopMenu();
                break;
		}
	}

    private void _OnSelectedDebugOption(int option)
    {
        SelectionMenu selectedMenu = _dialogStack.Peek();
        // The cancel index closes the menu; every other index is passed to the DebugMenu
        // component.
        if (selectedMenu.cancelOption == option)
        {
            _CloseTopMenu();
        }
        else
        {
            DebugMenu debugMenu = selectedMenu.gameObject.GetComponent<DebugMenu>();
            debugMenu.SelectOption(option);
        }
    }
}
