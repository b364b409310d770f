/*
 * Runs a teleport as a state. With input off and god mode on, the player walks a set distance, the
 * screen fades out, the observer is told to spawn the player at the destination, and the screen
 * fades back in. Messages drive each step: a timer or direct call raises OnFadeOut, ScreenFade
 * replies with OnFadeOutDone, and OnDone finally reaches the observer with the destination. Exit
 * restores input and the saved god flag.
 */
using UnityEngine;
using Engine.Dialog;
using Engine.Messaging;
using Engine.Audio;
using Engine.Utility;

/// <summary>
/// Responsible for fading out, teleporting the player and fading back in and setting the player back
/// </summary>
public class TeleportState : Engine.StateMachine.State
{
    /// <summary>
    /// Static and shared by every instance: true from Enter until Exit.
    /// </summary>
    public static bool isTeleporting = false;
    public static string OnDone = "TeleportState.OnDone";
    public static string OnTeleportSpawnPlayer = "TeleportState.OnTeleportSpawnPlayer";
    private static string OnFadeOut = "TeleportState.OnFadeOut";

    private DialogBase _cinema;
    Vector3 _directionToWalk;
    float _distanceToWalk;
    PlayerSpawn _destination;
    Player _player;
    /// <summary>
    /// God flag as it was when the state was built; Enter forces it on and Exit puts this value
    /// back.
    /// </summary>
    bool _isGod;


    public TeleportState(IMessageReceiver observer, Teleport teleport)
        : base(observer)
    {
        _directionToWalk = teleport.directionToWalk;
        _destination = teleport.destination;
        _distanceToWalk = teleport.distanceToWalk;
        _player = Singleton<Rennomex>.GetInstance().GetPlayer();
        _isGod = _player.isGod;
    }

    public override void Enter()
    {
        base.Enter();
        isTeleporting = true;
        _player.EnableInput(false);
        RaycastCharacterController characterController = _player.GetComponent<RaycastCharacterController>();
        characterController.jump.canJump = false;
        characterController.characterInput.CancelJump();
        _player.SafeEnableJump();
        _player.isGod = true;
        if (_distanceToWalk > 0f)
        {
            RaycastCharacterController controller = _player.GetComponent<RaycastCharacterController>();
            controller.Velocity = _directionToWalk.normalized * 0.5f;
            // Walk time is distance over half the run speed, e.g. distance 3 and runSpeed 6 give 3
            // / 3 = 1 s before the fade starts; with zero distance the fade begins at once.
            Singleton<TimerManager>.GetInstance().StartTimer(_distanceToWalk / (0.5f * controller.movement.runSpeed), this, OnFadeOut);
        }
        else
        {
            OnMessage(OnFadeOut, null);
        }

        _cinema =  Singleton<DialogManager>.GetInstance().OpenDialog((int)Rennomex.CommonDialogs.CinemaFrame, this);
    }

    public override void Exit()
    {
        base.Exit();
        // Input stays off while the player is on a conveyor.
        if (!_player.IsOnConveyor)
        {
            _player.EnableInput(true);
        }
        _player.isGod = _isGod;
        _cinema.Close();
        isTeleporting = false;
    }

    public override void OnMessage(string message, object data = null)
    {
        base.OnMessage(message, data);
        if (message == OnFadeOut)
        {
            _FadeOut();
        }
        else if (message == ScreenFade.OnFadeOutDone)
        {
            _TeleportPlayer();
        }
        else if (message == OnDone)
        {
            // A timer-delivered OnDone is forwarded to the observer along with the destination.
            _observer.OnMessage(OnDone, _destination);
        }
    }

    /// <summary>
    /// Fade the player out, will come back through the ScreenFade.OnFadeOutDone message path
    /// </summary>
    private void _FadeOut()
    {
        ScreenFade.FadeOut(this, 1f, 99);
    }

    /// <summary>
    /// After the player faded out, switch all his parameters
    /// </summary>
    private void _TeleportPlayer()
    {
        // With a cinema key, OnDone goes to the observer at once, before the spawn message, and no
        // walk-out timer starts. Without one, OnDone comes only after the walk-out timer.
        if (_destination.cinemaKey != string.Empty)
        {
            _observer.OnMessage(OnDone, _destination);
        }
        _observer.OnMessage(OnTeleportSpawnPlayer, _destination);
        if (_destination.cinemaKey == string.Empty)
        {
            RaycastCharacterController controller = _player.GetComponent<RaycastCharacterController>();
            controller.Velocity = _destination.directionToWalk.normalized * 0.5f;
            Singleton<TimerManager>.GetInstance().StartTimer(_destination.distanceToWalk / (0.5f * controller.movement.runSpeed), this, OnDone);
        }
        _FadeIn();
    }


    /// <summary>
    /// Fade the screen back in
    /// </summary>
    private void _FadeIn()
    {
        ScreenFade.FadeIn(this, 1f, 99);
    }
}
