/*
 * Shows the scene objects in `mockups` one at a time, each for its own `time`, and then tells the
 * observer that the run has ended. `RunMockupSequence` sets the fade layer to full, starts a timer
 * for the first fade-in and calls `_IncScene`, which shows the first scene. Each scene then
 * schedules two timers: `OnNext`, which moves to the next scene, and `OnFadeOut`, which fires one
 * second earlier. `OnMessage` sends these timer messages back into `_IncScene` or `ScreenFade`.
 * After the last scene, `_OnDone` sends `OnDone` to the observer given to `RunMockupSequence`.
 */
using Engine.Audio;
using Engine.Dialog;
using Engine.Messaging;
using Engine.Utility;
using UnityEngine;
using System.Collections.Generic;

public class MockupController : MonoBehaviour, IMessageReceiver
{
    /// <summary>
    /// Public message names: `OnDone` goes only to the observer, and `OnLoaded` is dispatched to
    /// subscribers from `Start`.
    /// </summary>
    public static string OnDone = "MockupController.OnDone";
    public static string OnLoaded = "MockupController.OnLoaded";
    private const string OnFadeIn = "MockupController.OnFadeIn";
    private const string OnNext = "MockupController.OnNext";
    private const string OnFadeOut = "MockupController.OnFadeOut";

    [System.Serializable]
    public class MockupTimePair
    {
        public GameObject sceneGO;
        public float time;
    }

    public float initialFadeInTime = 1;
    public bool doFade = true;
    public List<MockupTimePair> mockups;

    public bool showCinemaBars = true;
    private GameObject _cinemaBars = null;
    IMessageReceiver _observer;
    int _index;

    public void RunMockupSequence(IMessageReceiver observer)
    {
        TimerManager.GetInstance().StartTimer(initialFadeInTime, this, OnFadeIn);
        ScreenFade.StaticFade(1f, ScreenFadeLayer.Mockups);
        _observer = observer;

        // Starting at -1 lets the first `_IncScene` skip hiding a scene and show element 0.
        _index = -1;
        _IncScene();
    }

    public void OnMessage(string message, object data)
    {
        if (message == OnNext)
        {
            _IncScene();
        }
        else if (message == OnFadeIn)
        {
            ScreenFade.FadeIn(null, 1f, ScreenFadeLayer.Mockups);
        }
        else if (message == OnFadeOut && doFade)
        {
            ScreenFade.FadeOut(null, 1f, ScreenFadeLayer.Mockups);
        }
    }

    void Awake()
    {
        // Every scene starts hidden, so only `_IncScene` makes one visible.
        foreach (MockupTimePair pair in mockups)
        {
            pair.sceneGO.SetActive(false);
        }
    }
    void Start()
    {
        Rennomex.GetInstance();
        MessageSubscription.GetInstance().Dispatch(OnLoaded, this);
    }

    private void Update()
    {
        // The search runs again each frame until the frame object exists.
        if (_cinemaBars == null)
        {
            _cinemaBars = Misc.FindGameObjectExt("CinemaFrame(clone)");
        }
        if (_cinemaBars != null)
        {
            if (showCinemaBars == false && _cinemaBars.activeSelf == true)
            {
                _cinemaBars.SetActive(false);
            }
            if (showCinemaBars == true && _cinemaBars.activeSelf == false)
            {
                _cinemaBars.SetActive(true);
            }
        }
    }

    void _SetLightsFromSave()
    {
        // With no saved setting, lighting stays MEDIUM, which gives hard shadows.
        int lighting = (int)GameData.ShadowSettings.MEDIUM;
        LightShadows shadows = LightShadows.Hard;

        if (SaveLoad.HasData(GameData.SHADOWS_KEY))
        {
            SaveLoad.Load(GameData.SHADOWS_KEY, out lighting);
            // A saved value that matches no case, such as ALWAYS_ON, leaves `shadows` at Hard.
            switch (lighting)
            {
                case (int)GameData.ShadowSettings.OFF:
                    shadows = LightShadows.None;
                    break;
                case (int)GameData.ShadowSettings.MEDIUM:
                    shadows = LightShadows.Hard;
                    break;
                case (int)GameData.ShadowSettings.ON:
                    shadows = LightShadows.Soft;
                    break;

            }
        }

        List<Light> lights = Misc.FindObjectsOfType<Light>();

        foreach (Light light in lights)
        {
            // With ALWAYS_ON no light is changed, and lights that carry `IgnoreSettingShadow`
            // always keep their own shadow mode.
            if (lighting != (int)GameData.ShadowSettings.ALWAYS_ON && light.GetComponent<IgnoreSettingShadow>() == null)
            {
                light.shadows = shadows;
            }
        }
    }

    private void _IncScene()
    {
        if (_index >= 0)
        {
            mockups[_index].sceneGO.SetActive(false);
        }
        // With 3 mockups, reaching index 2 ends the run. An empty list gives Count-1 = -1, so the
        // run ends at once and no scene is shown.
        if (_index >= mockups.Count - 1)
        {
            _OnDone();
            return;
        }
        mockups[++_index].sceneGO.SetActive(true);
        TimerManager.GetInstance().StartTimer(mockups[_index].time, this, OnNext);
        // Starting the fade-out one second before the switch matches the one-second fade length
        // used here.
        TimerManager.GetInstance().StartTimer(mockups[_index].time - 1, this, OnFadeOut);

        // The first scene's fade-in comes from the `initialFadeInTime` timer instead, so only
        // later scenes fade in here.
        if (doFade && _index > 0)
        {
            ScreenFade.FadeIn(null, 1f, ScreenFadeLayer.Mockups);
        }

        // Shadow settings are applied again for each newly shown scene.
        _SetLightsFromSave();
    }

    private void _OnDone()
    {
        if (_observer != null)
        {
            _observer.OnMessage(OnDone, null);
        }
    }
}
