/*
 * Shows the tutorial dialog over a fade, switching to a mobile image on mobile. It then waits for
 * the jump or start button, or a ten-second timeout. Either one fades out and sends OnDone to the
 * observer a second later. Presses are ignored during the first second, and _enableBypass keeps a
 * dismissal from running twice.
 */
using Engine.Audio;
using Engine.Messaging;
using Engine.Dialog;
using Engine.Utility;
using Rewired;

public class TutorialState : Engine.StateMachine.State
{
    private const string OnEnablePress = "TutorialState.OnEnablePress";
    private const string OnAutoPress = "TutorialState.OnAutoPress";
    private DialogBase _dialog;
    /// <summary>
    /// False until the one-second OnEnablePress timer fires, and false again after a dismissal;
    /// _OnPress acts only while it is true.
    /// </summary>
    private bool _enableBypass;
    private Rewired.Player _input;


    public TutorialState(IMessageReceiver observer)
        : base(observer)
    {
    }

    public static string OnDone = "TutorialState.OnDone";

    public override void Enter()
    {
        base.Enter();
        // A zero-length fade-out blacks the screen immediately, so the dialog can then fade in
        // over one second.
        ScreenFade.FadeOut(null, 0f, 99);
        _input = ReInput.players.GetPlayer(0);
        _dialog = Singleton<DialogManager>.GetInstance().OpenDialog((int)Rennomex.CommonDialogs.TutorialDialog, this);
        if (Misc.IsMobile)
        {
            UISprite sp = _dialog.transform.FindChild("image").GetComponent<UISprite>();
            sp.spriteName = "tutorial screen_mobile";
        }
        ScreenFade.FadeIn(null, 1f, 100);
        Singleton<TimerManager>.GetInstance().StartTimer(1f, this, OnEnablePress);
        Singleton<TimerManager>.GetInstance().StartTimer(10f, this, OnAutoPress);
    }

    public override void Process()
    {
        if (_enableBypass)
        {
            if (Singleton<Rennomex>.GetInstance().JumpButtonDown || Singleton<Rennomex>.GetInstance().StartButtonDown)
            {
                _OnPress();
            }
        }
    }


    public override void Exit()
    {
        base.Exit();
        // Cancels the ten-second auto-press so it cannot fire after the state has left.
        Singleton<TimerManager>.GetInstance().CancelTimersWithMessage(OnAutoPress);
        if (_dialog != null)
        {
            _dialog.Close();
        }
    }

    public override void OnMessage(string message, object data = null)
    {
        if (message == OnEnablePress)
        {
            _enableBypass = true;
        }
        else if (message == OnAutoPress)
        {
            // The timeout goes through the same guard, so it does nothing before the first second
            // or after a manual press.
            _OnPress();
        }
    }

    private void _OnPress()
    {
        if (_enableBypass)
        {
            ScreenFade.FadeOut(null, 1f, 99);
            // This timer targets the observer rather than this state, so OnDone reaches it after
            // the one-second fade.
            Singleton<TimerManager>.GetInstance().StartTimer(1f, _observer, OnDone);
            Singleton<TimerManager>.GetInstance().CancelTimersWithMessage(OnAutoPress);
            _enableBypass = false;
        }
    }
}
