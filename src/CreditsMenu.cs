/*
 * Shows a three-page credits sequence and then a name and e-mail sign-up form. Start shows page
 * one and starts a 7-second timer that sends OnNextPage back to OnMessage. Each tick fades out,
 * then on OnFadeOutDone the next page fades in and the timer is re-armed, until page 3 reveals the
 * labels and the selection marker. From then on Update polls taps, typed keys and joypad moves
 * each frame, all sharing _currentLabel (the field being typed into, or null) and
 * _currentSelection (0 name, 1 e-mail, 2 send, 3 decline). Both ways out go through _Done, which
 * fades out, reports the outcome to Observer and closes the dialog.
 */
using UnityEngine;
using Engine.Utility;
using Engine.Messaging;
using System.Xml;
using System;
using Engine.Audio;
using System.Collections.Generic;
using Engine.Dialog;

public class CreditsMenu : DialogBase, IMessageReceiver
{
    /// <summary>
    /// Outcome sent through _Done when the subscription succeeds or the response code 214 is
    /// returned.
    /// </summary>
    public static string OnSubmit = "Credits.OnSubmit";

    /// <summary>
    /// Outcome sent through _Done when option 3 is activated instead of subscribing.
    /// </summary>
    public static string OnNoThanks = "Credits.OnNoThanks";

    /// <summary>
    /// Timer message that advances the credits page; only OnMessage handles it.
    /// </summary>
    private static string OnNextPage = "Credits.OnNextPage";

    /// <summary>
    /// Given to the fade in _Done so OnMessage closes the dialog once the screen is dark.
    /// </summary>
    private static string OnClose = "Credits.OnClose";

    public UISprite background;

    /// <summary>
    /// Marker positions indexed by _currentSelection 0..3; the selection transform is moved onto
    /// anchors[_currentSelection].
    /// </summary>
    public Transform[] anchors;

    /// <summary>
    /// labels[0] is the name field and labels[1] the e-mail field; a red channel below 1 (grey)
    /// marks placeholder text, white marks typed text.
    /// </summary>
    public UILabel[] labels;

    public Transform selection;

    /// <summary>
    /// A tap on touchButtons[i] makes i the current selection, so the list order must match
    /// anchors.
    /// </summary>
    public List<TouchButton> touchButtons;

    /// <summary>
    /// Open only on mobile while a field is being edited; its text is copied into _currentLabel
    /// every frame.
    /// </summary>
    private TouchScreenKeyboard _touchKeyboard;

    private UILabel _currentLabel;

    private int _currentSelection;

    /// <summary>
    /// Starts at 1 because Start shows "credits1"; page 3 is the form.
    /// </summary>
    private int _currentPage = 1;

    /// <summary>
    /// These latches let a stick push or button press act once, then wait for release before acting
    /// again.
    /// </summary>
    private bool _canMoveX = true;

    private bool _canMoveY = true;

    private bool _canSelect = true;

    private bool _canEnterText = true;

    /// <summary>
    /// First Tab or Return on option 2 sets this; the next one moves on to option 3.
    /// </summary>
    private bool _submitPressedOnce = false;

    public void OnMessage(string message, object data)
    {
        if (message == OnNextPage)
        {
            // Passing this as receiver makes ScreenFade.OnFadeOutDone come back here to swap the
            // page.
            ScreenFade.FadeOut(this, 1f, 99);
        }
        else if (message == ScreenFade.OnFadeOutDone)
        {
            // Pre-increment picks the next sprite: page 1 becomes 2 and shows "credits2".
            background.spriteName = "credits" + (++_currentPage);
            background.UpdateDrawingDimensions();

            ScreenFade.FadeIn(null, 1f, 99);

            // Pages 2 re-arms the cycle; page 3 ends it and reveals the form.
            if (_currentPage < 3)
            {
                Singleton<TimerManager>.GetInstance().StartTimer(7f, this, OnNextPage);
            }
            else
            {
                foreach (UILabel label in labels)
                {
                    label.gameObject.SetActive(true);
                }
                selection.gameObject.SetActive(true);
            }
        }
        else if (message == OnClose)
        {
            Close();
        }
    }

    /// <summary>
    /// The form stays hidden until the third page is reached in OnMessage.
    /// </summary>
    private void Awake()
    {
        foreach (UILabel label in labels)
        {
            label.gameObject.SetActive(false);
        }
        selection.gameObject.SetActive(false);
    }

    private void Start()
    {
        // The returned instance is discarded, so only GetInstance's own effects matter here.
        Singleton<Rennomex>.GetInstance();

        background.spriteName = "credits1";
        background.UpdateDrawingDimensions();

        ScreenFade.FadeIn(null, 1f, 99);

        Singleton<TimerManager>.GetInstance().StartTimer(7f, this, OnNextPage);
        // This is the clip _Done fades out on exit.
        Singleton<AudioManager>.GetInstance().PlayClip("bonus_area", true);
    }

    private void Update()
    {
        // No input is read while the credit pages are still cycling.
        if (_currentPage != 3)
        {
            return;
        }

        // Order matters: a Return that ends editing in _CheckInput clears _currentLabel and
        // advances the selection, and _CheckMenu then sees the same Return and acts on the new
        // selection in that frame. For example, Return in the name field moves to 1 and
        // immediately opens the e-mail field.
        _CheckTouchInput();

        _CheckInput();

        _CheckMenu();
    }

    /// <summary>
    /// Handles taps: the first tapped button becomes the selection, the field being left gets its
    /// placeholder back if empty, and options 2 and 3 act only on a second tap of the same button.
    /// </summary>
    private void _CheckTouchInput()
    {
        int prevSelection = _currentSelection;
        bool jumped = false;
        for (int i = 0; i < touchButtons.Count; i++)
        {
            if (touchButtons[i].isJustPressed)
            {
                _currentSelection = i;
                jumped = true;
                break;
            }
        }

        if (jumped)
        {
            if (_currentLabel != null)
            {
                if (_currentLabel == labels[0])
                {
                    if (_currentLabel.text == string.Empty)
                    {
                        _currentLabel.text = "NAME";
                        _currentLabel.color = new Color(0.5f, 0.5f, 0.5f, 1f);
                    }
                }
                else if (_currentLabel == labels[1])
                {
                    if (_currentLabel.text == string.Empty)
                    {
                        _currentLabel.text = "E-MAIL";
                        _currentLabel.color = new Color(0.5f, 0.5f, 0.5f, 1f);
                    }
                }
            }
            switch (_currentSelection)
            {
                case 0:
                    _SetLabel(labels[0]);
                    if (_currentLabel.color.r < 1.0f)
                    {
                        _currentLabel.color = Color.white;
                        _currentLabel.text = string.Empty;
                    }
                    break;
                case 1:
                    _SetLabel(labels[1]);
                    break;
                case 2:
                case 3:
                    _SetLabel(null);
                    // A tap on an unselected Submit or No thanks only moves the marker; with
                    // selection already 2, another tap on button 2 sends the form.
                    if (prevSelection == _currentSelection)
                    {
                        Singleton<AudioManager>.GetInstance().PlayClip("activate");
                        if (_currentSelection == 2)
                        {
                            _SendMailChimp();
                        }
                        else if (_currentSelection == 3)
                        {
                            _Done(OnNoThanks);
                        }
                    }
                    break;
            }
            selection.position = anchors[_currentSelection].position;
        }
    }

    /// <summary>
    /// Runs only while a field is being edited: a confirm key ends editing, and otherwise typed
    /// keys (desktop) or the on-screen keyboard text (mobile) update the label.
    /// </summary>
    private void _CheckInput()
    {
        if (_currentLabel == null)
        {
            return;
        }
        // The Space check stops the jump button from confirming while Space is also being typed as
        // text.
        bool selected = Singleton<Rennomex>.GetInstance().StartButtonDown || (Misc.IsMobile && Singleton<Rennomex>.GetInstance().JumpButtonDown && !Input.GetKeyDown(KeyCode.Space)) || Input.GetKeyDown(KeyCode.Tab) || Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter);
        if (selected)
        {
            _SetLabel(null);
            selection.position = anchors[_currentSelection].position;
            // Start ends editing but keeps the field selected; Tab, Return, Enter or mobile jump
            // also advance to the next option.
            if (Input.GetKeyDown(KeyCode.Tab) || (Misc.IsMobile && Singleton<Rennomex>.GetInstance().JumpButtonDown && !Input.GetKeyDown(KeyCode.Space)) || Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
            {
                _submitPressedOnce = false;
                ++_currentSelection;
                return;
            }
        }
        if (!Misc.IsMobile)
        {
            // Unity KeyCode values 97..122 are the letter keys A..Z; their enum names are single
            // letters, so pressing K appends "K". Only one key per frame is taken.
            for (int c = 97; c <= 122; ++c)
            {
                if (Input.GetKeyDown((KeyCode)c))
                {
                    _canEnterText = false;
                    _currentLabel.text = _currentLabel.text + ((KeyCode)c).ToString().ToUpper();
                    return;
                }
            }
            // KeyCode values 48..57 are the digit keys 0..9, taken like the letters unless Shift
            // makes them a symbol such as "@" below.
            for (int c = 48; c <= 57; ++c)
            {
                if (Input.GetKeyDown((KeyCode)c) && !Input.GetKey(KeyCode.RightShift) && !Input.GetKey(KeyCode.LeftShift))
                {
                    _canEnterText = false;
                    // Casting the KeyCode number to char gives the digit itself: 50 becomes '2'.
                    _currentLabel.text = _currentLabel.text + (char)c;
                    return;
                }
            }
            // Either the At key or Shift+2 appends "@"; the digit loop skips 2 while Shift is
            // held, so it is not added twice.
            if (Input.GetKeyDown(KeyCode.At) || ((Input.GetKey(KeyCode.RightShift) || Input.GetKey(KeyCode.LeftShift)) && Input.GetKeyDown(KeyCode.Alpha2)))
            {
                _canEnterText = false;
                _currentLabel.text = _currentLabel.text + "@";
            }
            if (Input.GetKeyDown(KeyCode.Space))
            {
                _canEnterText = false;
                _currentLabel.text = _currentLabel.text + " ";
            }
            if (Input.GetKeyDown(KeyCode.Period))
            {
                _canEnterText = false;
                _currentLabel.text = _currentLabel.text + ".";
            }
            // Shift+Minus is tested before plain Minus so that combination yields only "_". These
            // symbol checks do not return, so several can apply in one frame.
            if (Input.GetKeyDown(KeyCode.Underscore) || ((Input.GetKey(KeyCode.RightShift) || Input.GetKey(KeyCode.LeftShift)) && Input.GetKeyDown(KeyCode.Minus)))
            {
                _canEnterText = false;
                _currentLabel.text = _currentLabel.text + "_";
            }
            else if (Input.GetKeyDown(KeyCode.Minus))
            {
                _canEnterText = false;
                _currentLabel.text = _currentLabel.text + "-";
            }
            // The length check leaves an empty field empty instead of failing in Substring.
            if (Input.GetKeyDown(KeyCode.Backspace) && _currentLabel.text.Length > 0)
            {
                _currentLabel.text = _currentLabel.text.Substring(0, _currentLabel.text.Length - 1);
            }
        }
        else
        {
            _currentLabel.text = _touchKeyboard.text;
        }
        if (_currentLabel != null)
        {
            // Keeps the marker 20 units past the end of the printed text, converted through the
            // label's transform so it follows the text as it grows and respects the label's scale.
            selection.position = _currentLabel.transform.position + _currentLabel.transform.TransformVector(Vector3.right * (_currentLabel.printedSize.x + 20f));
        }
    }

    /// <summary>
    /// Runs only while no field is being edited: Tab or Return cycles through options, the stick
    /// moves the marker, and the jump button activates the chosen option.
    /// </summary>
    private void _CheckMenu()
    {
        if (_currentLabel != null)
        {
            return;
        }
        float joypadHorizontal = Singleton<Rennomex>.GetInstance().JoypadHorizontal;
        float joypadVertical = Singleton<Rennomex>.GetInstance().JoypadVertical;
        // A Return that also reads as the jump button is left to the Tab/Return branch, so it is
        // not treated as activation too.
        bool canSelect = Singleton<Rennomex>.GetInstance().JumpButtonDown && !Input.GetKeyDown(KeyCode.Return) && !Input.GetKeyDown(KeyCode.KeypadEnter);
        if (Input.GetKeyDown(KeyCode.Tab) || Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter) || (Misc.IsMobile && canSelect))
        {
            if (_currentLabel != null)
            {
                if (_currentLabel == labels[0])
                {
                    if (_currentLabel.text == string.Empty)
                    {
                        _currentLabel.text = "NAME";
                        _currentLabel.color = new Color(0.5f, 0.5f, 0.5f, 1f);
                    }
                }
                else if (_currentLabel == labels[1])
                {
                    if (_currentLabel.text == string.Empty)
                    {
                        _currentLabel.text = "E-MAIL";
                        _currentLabel.color = new Color(0.5f, 0.5f, 0.5f, 1f);
                    }
                }
            }
            // Tab/Return cycle, traced: 0 opens the name field, 1 opens e-mail, the first press on
            // 2 only sets the flag, the second moves to 3, and 3 wraps to 0 and reopens the name
            // field.
            switch (_currentSelection)
            {
                case 0:
                    _SetLabel(labels[0]);
                    if (_currentLabel.color.r < 1.0f)
                    {
                        _currentLabel.color = Color.white;
                        _currentLabel.text = string.Empty;
                    }
                    break;
                case 1:
                    _SetLabel(labels[1]);
                    break;
                case 2:
                    // On mobile the jump button leaves options 2 and 3 to the activation block
                    // below.
                    if (Misc.IsMobile && canSelect)
                    {
                        break;
                    }
                    if (_submitPressedOnce)
                    {
                        // (2 + 1) % 4 moves the marker to option 3.
                        _currentSelection = (_currentSelection+1)%4;
                        _submitPressedOnce = false;
                    }
                    else
                    {
                        _submitPressedOnce = true;
                        _SetLabel(null);
                    }
                    break;
                case 3:
                    if (Misc.IsMobile && canSelect)
                    {
                        break;
                    }
                    // (3 + 1) % 4 wraps to 0, and the name field reopens for editing.
                    _currentSelection = (_currentSelection + 1) % 4;
                    _SetLabel(labels[0]);
                    break;
            }
            selection.position = anchors[_currentSelection].position;
        }

        // Options form a grid: right from either field goes to 2, right from 2 to 3, left from 3
        // to 2, and left from 2 to the e-mail field.
        if (_canMoveX)
        {
            if (Mathf.Abs(joypadHorizontal) >= 0.5f)
            {
                // Normalising to ±1 leaves only the direction.
                joypadHorizontal /= Mathf.Abs(joypadHorizontal);
                switch (_currentSelection)
                {
                    case 0:
                        if (joypadHorizontal > 0f)
                        {
                            _currentSelection = 2;
                        }
                        break;
                    case 1:
                        if (joypadHorizontal > 0f)
                        {
                            _currentSelection = 2;
                        }
                        break;
                    case 2:
                        if (joypadHorizontal > 0f)
                        {
                            _currentSelection = 3;
                        }
                        else
                        {
                            _currentSelection = 1;
                        }
                        break;
                    case 3:
                        if (joypadHorizontal < 0f)
                        {
                            _currentSelection = 2;
                        }
                        break;
                }
                _canMoveX = false;
                selection.position = anchors[_currentSelection].position;
            }
        }
        else if (Mathf.Abs(joypadHorizontal) < 0.5f)
        {
            _canMoveX = true;
        }

        // Negative vertical is down: 0 goes to 1, and 1 goes to 2; up from 2 or 3 returns to the
        // e-mail field.
        if (_canMoveY)
        {
            if (Mathf.Abs(joypadVertical) >= 0.5f)
            {
                joypadVertical /= Mathf.Abs(joypadVertical);
                switch (_currentSelection)
                {
                    case 0:
                        if (joypadVertical < 0f)
                        {
                            _currentSelection = 1;
                        }
                        break;
                    case 1:
                        if (joypadVertical < 0f)
                        {
                            _currentSelection = 2;
                        }
                        else
                        {
                            _currentSelection = 0;
                        }
                        break;
                    case 2:
                        if (joypadVertical > 0f)
                        {
                            _currentSelection = 1;
                        }
                        break;
                    case 3:
                        if (joypadVertical > 0f)
                        {
                            _currentSelection = 1;
                        }
                        break;
                }
                _canMoveY = false;
                selection.position = anchors[_currentSelection].position;
            }
        }
        else if (Mathf.Abs(joypadVertical) < 0.5f)
        {
            _canMoveY = true;
        }

        // Jump activates once per press: fields open for editing, 2 sends, 3 declines.
        if (_canSelect)
        {
            if (canSelect)
            {
                switch (_currentSelection)
                {
                    case 0:
                        _SetLabel(labels[0]);
                        break;
                    case 1:
                        _SetLabel(labels[1]);
                        break;
                    case 2:
                        _SendMailChimp();
                        break;
                    case 3:
                        _Done(OnNoThanks);
                        break;
                }
                _canSelect = false;
            }
        }
        else if (!canSelect)
        {
            _canSelect = true;
        }
    }

    /// <summary>
    /// Switches the edited field; null ends editing. Opening a field with grey placeholder text
    /// empties it and turns it white (on mobile it also opens the keyboard). Closing a field that
    /// was left empty restores its grey "NAME" or "E-MAIL" placeholder.
    /// </summary>
    private void _SetLabel(UILabel label)
    {
        UILabel prevLabel = _currentLabel;
        _currentLabel = label;
        if (_currentLabel != null)
        {
            if (Misc.IsMobile)
            {
                _touchKeyboard = TouchScreenKeyboard.Open(_currentLabel.text, TouchScreenKeyboardType.Default);
            }
            if (_currentLabel.color.r < 1f)
            {
                _currentLabel.color = Color.white;
                _currentLabel.text = string.Empty;
                if (_touchKeyboard != null)
                {
                    _touchKeyboard.text = string.Empty;
                }
            }
        }
        else
        {
            if (Misc.IsMobile)
            {
                _touchKeyboard = null;
            }
            if (prevLabel != null)
            {
                if (prevLabel.text == string.Empty)
                {
                    prevLabel.color = new Color(0.5f, 0.5f, 0.5f, 1f);
                    prevLabel.text = prevLabel == labels[0] ? "NAME" : "E-MAIL";
                }
            }
        }
    }

    /// <summary>
    /// Builds the subscription from the form and lets the response decide between closing and
    /// flashing an error.
    /// </summary>
    private void _SendMailChimp()
    {
        MailChimpCore mail = GetComponent<MailChimpCore>();
        // A grey name is still its placeholder, so no name is sent.
        string fName = labels[0].color.r < 1f ? string.Empty : labels[0].text;
        string lName = string.Empty;
        // Splits at the first space: "AB CD EF" gives first "AB" and last "CD EF". A space at
        // index 0 is not treated as a split.
        if (fName.IndexOf(" ") > 0)
        {
            lName = fName.Substring(fName.IndexOf(" ") + 1);
            fName = fName.Substring(0, fName.IndexOf(" "));
        }
        mail.Subscribe(fName, lName, labels[1].text, (XmlDocument response) =>
            {
                // On error the first <code> element is read, defaulting to 0 if none exists;
                // int.Parse throws on non-numeric text. Code 214 is logged as already registered
                // and closes like a success; any other code keeps the form open.
                if (mail.isErrored)
                {
                    XmlNodeList messageNode = response.GetElementsByTagName("code");
                    int code = 0;
                    if (messageNode.Count > 0)
                    {
                        code = int.Parse(messageNode[0].InnerText);
                    }
                    switch (code)
                    {
                        case 214:
                            Debug.LogWarning("Already registered");
                            _Done(OnSubmit);
                            break;
                        default:
                            Debug.LogWarning("error code " + code);
                            _Error();
                            break;
                    }
                }
                else
                {
                    Debug.Log("sign up success");
                    _Done(OnSubmit);
                }
            });
    }

    /// <summary>
    /// Fades both audio tracks and the screen over one second; a 1-second timer delivers the
    /// outcome message to Observer, and the fade's OnClose closes the dialog.
    /// </summary>
    private void _Done(string message)
    {
        Singleton<AudioManager>.GetInstance().FadeOut("bonus_area", 1f, true);
        Singleton<TimerManager>.GetInstance().StartTimer(1f, Observer, message, this);
        Singleton<AudioManager>.GetInstance().FadeOut(AudioId.MUSIC, 1f, true);
        ScreenFade.FadeOut(this, OnClose, null, 1f, 99);
    }

    /// <summary>
    /// Flashes the e-mail label at 5 fps for 2 seconds and plays a damage sound; the form stays
    /// open for another try. Each call adds a new FlashingSprite.
    /// </summary>
    private void _Error()
    {
        FlashingSprite flash = labels[1].gameObject.AddComponent<FlashingSprite>();
        flash.fps = 5f;
        flash.enabled = true;
        Destroy(flash, 2f);
        Singleton<AudioManager>.GetInstance().PlayClip("player_damage");
    }
}
