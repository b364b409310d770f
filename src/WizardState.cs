/*
 * Plays the wizard cutscene. Enter disables every SimpleCharacterInput2, fades out screen and
 * music, and records the visit; the fade-out reply starts a nested CinemaState loaded from the
 * wizard's cinema key. The cinema's wizard events spawn the wizard on a two-node camera path, give
 * a heart, zoom to the nearest enemy, return the camera or fly the wizard away. Most steps end in
 * a timer or animation message that calls ReadyForNextEvent on the cinema. When the cinema
 * finishes, music is restored and OnDone goes to the observer; Exit pops the cinema and destroys
 * the camera objects created here.
 */
using System.Collections.Generic;
using UnityEngine;
using Engine.Messaging;
using Engine.Cameras;
using Engine.Utility;
using Engine.Audio;
using Engine.Dialog;
using Engine.StateMachine;


public class WizardState : Engine.StateMachine.State
{
    private const string OnHaloOffDone = "WizardState.OnHaloOffDone";
    private const string OnHaloOnDone = "WizardState.OnHaloOnDone";
    private const string OnNextEvent = "WizardState.OnNextEvent";
    private const string OnWizardMusicFadeOutDone = "WizardState.OnWizardMusicFadeOutDone";
    private const string OnWizardDoneDisappearing = "WizardState.OnWizardDoneDisappearing";
    private const string OnDoFadeOut = "WizardState.OnDoFadeOut";

    public static string OnDone = "WizardState.OnDone";

    private WizardController _wizardController;
    private string _prevMusic = string.Empty;
    /// <summary>
    /// Holds only the most recently started timer; the cinema's OnDone cancels it so a pending step
    /// cannot fire after the event ends.
    /// </summary>
    private TimerManager.Timer _timer;
    private Camera _camera;
    /// <summary>
    /// Holds the CinemaState pushed by _PlayWizardEvent; Process forwards each frame to it, and the
    /// handlers cast its top to CinemaState.
    /// </summary>
    private StateMachine _stateMachine;
    private CameraNodePath _path;
    /// <summary>
    /// _last is the camera node active before the wizard spawned, _target frames the midpoint
    /// between wizard and player, and _enemyNode frames the chosen enemy.
    /// </summary>
    private CameraNode _target, _last, _enemyNode;
    private Transform _targetProxy;
    private GreenLittleBrother _enemy;
    Player _player;
    /// <summary>
    /// Set by _GiveHeart, so a fully skipped event grants the heart instantly only if the cinema
    /// had not already given it.
    /// </summary>
    bool _gaveHeart = false;
    /// <summary>
    /// State of the wizard's default clip; the sign of its speed chooses whether the halo animation
    /// plays forward or in reverse.
    /// </summary>
    AnimationState _animState;

    public WizardState(IMessageReceiver observer, WizardController wizardController, Camera camera)
        : base(observer)
    {
        _stateMachine = new StateMachine();
        _wizardController = wizardController;
        _camera = camera;
    }


    public override void Enter()
    {
        base.Enter();
        SimpleCharacterInput2[] allInput = GameObject.FindObjectsOfType<SimpleCharacterInput2>();
        foreach (SimpleCharacterInput2 input in allInput)
        {
            input.EnableInput = false;
        }
        ScreenFade.FadeOut(this, 1f, 99);
        // Assumes at least one music clip is playing, since it reads index 0.
        _prevMusic = Singleton<AudioManager>.GetInstance().GetPlayingAudio(AudioId.MUSIC)[0].name;
        Singleton<AudioManager>.GetInstance().FadeOut(AudioId.MUSIC, 1f, false);
        _player = Singleton<Rennomex>.GetInstance().GetPlayer();
        Singleton<Rennomex>.GetInstance().MyGameData.VisitedWizard();
    }


    public override void Process()
    {
        base.Process();
        _stateMachine.Process();
    }


    public override void Exit()
    {
        base.Exit();
        // Pops the nested cinema so it leaves together with this state.
        _stateMachine.Pop();

        // The path exists only if the spawn event ran; it owns two nodes, each with a proximity
        // transform, and all five objects are destroyed.
        if (_path != null)
        {
            GameObject.Destroy(_path.path[0].proximityNode.gameObject);
            GameObject.Destroy(_path.path[1].proximityNode.gameObject);
            GameObject.Destroy(_path.path[0].gameObject);
            GameObject.Destroy(_path.path[1].gameObject);
            GameObject.Destroy(_path.gameObject);
        }
        if (_target != null)
        {
            GameObject.Destroy(_target.gameObject);
        }
        if (_targetProxy != null)
        {
            GameObject.Destroy(_targetProxy.gameObject);
        }
        if (_enemyNode != null)
        {
            GameObject.Destroy(_enemyNode.gameObject);
        }
        // The enemy's proximity loader was disabled by _ZoomToEnemy and is re-enabled here.
        if (_enemy != null)
        {
            LoadByProximity loader = NGUITools.FindInParents<LoadByProximity>(_enemy.gameObject);
            if (loader != null)
            {
                loader.enabled = true;
            }
        }

        _last = null;
        _path = null;
        _target = null;
        _targetProxy = null;
        _wizardController.gameObject.SetActive(false);
    }

    #region state machine
    public override void OnMessage(string message, object data)
    {
        base.OnMessage(message, data);
        if (message == ScreenFade.OnFadeOutDone)
        {
            _PlayWizardEvent();
        }
        else if (message == WizardController.OnWizardLanded)
        {
            Singleton<AudioManager>.GetInstance().PlayClip("player_land");
            // Landing starts the halo-off animation, whose timer leads to OnHaloOffDone.
            _TurnHaloOff();
        }
        else if (message == AnimateWizardHaloState.OnDoneAnimatingHalo)
        {
            // Pops the top state, then resumes the CinemaState beneath it.
            _stateMachine.Pop();
            (_stateMachine.Peek() as CinemaState).ReadyForNextEvent();
            _LookAtCenterBetweenPlayer();
        }
        else if (message == OnHaloOffDone)
        {
            (_stateMachine.Peek() as CinemaState).ReadyForNextEvent();
            _LookAtCenterBetweenPlayer();
        }
        else if (message == OnHaloOnDone)
        {
            // The fade-out begins 1.5 s before the flight time ends, e.g. a flyTime of 4 fades at
            // 2.5 s.
            _timer = Singleton<TimerManager>.GetInstance().StartTimer(_wizardController.flyTime - 1.5f, this, OnDoFadeOut);
            _wizardController.WizardFlyAway();
        }
        else if (message == WizardController.OnWizardDisappear)
        {
            _path.enabled = false;
            ScreenFade.FadeOut(this, OnWizardDoneDisappearing, null, 1f, 99);
        }
        else if (message == OnWizardDoneDisappearing)
        {
            ScreenFade.FadeIn(null, 1f, 99);
            // The camera goes back to the node saved at spawn, hidden by the fade-in.
            if (_last != null)
            {
                CameraSwitch.TeleportCamera(_last);
            }
            (_stateMachine.Peek() as CinemaState).ReadyForNextEvent();
        }
        else if (message == CinematicEvent.OnProcessEvent)
        {
            _ProcessCinemaEvent(data as CinematicEvent.EventData);
        }
        else if (message == CinematicEvent.OnDone)
        {
            Singleton<AudioManager>.GetInstance().FadeOut(AudioId.MUSIC, 1f, false);
            if (_timer != null)
            {
                // The pending step timer is cancelled so only the one-second music timer remains.
                _timer.Cancel();
            }
            _timer = Singleton<TimerManager>.GetInstance().StartTimer(1f, this, OnWizardMusicFadeOutDone);
            bool closeKhan = true;
            // A full skip jumps to the end state directly: heart granted instantly if not yet
            // given, camera back at its saved node, camera visiting resumed, wizard cleaned up,
            // screen faded in, and closeKhan passed as false.
            if ((data as CinemaState.CinemaStateData).skippedEntireEvent)
            {
                closeKhan = false;
                if (!_gaveHeart)
                {
                    _GiveHeartSnap();
                }
                // Clearing the field only drops the reference; the music timer still fires
                // OnWizardMusicFadeOutDone and finishes the state.
                _timer = null;
                CameraSwitch.TeleportCamera(_last);
                Singleton<MessageSubscription>.GetInstance().Dispatch(CameraVisitor.OnStartVisiting, null);
                _wizardController.CleanUp();
                ScreenFade.FadeIn(null, 1f, 99);
            }
            (_stateMachine.Peek() as CinemaState).CloseOpennedDialogs(closeKhan);
        }
        else if (message == OnWizardMusicFadeOutDone)
        {
            Singleton<AudioManager>.GetInstance().StopAudio("wizard_talking_music");
            Singleton<AudioManager>.GetInstance().FadeIn(AudioId.MUSIC, 1f);
            // The observer hears OnDone only after the wizard music is stopped and normal music
            // fades back in.
            _observer.OnMessage(OnDone, null);
        }
        else if (message == OnNextEvent)
        {
            (_stateMachine.Peek() as CinemaState).ReadyForNextEvent();
        }
        else if (message == OnDoFadeOut)
        {
            ScreenFade.FadeOut(null, 1f, 99);
        }
    }
    #endregion

    #region state machine

    private void _PlayWizardEvent()
    {
        string dataText;
        if (CinematicEvent.LoadEvent(_wizardController.cinemaKey, out dataText))
        {
            _stateMachine.Push(new CinemaState(this, _observer as GameState, _wizardController.cinemaKey, dataText, true, true, null, true));
        }
    }


    private void _ProcessCinemaEvent(CinematicEvent.EventData e)
    {
        // Only events tagged "wizard" act; each attribute key triggers one action in attribute
        // order, values are ignored and unknown keys are skipped.
        if (e.tag == "wizard")
        {
            foreach (KeyValuePair<string, string> p in e.attributes)
            {
                if (p.Key == "spawn")
                {
                    _SpawnAndFollowWizard();
                }
                else if (p.Key == "give_heart")
                {
                    _GiveHeart();
                }
                else if (p.Key == "fly_away")
                {
                    _WizardFlyAway();
                }
                else if (p.Key == "resume_camera")
                {
                    _ReturnToCenterPoint();
                }
                else if (p.Key == "zoom_to_enemy")
                {
                    _ZoomToEnemy();
                }
            }
        }
    }

    private void _SpawnAndFollowWizard()
    {
        _wizardController.SpawnWizard(this);
        // Keeps the default clip's state for the forward and reverse halo plays below.
        _animState = _wizardController.Wizard.animation[_wizardController.Wizard.animation.clip.name];
        // The current camera node is saved so later steps and Exit-time skips can return to it.
        _last = _camera.GetComponent<CameraVisitor>().currentNode;
        _path = new GameObject("path").AddComponent<CameraNodePath>();
        _path.transform.parent = _wizardController.transform;
        // Relies on the CameraNodePath object carrying a CameraNode; that node follows the wizard
        // and is where the camera is teleported below.
        _path.GetComponent<CameraNode>().Target = _wizardController.Wizard;

        // Both path nodes sit frozen at the current camera position and differ in field of view,
        // 10 for the sky node and 35 for the ground node. Their proximity transforms mark the
        // wizard's sky point and ground location.
        CameraNode skyNode = new GameObject("skynode").AddComponent<CameraNode>();
        skyNode.transform.parent = _wizardController.transform;
        skyNode.transform.position = _camera.transform.position;
        skyNode.freezePosX = true;
        skyNode.freezePosY = true;
        skyNode.freezePosZ = true;
        skyNode.fov = 10f;
        skyNode.dampeningFOV = 0.25f;
        skyNode.dampeningRotate = 0.25f;
        Transform skyProxy = new GameObject("skyproxy").transform;
        skyProxy.parent = _wizardController.transform;
        skyProxy.position = _wizardController.wizardSkyPoint.position;
        skyNode.proximityNode = skyProxy;

        CameraNode gndNode = new GameObject("groundnode").AddComponent<CameraNode>();
        gndNode.transform.parent = _wizardController.transform;
        gndNode.transform.position = _camera.transform.position;
        gndNode.freezePosX = true;
        gndNode.freezePosY = true;
        gndNode.freezePosZ = true;
        gndNode.fov = 35f;
        gndNode.dampeningFOV = 0.25f;
        gndNode.dampeningRotate = 0.25f;
        Transform gndProxy = new GameObject("gndProxy").transform;
        gndProxy.parent = _wizardController.transform;
        gndProxy.position = _wizardController.wizardGroundLocation.position;
        gndNode.proximityNode = gndProxy;


        _path.path = new CameraNode[] { skyNode, gndNode };
        CameraSwitch.TeleportCamera(_path.GetComponent<CameraNode>());
    }

    private void _LookAtCenterBetweenPlayer()
    {
        (_wizardController.Wizard.GetComponent("Halo") as Behaviour).enabled = false;
        _target = new GameObject("Target").AddComponent<CameraNode>();
        _target.transform.parent = _wizardController.transform;
        _target.transform.position = _camera.transform.position;
        _target.transform.rotation = _camera.transform.rotation;
        _target.freezePosX = true;
        _target.freezePosY = true;
        _target.freezePosZ = true;
        _target.dampeningRotate = 1f;

        _targetProxy = new GameObject("targetproxy").transform;
        _targetProxy.parent = _wizardController.transform;
        // The proxy sits halfway between wizard and player, e.g. wizard at (0,0,0) and player at
        // (4,0,0) give (2,0,0); the frozen node aims at it over a one-second switch.
        _targetProxy.position = Vector3.Lerp(_wizardController.Wizard.transform.position, _player.transform.position, 0.5f);
        _target.proximityNode = _targetProxy;
        _target.Target = _targetProxy.gameObject;

        CameraSwitch.SwitchCameras(_target, 1f);

    }

    private void _TurnHaloOff()
    {
        // If the last play ran in reverse, rewinds to the start and makes speed positive; the
        // timer waits one clip length before OnHaloOffDone.
        if(_animState.speed < 0f)
        {
            _animState.normalizedTime = 0f;
            _animState.speed *= -1f;
        }
        
        _wizardController.Wizard.animation.Play();
        _timer = Singleton<TimerManager>.GetInstance().StartTimer(_wizardController.Wizard.animation.clip.length, this, OnHaloOffDone);
        _wizardController.Wizard.GetComponentInChildren<ParticleSystem>().enableEmission = false;
    }

    private void _WizardFlyAway()
    {
        CameraSwitch.SwitchCameras(_path.GetComponent<CameraNode>(), 1f);
        _wizardController.Wizard.GetComponentInChildren<ParticleSystem>().enableEmission = true;
        // Mirror of _TurnHaloOff: starts from the end with negative speed, so the clip plays
        // backward before OnHaloOnDone starts the flight.
        if(_animState.speed > 0f)
        {
            _animState.normalizedTime = 1f;
            _animState.speed *= -1f;
        }
        _wizardController.Wizard.animation.Play();
        _timer = Singleton<TimerManager>.GetInstance().StartTimer(_wizardController.Wizard.animation.clip.length, this, OnHaloOnDone);
    }

    private void _GiveHeart()
    {
        // Recorded so a later full skip does not grant a second heart.
        _gaveHeart = true;
        _wizardController.GivePlayerAHeart();
        _timer = Singleton<TimerManager>.GetInstance().StartTimer(1f, this, OnNextEvent);
    }

    private void _GiveHeartSnap()
    {
        _wizardController.GivePlayerAHeartSnap();
    }

    private void _ZoomToEnemy()
    {
        //Find the nearest little brother
        List<GreenLittleBrother> lbs = Misc.FindObjectsOfType<GreenLittleBrother>();
        // Squared distances are compared, which keeps the order without a square root. With no
        // candidates, _enemy keeps its previous value, null on a first zoom.
        float distance = float.MaxValue;
        foreach (GreenLittleBrother lb in lbs)
        {
            Vector3 toLb = _player.transform.position - lb.transform.position;
            float distCheck = toLb.sqrMagnitude;
            if (distCheck < distance)
            {
                distance = distCheck;
                _enemy = lb;
            }
        }

        if (_enemy != null)
        {
            _enemyNode = new GameObject("Enemy Target").AddComponent<CameraNode>();
            _enemyNode.transform.parent = _wizardController.transform;
            _enemyNode.Target = _enemy.gameObject;
            _enemyNode.offsetPos = Vector3.back * 5f;
            _enemyNode.fov = 40f;
            _enemyNode.dampeningRotate = 0f;
            _enemyNode.dampeningStrafe = 1f;

            // The enemy's object is forced active before the camera switches to it over two
            // seconds.
            _enemy.gameObject.SetActive(true);

            CameraSwitch.SwitchCameras(_enemyNode, 2f);
        }

        // The loader found in the enemy's parents is disabled here and re-enabled in Exit.
        LoadByProximity loader = _enemy != null ? NGUITools.FindInParents<LoadByProximity>(_enemy.gameObject) : null;
        if(loader != null)
        {
            loader.enabled = false;
        }
        // The next event follows after two seconds, matching the camera switch, even when no enemy
        // was found.
        _timer = Singleton<TimerManager>.GetInstance().StartTimer(2f, this, OnNextEvent);

    }

    private void _ReturnToCenterPoint()
    {
        // Requires _target from _LookAtCenterBetweenPlayer; its view widens to 35, the camera
        // jumps there instantly, and the next event follows 0.1 s later.
        _target.fov = 35f;
        CameraSwitch.TeleportCamera(_target);
        _timer = Singleton<TimerManager>.GetInstance().StartTimer(0.1f, this, OnNextEvent);
    }


    #endregion
}
