/*
 * Shows the lives counter on a center camera, plays a phone-ring sound and animation, counts the
 * displayed number down by one and then reports OnDone. Enter starts a half-second timer, and the
 * clip length then schedules the stop, the decrement and the finish, all as messages back to this
 * state. Exit hides the center camera again.
 */
using UnityEngine;
using Engine.Messaging;
using Engine.StateMachine;
using Engine.Utility;
using Engine.Audio;

public class ShowLivesLeftState : State
{
    public static string OnDone = "SLLS.OnDone";
    private static string OnPlayAnimation = "SLLS.OnPlayAnimation";
    private static string OnDecreaseLives = "SLLS.OnDecreaseLives";
    private static string OnStopAnimation = "SLLS.OnStopAnimation";

    private int _lives;

    private Camera _centerCamera;
    private UISprite _centerCell;
    private UILabel _centerLives;

    public ShowLivesLeftState(IMessageReceiver observer, int lives, Camera centerCamera, UISprite centerCell, UILabel centerLives) : base(observer)
    {
        _lives = lives;

        _centerCamera = centerCamera;
        _centerCell = centerCell;
        _centerLives = centerLives;
    }

    public override void Enter()
    {
        base.Enter();

        _centerLives.text = _lives.ToString();
        // Pads with leading zeros to two characters, so 3 shows as "03" while 12 stays "12".
        while(_centerLives.text.Length < 2)
        {
            _centerLives.text = "0" + _centerLives.text;
        }
        _centerCamera.gameObject.SetActive(true);
        TimerManager.GetInstance().StartTimer(0.5f, this, OnPlayAnimation);
    }

    public override void Exit()
    {
        base.Exit();

        _centerCamera.gameObject.SetActive(false);
    }

    public override void OnMessage(string message, object data)
    {
        if(message == OnPlayAnimation)
        {
            // All timings follow the clip length. For a 2-second ring, the animation stops and the
            // count drops at 1.5 s, OnDone fires at 3 s, and the animation runs at 16 frames per
            // second.
            float time = AudioManager.GetInstance().PlayClip("cellphone_ring").Time;
            TimerManager.GetInstance().StartTimer(time - 0.5f, this, OnStopAnimation);
            TimerManager.GetInstance().StartTimer(time - 0.5f, this, OnDecreaseLives);
            TimerManager.GetInstance().StartTimer(time + 1f, this, OnDone);

            UISpriteAnimation anim = _centerCell.GetComponent<UISpriteAnimation>();
            anim.framesPerSecond = 8f * time;
            anim.enabled = true;
        }
        else if(message == OnStopAnimation)
        {
            _centerCell.GetComponent<UISpriteAnimation>().enabled = false;
            // Sets the sprite to the animation prefix followed by "1".
            _centerCell.spriteName = _centerCell.GetComponent<UISpriteAnimation>().namePrefix + "1";
        }
        else if(message == OnDecreaseLives)
        {
            // Only the label changes; _lives itself keeps its value.
            _centerLives.text = (_lives - 1).ToString();
            while (_centerLives.text.Length < 2)
            {
                _centerLives.text = "0" + _centerLives.text;
            }
        }
        else if(message == OnDone)
        {
            _observer.OnMessage(OnDone, null);
        }
    }
}
