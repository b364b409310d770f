/*
 * Shows the character-select dialog over a blanked screen and hands control back once a character
 * is chosen. Enter closes grow and cinema-frame dialogs, fades to full, deactivates the scene
 * cameras and opens the dialog seeded with the current character index. The dialog's
 * OnPlayerSelected reply applies the choice, reactivates those cameras, fades in and tells the
 * observer the game starts.
 */
using UnityEngine;
using System.Collections.Generic;
using Engine.Audio;
using Engine.Dialog;
using Engine.Messaging;
using Engine.StateMachine;
using Engine.Utility;

public class CharacterSelectState : State
{
	// constructor
	public CharacterSelectState(IMessageReceiver observer, Player player) : base(observer)
	{
		this._player = player;
		// The player object is hidden from construction on.
		this._player.gameObject.SetActive(false);
	}
	
	// enter
	public override void Enter()
	{
		base.Enter();
		
		Singleton<Rennomex>.GetInstance().SubtractVerticalControllerEnabler();
		
		this._ShowCharacterSelect();
	}
	
	// exit
	public override void Exit()
	{
		base.Exit();
	}
	
	// response to messages
	public override void OnMessage(string message, object data)
	{
		base.OnMessage(message, data);
		
		if (message == CharacterSelect.OnPlayerSelected)
		{
			// The selection payload is cast to an int character index.
			this._OnPlayerSelected((int)data);
		}
	}
	
	// show the character select window
	private void _ShowCharacterSelect()
	{
		// close other dialog boxes
		foreach (DialogBase dialog in Singleton<DialogManager>.GetInstance().GetDialogsById((int)Rennomex.CommonDialogs.GrowDialog))
		{
			Singleton<DialogManager>.GetInstance().DestroyDialog(dialog);
		}
		foreach (DialogBase dialog in Singleton<DialogManager>.GetInstance().GetDialogsById((int)Rennomex.CommonDialogs.CinemaFrame))
		{
			Singleton<DialogManager>.GetInstance().DestroyDialog(dialog);
		}
		
		ScreenFade.StaticFade(0, 99);
		
		this._TemporarilyDisableGame();
		this._characterSelect = Singleton<DialogManager>.GetInstance().OpenDialog((int)Rennomex.CommonDialogs.CharacterSelect, this) as CharacterSelect;
		this._characterSelect.Initialize(this, this._player.GetCurrentCharacterIndex());
	}
	
	// disable game while transiting
	private void _TemporarilyDisableGame()
	{
		// A fresh list holds only the cameras this call deactivates, so _ReEnableGame restores
		// exactly those.
		this._disabledGOs = new List<GameObject>();
		Camera[] cameras = GameObject.FindObjectsOfType<Camera>();
		foreach (Camera camera in cameras)
		{
			// Cameras under a screen fade, dialog manager or touch controller, or named with
			// "Touch", stay active.
			if (camera.gameObject.activeSelf && 
				NGUITools.FindInParents<ScreenFade>(camera.gameObject) == null &&
				NGUITools.FindInParents<DialogManager>(camera.gameObject) == null &&
				NGUITools.FindInParents<TouchControllerExample>(camera.gameObject) == null &&
				!camera.name.Contains("Touch"))
			{
				this._disabledGOs.Add(camera.gameObject);
				camera.gameObject.SetActive(false);
			}
		}
	}
	
	// start game handler
	private void _ReEnableGame()
	{
		foreach (GameObject go in this._disabledGOs)
		{
			go.SetActive(true);
		}
		this._disabledGOs.Clear();
	}
	
	// player has been selected
	private void _OnPlayerSelected(int player)
	{
		this._player.ChangeCharacter(player);
		
		// The screen is snapped opaque before the dialog closes and cameras return, then faded in
		// over one second.
		ScreenFade.StaticFade(1, 99);
		this._characterSelect.Close();
		this._ReEnableGame();
		
		ScreenFade.FadeIn(null, 1, 99);
		Singleton<AudioManager>.GetInstance().FadeIn(AudioId.AMBIENCE, 1f);
		
		this._observer.OnMessage(GameState.OnGameStart, null);
	}
	
	CharacterSelect _characterSelect = null;
	Player _player = null;
	List<GameObject> _disabledGOs = new List<GameObject>();
}
