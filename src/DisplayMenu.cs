using UnityEngine;
using System.Collections.Generic;

/**
* <summary>
* Controls the state of the display menu
*
* </summary>
*/

public class DisplayMenu : MonoBehaviour, Engine.Messaging.IMessageReceiver {
  /// <summary>
  /// Internal pulse-finished message; Update sends it to OnMessage when a timer in _scaleTimers
  /// runs out.
  /// </summary>
  private const string OnPulseDone = "DisplayMenu.OnPulseDone";

  //message dispatched when the shadows option changes
  public static string OnSetShadows = "DisplayMenu.OnSetShadows";

  public enum AntiAlias {
    AAOFF,
    AA2X,
    AA4X,
    AA6X,
    AA8X
  }

  public enum Shadows {
    OFF,
    ON
  }

  public Transform[] optionArrows;

  public UILabel[] optionValues;


  #region Private Data Members

  //the Selection state
  private SelectionMenu _menu = null;

  //the popup for the shadows menu
  private SelectionMenu _shadowNotification = null;

  //the resolution indexer on this gameobject
  private ScreenResolutionIndexer _resIndexer = null;

  //flag to denote if the current option was just changed
  private bool _canMoveArrows = true;

  //value of the current anitalias option
  private AntiAlias _antiAliasValue = AntiAlias.AAOFF;

  //current value of the shadows option
  private Shadows _shadowValue = Shadows.OFF;

  //the video card popup reference
  private SelectionMenu _videoCardPopup = null;

  //the observer of this object
  private Engine.Messaging.IMessageReceiver _observer = null;

  //flag to denote if the current transform is in a custom UI
  private bool _isInCustomMenu = false;

  //the current anitaliasing setting
  private int _antiAliasSetting = 0;

  //current value of the shadows setting
  private int _shadowsSetting = 0;

  //dictionary of tweenscale to duration
  private Dictionary<TweenScale, float> _scaleTimers = new Dictionary<TweenScale, float>( );

  #endregion

  #region Public Methods

  public void OnMessage(string message, object data) {
    // While the graphics-card popup is enabled, a selection only hides it and gives input back to
    // the settings menu. Otherwise the selection is passed to the previous observer.
    if ( message == SelectionMenu.OnSelectOption ) {

      // Are we closing the menu?
      if ( _videoCardPopup != null && _videoCardPopup.enabled ) {
        // Go back to selection screen
        _videoCardPopup.gameObject.SetActive( false );
        _videoCardPopup.enabled = false;
        _menu.enabled = true;
      }
      // Nah, just browsing
      else {
        // _observer is taken from the SelectionMenu in Start and can be null if that menu had
        // none.
        _observer.OnMessage( message, data );
      }
    }
    else if ( message == DisplayMenu.OnPulseDone ) {
      (data as TweenScale).transform.localScale = Vector3.one;
      Destroy( (data as TweenScale) );
    }
    else if ( message == SelectionMenu.OnHighlightOption ) {
      _StopAllPulsing( );
    }
    else if ( message == Engine.StateMachine.NotifyButtonPressState.OnButtonPressed ) {
      _ExitShadowNotification();
    }
  }

  // Use this for initialization
  void Start( ) {
    // Puts this component between the SelectionMenu and its previous observer, so option
    // selections are forwarded on through OnMessage.
    _menu = GetComponent<SelectionMenu>( );

    _observer = _menu.Observer;

    _menu.Observer = this;

    //find the resolution indexer for this object
    _resIndexer = GetComponent<ScreenResolutionIndexer>( );

    // Starts on row 0, shadows. On mobile it is moved to row 1, since the anti-aliasing row is
    // disabled there.
    _menu.HighlightOption( 0 );

    if ( Engine.Utility.Misc.IsMobile ) {
      _menu.labelList[2].color = Color.gray;
      // On mobile the anti-aliasing row is greyed and its label entry is set to null.
      _menu.labelList[2] = null;

      int quality = 2;
      if ( Engine.Utility.SaveLoad.HasData( GameData.RESOLUTION_KEY ) ) {
        Engine.Utility.SaveLoad.Load( GameData.RESOLUTION_KEY, out quality );
      }

      Vector2 res = new Vector2( Screen.currentResolution.width, Screen.currentResolution.height );

      switch ( quality ) {
        // A saved quality of 0 means the current screen is already at 50%, so dividing by 0.5 gets
        // back the full size. For example, 640x360 becomes 1280x720.
        case ( 0 ): res /= 0.5f;
          break;
        case ( 1 ): res /= 0.75f;
          break;
        default:
          break;
      }

      // On mobile the three entries are 50%, 75% and 100% of the full size, and _SetResolution
      // labels them by that index.
      _resIndexer.Resolutions = new Vector2[] { res * 0.5f, res * 0.75f, res };
      _menu.HighlightOption( 1 );
    }
    else if ( Application.isEditor ) {
      _resIndexer.Resolutions = new Vector2[] {
        new Vector2(1280.0f, 1024.0f), new Vector2(1280.0f, 960.0f), 
				new Vector2(1280.0f, 768.0f), new Vector2(1280.0f, 720.0f),
				new Vector2(1152.0f, 864.0f), new Vector2(1024.0f, 768.0f),
				new Vector2(800.0f, 600.0f)
      };
    }
    else if ( !Engine.Utility.Misc.IsMobile ) {
      List<Vector2> resolutions = new List<Vector2>( );
      if ( Screen.resolutions[0].height < Screen.resolutions[Screen.resolutions.Length - 1].height ) {
        // Screen.resolutions is ascending here, so i walks from the back and takes at most the
        // last seven entries (the break at Count > 6), each put in front to keep them ascending.
        for ( int i = Screen.resolutions.Length - 1; i >= Mathf.Max( 0, Screen.resolutions.Length - 8 ); --i ) {
          resolutions.Insert( 0, new Vector2( Screen.resolutions[i].width, Screen.resolutions[i].height ) );
        if( resolutions.Count > 6 ) break;
        }
      }
      else {
        // The list is descending, so the first entries are taken as they come, again capped at
        // seven.
        for ( int i = 0; i < Mathf.Min( 8, Screen.resolutions.Length ); ++i ) {
          resolutions.Add( new Vector2( Screen.resolutions[i].width, Screen.resolutions[i].height ) );
          if( resolutions.Count > 6 ) break;
        }
      }
      //grab the default screen resolutions
      _resIndexer.Resolutions = resolutions.ToArray( );
    }

    //find the current resolution
    int curRes = _resIndexer.CurrentResolutionIndex;

    //if there is a saved resolution setting...
    if ( Engine.Utility.SaveLoad.HasData( GameData.RESOLUTION_KEY ) ) {
      //...grab it and set it
      Engine.Utility.SaveLoad.Load( GameData.RESOLUTION_KEY, out curRes );
    }
    else {
      Engine.Utility.SaveLoad.Save( GameData.RESOLUTION_KEY, curRes );
    }

    // The saved index can be past the end of the current list, for example when the mobile list
    // has three entries, so it is clamped to the last entry.
    curRes = Mathf.Min( curRes, _resIndexer.Resolutions.Length - 1 );

    //set its resolution
    _SetResolution( curRes );

    //if we have saved shadow data...
    int shadowOption;
    if ( Engine.Utility.SaveLoad.HasData( GameData.SHADOWS_KEY ) ) {
      //...set the value
      Engine.Utility.SaveLoad.Load( GameData.SHADOWS_KEY, out shadowOption );
      _SetShadows( shadowOption );
    }

    //if we have saved anitalisning data...
    int antialiasOption;
    if ( Engine.Utility.SaveLoad.HasData( GameData.ANTIALIAS_KEY ) ) {
      //...set it to our current value
      Engine.Utility.SaveLoad.Load( GameData.ANTIALIAS_KEY, out antialiasOption );
      _SetAntiAlias( antialiasOption );
    }

    //no errors at the moment
    _menu.enabled = true;

    //set up the container to display the error
    if ( !Engine.Utility.Misc.IsMobile ) {
      // The graphics-card hint is built once and kept inactive. _SetAntiAlias shows it and
      // OnMessage hides it again on the next selection.
      _videoCardPopup = Engine.Utility.Singleton<Engine.Dialog.DialogManager>
        .GetInstance( ).OpenDialog( (int)Rennomex.CommonDialogs.GenericMenu3, this ) as SelectionMenu;

      _videoCardPopup.SetTitle( "CHECK GFX SETTING" );

      // clear the default option and replace it with a single OK option
      _videoCardPopup.labelList[0].text = string.Empty;
      // The OK option moves into slot 0 and slot 1 is cleared, so the popup has a single choice.
      _videoCardPopup.labelList[0] = _videoCardPopup.labelList[1];
      _videoCardPopup.labelList[1] = null;
      _videoCardPopup.labelList[0].text = "OK";
      _videoCardPopup.labelList[0].transform.localPosition += Vector3.down * 20.0f;

      _videoCardPopup.anchorPoints[0] = _videoCardPopup.anchorPoints[1];
      _videoCardPopup.anchorPoints[0].localPosition += Vector3.down * 20.0f;

      //highlight the first option
      _videoCardPopup.HighlightOption( 0 );

      //set the text of this popup to the specific error
      UILabel message = _videoCardPopup.transform.FindChild( "text" ).GetComponent<UILabel>( );
      message.text = "ENABLE ADAPTIVE OR TRANSPARENCY AA IN YOUR GRAPHICS CARD SETTINGS FOR MAXIMUM QUALITY";
      message.width = 420;
      message.transform.localPosition += Vector3.down * 25.0f;

      //move the popup window
      _videoCardPopup.transform.localPosition = transform.localPosition + Vector3.back * 5.0f;

      //set this menu as the observer
      _videoCardPopup.Observer = this;

      //disable the popup
      _videoCardPopup.gameObject.SetActive( false );
      _videoCardPopup.enabled = false;
    }
  }

  // Update is called once per frame
  void Update( ) {
    // Works on a copy because the loop writes to and removes from _scaleTimers while iterating.
    Dictionary<TweenScale, float> clonedTimers = new Dictionary<TweenScale, float>( _scaleTimers );
    foreach ( TweenScale tp in clonedTimers.Keys ) {
      //handle the pulse
      float dur = clonedTimers[tp];

      dur -= Time.deltaTime;
      _scaleTimers[tp] = dur;
      if ( dur <= 0.0f ) {
        OnMessage( DisplayMenu.OnPulseDone, tp );
        _scaleTimers.Remove( tp );
      }
    }

    float horizontalMove = Engine.Utility.Singleton<Rennomex>.GetInstance( ).JoypadHorizontal;
    // Input has to return to exactly zero before the next step, so one stick push changes an
    // option only once.
    if ( !_canMoveArrows && horizontalMove == 0 ) {
      _canMoveArrows = true;
    }

    // Only the first three rows, 0 to 2, have left and right values.
    if ( _canMoveArrows && Mathf.Abs( horizontalMove ) > 0.5f && _menu.CurrentSelection < 3 ) {
      _canMoveArrows = false;

      //get the move direction
      horizontalMove /= Mathf.Abs( horizontalMove );

      //set up the arrow pulse
      _PulseArrow( _menu.CurrentSelection, horizontalMove );

      int option = 0;

      //determine what type of value we are changing
      switch ( _menu.CurrentSelection ) {
        case ( 0 ): //shadows option

          // Steps past either end keep the current value instead of wrapping around.
          option = _shadowsSetting + (int)horizontalMove;

          if ( option < 0 ||
              option >= System.Enum.GetNames( typeof( Shadows ) ).Length ) {
            option = _shadowsSetting;
          }

          _SetShadows( option );
          // Shadows are applied and saved before the warning appears; the warning only opens when
          // the value is 1 (ON).
          _AreYouSureShadows( option );
          break;
        case ( 1 ): //resolution option

          option = _resIndexer.CurrentResolutionIndex + (int)horizontalMove;

          if ( option < 0 ||
              option >= _resIndexer.Resolutions.Length ) {
            option = _resIndexer.CurrentResolutionIndex;
          }

          // Skips the screen mode change when the index is clamped to itself at either end.
          if ( option != _resIndexer.CurrentResolutionIndex ) {
            _SetResolution( option );
          }
          break;
        case ( 2 ): //anti-aliasing option

          option = _antiAliasSetting + (int)horizontalMove;

          if ( option < 0 ||
              option >= System.Enum.GetNames( typeof( AntiAlias ) ).Length ) {
            option = _antiAliasSetting;
          }

          _SetAntiAlias( option );

          break;
      }

    }
  }

  void OnDestroy() {
    // Remove videocard popup if still there
    if ( _videoCardPopup != null ) {
      _videoCardPopup.Close();
    }
  }

  #endregion

  #region Private Methods

  private void _SetShadows(int option) {
    _shadowsSetting = option;
    optionValues[0].text = ( (Shadows)_shadowsSetting ).ToString( );

    Engine.Utility.SaveLoad.Save( GameData.SHADOWS_KEY, _shadowsSetting );

    Engine.Utility.Singleton<Engine.Messaging.MessageSubscription>.GetInstance( ).Dispatch( DisplayMenu.OnSetShadows, null );
  }

  //sets the resolution of the game
  private void _SetResolution(int option) {
    //change the screen resolution
    _resIndexer.SetResolution( option );

    if ( !Engine.Utility.Misc.IsMobile ) {
      Vector2 res = _resIndexer.Resolutions[option];

      //change the text to the new resolution
      optionValues[1].text = ( (int)res.x ).ToString( ) + "x" +
        ( (int)res.y ).ToString( );
    }
    else {
      string[] qualityNames = { "50%", "75%", "100%" };
      optionValues[1].text = qualityNames[option];
    }

    //save the settings
    Engine.Utility.SaveLoad.Save( GameData.RESOLUTION_KEY, _resIndexer.CurrentResolutionIndex );
  }

  //sets the anitialias option
  private void _SetAntiAlias( int option ) {
    // Each anti-aliasing change opens the graphics-card popup again and locks the settings menu
    // until it is confirmed.
    if ( _videoCardPopup != null ) {
      _videoCardPopup.gameObject.SetActive( true );
      _videoCardPopup.enabled = true;
      _menu.enabled = false;
    }

    _antiAliasSetting = option;
    // Removes the "AA" prefix, so the label reads OFF, 2X and so on.
    optionValues[2].text = ( (AntiAlias)_antiAliasSetting ).ToString( ).Substring( 2 );

    if ( !Engine.Utility.Misc.IsMobile ) {
      // The enum index is doubled: 0, 2, 4, 6, 8. So AA6X asks for 6 samples.
      QualitySettings.antiAliasing = _antiAliasSetting * 2;
    }
    //record the settings
    Engine.Utility.SaveLoad.Save( GameData.ANTIALIAS_KEY, _antiAliasSetting );
  }

  private void _AreYouSureShadows( int option ) {
    if ( option == 1 ) {
      _shadowNotification = Engine.Utility.Singleton<Engine.Dialog.DialogManager>.GetInstance( ).OpenDialog( (int)Rennomex.CommonDialogs.GenericMenu3, this ) as SelectionMenu;

      _shadowNotification.transform.parent = transform.parent;
			_shadowNotification.transform.localPosition = transform.localPosition + Vector3.back * 10.0f;
      _shadowNotification.title.text = "SHADOWS";
      _shadowNotification.labelList[0].gameObject.SetActive( false );
      _shadowNotification.labelList[1].gameObject.SetActive( false );
      _shadowNotification.selection.gameObject.SetActive( false );

			UILabel message = _shadowNotification.transform.FindChild( "text" ).GetComponent<UILabel>( );
      message.text = "SHADOWS MAY CAUSE WEIRDNESS. STILL WORKING ON IT.";
			message.transform.localPosition = new Vector3( message.transform.localPosition.x, -30.0f, message.transform.localPosition.z );
      message.width = 400;

			_shadowNotification.enabled = false;

      //disable all input on the main menu
      gameObject.SetActive( false );

      // Outside scenes whose name contains "Start", the dialog background is replaced with the
      // first GameObject atlas found under Atlas/MenuTransparentAtlas.
      if ( !Application.loadedLevelName.Contains( "Start" ) ) {
        UISprite back = _shadowNotification.transform.FindChild( "Background" ).GetComponent<UISprite>( );

        Object[] atlases = Resources.LoadAll( "Atlas/MenuTransparentAtlas" );
        foreach ( Object o in atlases ) {
          GameObject go = o as GameObject;
          if ( go != null ) {
            back.atlas = go.GetComponent<UIAtlas>( );
            break;
          }
        }
      }

      Engine.Utility.Singleton<Engine.Audio.AudioManager>.GetInstance( ).PlayClip( "activate" );
      // Waits for Jump or Start, then sends OnButtonPressed back to this component.
      Engine.StateMachine.StandAloneState.RunStandAloneState( new Engine.StateMachine.NotifyButtonPressState( this, new List<string>( new string[] { "Jump", "Start" } ) ), Engine.StateMachine.NotifyButtonPressState.OnButtonPressed );
    }
  }

  private void _ExitShadowNotification() {
    // Relies on _shadowNotification having been opened by _AreYouSureShadows. A button-press
    // message that arrives without it open would dereference null.
    _shadowNotification.Close();
    _shadowNotification = null;
    //re-enable all input on the main menu
    gameObject.SetActive( true );
    Engine.Utility.Singleton<Engine.Audio.AudioManager>.GetInstance().PlayClip( "activate" );
  }

  //sets the pulsation of the arrow
  private void _PulseArrow( int arrowIndex, float direction ) {
    //stop all pulsing
    _StopAllPulsing( );

    //determine which arrow to use
    UISprite arrow = null;
    if ( direction > 0 ) {
      arrow = optionArrows[arrowIndex].FindChild( "right" ).GetComponent<UISprite>( );
    }
    else {
      arrow = optionArrows[arrowIndex].FindChild( "left" ).GetComponent<UISprite>( );
    }

    //if we found the arrow...
    if ( arrow != null ) {
      //reset the scale
      arrow.transform.localScale = Vector3.one;

      //destroy the last tween scale
      DestroyImmediate( arrow.GetComponent<TweenScale>( ) );

      // Only one arrow pulse is tracked at a time.
      _scaleTimers.Clear( );

      //start our tween scale
      TweenScale tp = TweenScale.Begin( arrow.gameObject, 0.1f, Vector3.one * 1.5f );
      tp.style = UITweener.Style.PingPong;

      //store the timer to destroy the tweenscale
      _scaleTimers.Add( tp, 0.2f );
    }
  }

  //stops animating the arrows
  private void _StopAllPulsing( ) {
    //loop through all the arrows
    foreach ( Transform arrowOption in optionArrows ) {
      //reset the arrows to their original scale
      arrowOption.FindChild( "left" ).localScale = Vector3.one;
      arrowOption.FindChild( "right" ).localScale = Vector3.one;

      //destroy the tweenscale
      Destroy( arrowOption.FindChild( "left" ).GetComponent<TweenScale>( ) );
      Destroy( arrowOption.FindChild( "right" ).GetComponent<TweenScale>( ) );

      _scaleTimers.Clear( );
    }
  }

  //highlights the current option
  private void _ColorOption( int option ) {
    //change the color of all labels
    foreach ( UILabel label in _menu.labelList ) {
      label.color = Color.white;
    }

    //highlight the selected value
    _menu.labelList[option].color = Color.red;

    //keep track of the current selection
    Engine.Utility.SaveLoad.Save( GameData.SETTINGS_MENU_SELECTION, option );
  }

  #endregion
}
