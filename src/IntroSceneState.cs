/*
 * Plays the intro cinematic and reports when it ends. Enter installs a button-code watcher, stops
 * music, starts a zero-length fade-out and, if an "Intro Scene" object with a loadable cinema key
 * exists, pushes a CinemaState onto a private state machine. Process drives that machine each
 * frame, applies saved shadow settings to scene lights once they appear, and turns Start presses
 * into a skip request. When the cinematic reports done, the state pops it, deactivates the intro
 * scene objects and sends OnDone carrying whether the whole event was skipped.
 */
using Engine.Utility;
using System.Collections.Generic;
using Engine.Messaging;
using Engine.StateMachine;
using UnityEngine;
using Engine.Dialog;
using Engine.Audio;
using Rewired;

public class IntroSceneState : State
{
    public static string OnFadeOutSelected = "IntroScene.OnFadeOutSelected";
    public static string OnDone = "IntroScene.OnDone";
    public static string OnEnteredCheatCode = "IntroScene.OnEnteredCheatCode";

    /// <summary>
    /// Nested machine that holds the cinematic; only Process drives it.
    /// </summary>
    private StateMachine _stateMachine;
    private int _currentOption = 0;
    private bool _selected = false;
    /// <summary>
    /// Set when the cinematic reports a full skip, and sent as the OnDone payload.
    /// </summary>
    private bool _skippedEntireEvent = false;
    private bool _canMove = true;
    private Rewired.Player _input = null;
    private InputCodeWatcher _codeWatcher = null;
    /// <summary>
    /// Stays empty until Process finds at least one light. Lights are searched for every frame
    /// until some exist, and then shadows are applied that one time only.
    /// </summary>
    private List<Light> _lights = new List<Light>();

    public IntroSceneState(IMessageReceiver observer) : base(observer)
	{
	    _stateMachine = new StateMachine();
	}

    public override void Enter()
    {
        base.Enter();

        _input = ReInput.players.GetPlayer(0);

        // The watcher lives on the Rennomex singleton's GameObject, so Exit destroys it
        // explicitly. Its Observer is this state's observer, not this state.
        _codeWatcher = Singleton<Rennomex>.GetInstance().gameObject.AddComponent<InputCodeWatcher>();
        _codeWatcher.buttonToWatch = new List<string>() { "Jump" };
        _codeWatcher.maxTimeBetweenButtons = 0.5f;
        _codeWatcher.Observer = _observer;
        // One code: Vertical +1, Vertical −1, Horizontal −1, Horizontal +1, entered twice, then
        // Jump, with at most half a second between buttons.
        _codeWatcher.codes = new List<InputCodeWatcher.Code>()
        {
            new InputCodeWatcher.Code(
                "EnableAllSecrets",
                new InputCodeWatcher.SingleInput[]
                {
                    new InputCodeWatcher.SingleInput("Vertical",        1f),
                    new InputCodeWatcher.SingleInput("Vertical",        -1f),
                    new InputCodeWatcher.SingleInput("Horizontal",      -1f),
                    new InputCodeWatcher.SingleInput("Horizontal",      1f),
                    new InputCodeWatcher.SingleInput("Vertical",        1f),
                    new InputCodeWatcher.SingleInput("Vertical",        -1f),
                    new InputCodeWatcher.SingleInput("Horizontal",      -1f),
                    new InputCodeWatcher.SingleInput("Horizontal",      1f),
                    new InputCodeWatcher.SingleInput("Jump",            1f),
                })
        };

        AudioManager.GetInstance().StopAudio(AudioId.MUSIC);

        //Start the Intro Cinematic if one exists:
        ScreenFade.FadeOut(null, 0f, 99);

        GameObject introSceneAnchor = GameObject.Find("Intro Scene");

        if(introSceneAnchor != null)
        {
            CinemaTrigger cinemaTrigger = introSceneAnchor.GetComponent<CinemaTrigger>();

            if(cinemaTrigger != null)
            {
                string cineStringData = string.Empty;

                // The CinemaState is pushed only when the anchor object, its CinemaTrigger and the
                // event data all exist; otherwise the nested machine stays empty.
                if (CinematicEvent.LoadEvent(cinemaTrigger.cinemaKey, out cineStringData))
                {
                    _stateMachine.Push(
                        new CinemaState(
                            this, 
                            null, 
                            cinemaTrigger.cinemaKey, 
                            cineStringData,
                            false,
                            false,
                            null,
                            true));
                }
            }
        }
    }

    public override void Process()
    {
        _stateMachine.Process();

        if (_lights.Count == 0)
        {
            _FindLights();

            if (_lights.Count > 0)
            {
                _SetLightsFromSave();
            }
        }

        // Start presses request a skip only while a CinemaState is on top of the nested machine.
        if (_stateMachine.Peek() is CinemaState)
        {
            if (Singleton<Rennomex>.GetInstance().StartButtonDown)
            {
                (_stateMachine.Peek() as CinemaState).SkipEntireEvent(true);
            }
        }
    }

    public override void Exit()
    {
        base.Exit();

        Object.Destroy(_codeWatcher);
        _codeWatcher = null;
    }

    public override void OnMessage(string message, object data = null)
    {
        if(message == CinematicEvent.OnSkippedEntireEvent)
        {
            _skippedEntireEvent = true;
            AudioManager.GetInstance().FadeOut(AudioId.MUSIC, 1f, false);
        }
        else if (message == CinematicEvent.OnDone)
        {
            // The cinematic is popped before cleanup and before the OnDone report, so it is off
            // the machine when the observer reacts.
            _stateMachine.Pop();

            _CleanUp();

            _observer.OnMessage(OnDone, _skippedEntireEvent);
        }
        else if(message == OnEnteredCheatCode)
        {
            (_stateMachine.Peek() as CinemaState).CanSkipEntireEvent = true;
        }
    }

    private void _FindLights()
    {
        var lights = Misc.FindObjectsOfType<Light>().ToArray();
        _lights = new List<Light>(lights);
    }

    private void _CleanUp()
    {
        // Once the cinematic finishes, these calls deactivate the intro scene and its HUD panels,
        // looked up by path.
        Misc.FindGameObjectExt("Control Room Scene").SetActive(false);
        Misc.FindGameObjectExt("HUD/Camera/Anchor/Panel/Rennomex").SetActive(false);
        Misc.FindGameObjectExt("HUD/Camera/Anchor/Panel/BriveTix Games").SetActive(false);
        Misc.FindGameObjectExt("HUD/Camera/Anchor/Panel/ZalneRio").SetActive(false);
        Misc.FindGameObjectExt("HUD/Camera/Anchor/Panel/Space Scene").SetActive(false);
    }

    private void _SetLightsFromSave()
    {
        // The MEDIUM default means Hard shadows when nothing is saved.
        int settings = (int)GameData.ShadowSettings.MEDIUM;
        LightShadows lightSettings = LightShadows.Hard;

        if (SaveLoad.HasData(GameData.SHADOWS_KEY))
        {
            // The saved value replaces the MEDIUM default. A value that matches none of the three
            // cases, such as ALWAYS_ON, leaves lightSettings at Hard.
            SaveLoad.Load(GameData.SHADOWS_KEY, out settings);

            switch (settings)
            {
                case (int)GameData.ShadowSettings.OFF:
                    lightSettings = LightShadows.None;
                    break;
                case (int)GameData.ShadowSettings.MEDIUM:
                    lightSettings = LightShadows.Hard;
                    break;
                case (int)GameData.ShadowSettings.ON:
                    lightSettings = LightShadows.Soft;
                    break;
            }
        }

        foreach (var light in _lights)
        {
            // A saved ALWAYS_ON leaves every light's shadows untouched, and lights tagged
            // IgnoreSettingShadow are always skipped.
            if (settings != (int)GameData.ShadowSettings.ALWAYS_ON && light.GetComponent<IgnoreSettingShadow>() == null)
            {
                light.shadows = lightSettings;
            }
        }

        // This branch also runs when ALWAYS_ON is saved, because lightSettings stays Hard. For
        // example, saved OFF gives None and skips it, while saved ALWAYS_ON leaves the lights
        // alone but still sets distance 150 and StableFit.
        if (lightSettings == LightShadows.Hard)
        {
            QualitySettings.shadowDistance = 150f;
            QualitySettings.shadowProjection = ShadowProjection.StableFit;
        }
    }
}
