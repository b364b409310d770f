/*
 * Runs the game-over screen. On entry it removes any checkpoint and new-high-score dialogs, opens
 * the game-over selection menu, fades in, switches off the game's cameras and loops the game-over
 * clip. When the player picks an option, the menu closes and a one-second timer delays the report,
 * so the observer gets OnGameoverResponse with a bool only after that pause. Exit undoes the entry
 * work and reactivates exactly the cameras that were switched off.
 */
using UnityEngine;
using Engine.Messaging;
using Engine.Audio;
using Engine.StateMachine;
using Engine.Dialog;
using Engine.Utility;
using System.Collections.Generic;

public class GameoverState : State
{
    public static string OnGameoverResponse = "GameoverState.OnGameoverResponse" + YesNoDialog.OnResponse;
    private static string OnWaitDone = "GameoverState.OnWaitDone";

    private SelectionMenu _gameoverDialog = null;
    /// <summary>
    /// True only when the chosen option index was 1; kept across the one-second wait so the delayed
    /// message can send it.
    /// </summary>
    private bool _selectedOption = false;
    private AudioListener _audioListener = null;
    
    private bool _isChallengeMode = false;
    
    /// <summary>
    /// Cameras this state deactivated. The list is rebuilt on each Enter and emptied on Exit, so a
    /// later exit doesn't reactivate stale entries.
    /// </summary>
    private List<GameObject> _disabledGOs = new List<GameObject>();

    public GameoverState(IMessageReceiver observer, bool isChallenge) : base(observer)
    {
        _isChallengeMode = isChallenge;
    }

    public override void Enter()
    {
        base.Enter();

        var dialogs = DialogManager.GetInstance().GetDialogsById((int)Rennomex.CommonDialogs.Checkpoint);
        foreach (var dialog in dialogs)
        {
            DialogManager.GetInstance().DestroyDialog(dialog);
        }

        dialogs = DialogManager.GetInstance().GetDialogsById((int)Rennomex.CommonDialogs.NewHighScore);
        foreach (var dialog in dialogs)
        {
            DialogManager.GetInstance().DestroyDialog(dialog);
        }

        _gameoverDialog = DialogManager.GetInstance().OpenDialog((int)Rennomex.CommonDialogs.Gameover, this) as SelectionMenu;
        if (_isChallengeMode)
        {
            _gameoverDialog.labelList[0].text = "TRY AGAIN";
        }

        ScreenFade.FadeIn(null, 1f, 99);
        _TemporarilyDisableGame();

        AudioManager.GetInstance().PlayClip("gameover", true);
    }

    public override void Exit()
    {
        base.Exit();

        Object.Destroy(_audioListener);
        _ReEnableGame();
        _gameoverDialog.Close();

        AudioManager.GetInstance().StopAudio("gameover");
    }

    public override void OnMessage(string message, object data)
    {
        base.OnMessage(message, data);

        if (message == SelectionMenu.OnSelectOption)
        {
            // Option index 1 maps to true, and every other index maps to false.
            _selectedOption = (int)data == 1;

            _gameoverDialog.Close();

            // The observer isn't told yet; the timer sends OnWaitDone back to this state after one
            // second, and the branch below forwards the choice.
            TimerManager.GetInstance().StartTimer(
                1f,
                this,
                OnWaitDone);
        }
        else if (message == OnWaitDone)
        {
            _observer.OnMessage(OnGameoverResponse, _selectedOption);
        }
    }

    private void _TemporarilyDisableGame()
    {
        _disabledGOs = new List<GameObject>();

        Camera[] cameras = Object.FindObjectsOfType<Camera>();
        foreach (var cam in cameras)
        {
            // Only active cameras that sit under no fade, dialog, touch-controller or audio root
            // are turned off, so the overlay UI and the game-over menu stay visible. Cameras that
            // were already inactive aren't recorded, so re-enabling leaves them off.
            if (cam.gameObject.activeSelf &&
                NGUITools.FindInParents<ScreenFade>(cam.gameObject) == null &&
                NGUITools.FindInParents<DialogManager>(cam.gameObject) == null &&
                NGUITools.FindInParents<TouchControllerExample>(cam.gameObject) == null &&
                NGUITools.FindInParents<AudioManager>(cam.gameObject) == null)
            {
                _disabledGOs.Add(cam.gameObject);
                cam.gameObject.SetActive(false);
            }
        }
    }

    private void _ReEnableGame()
    {
        foreach (var go in _disabledGOs)
        {
            go.SetActive(true);
        }

        _disabledGOs.Clear();
    }
}
