/*
 * Plays one cinematic event as a state. Enter starts the event from its key and raw text, opens
 * the cinema frame dialog and disables input on every SimpleCharacterInput2 found. While not done
 * and input is allowed, the jump button advances the event and start skips all of it. Event
 * messages drive speaking actors, the skip tip and the skip-once rule; OnDone packs the event and
 * skip flag into the data object for the observer, and unmatched messages pass through to it. Exit
 * restores controllers and closes dialogs, animated or destroyed per the constructor flag.
 */
using System.Collections.Generic;
using UnityEngine;
using Engine.Dialog;
using Engine.Messaging;
using Engine.StateMachine;
using Engine.Audio;
using Engine.Utility;

public class CinemaState : State
{
	// constructors
	public CinemaState(IMessageReceiver observer, ITextReplaceMapper mapper, string chatKey, string rawText, bool animateCloseDialogs = true, bool allowInput = true, CinemaStateData data = null, bool fadeOutOnSkipEntireEvent = true) : base(observer)
	{
		this._mapper = mapper;
		this._chatKey = chatKey;
		this._rawText = rawText;
		this._animateCloseDialogs = animateCloseDialogs;
		this._allowInput = allowInput;
		this._data = data;
		this._fadeOutOnSkipEntireEvent = fadeOutOnSkipEntireEvent;
		
		// A default data object lets OnDone always fill in the result fields.
		if (this._data == null)
		{
			this._data = new CinemaStateData();
		}
	}
	
	// enter the state
	public override void Enter()
	{
		base.Enter();
		
		//process cinema event
		this._event = CinematicEvent.PlayCinematicEvent(this, this._chatKey, this._rawText, this._mapper);
		this._cinemaFrame = Singleton<DialogManager>.GetInstance().OpenDialog((int)Rennomex.CommonDialogs.CinemaFrame, this);
		
		SimpleCharacterInput2[] controllerList = GameObject.FindObjectsOfType<SimpleCharacterInput2>();
		this._controllers.AddRange(controllerList);
		this._EnableControllers(false);
	}
	
	// process the state
	public override void Process()
	{
		base.Process();
		
		if (!this._isDone)
		{
			// Input is ignored when no event was created.
			if (this._allowInput && this._event != null)
			{
				// jump advances to the next event, start skips the entire event
				if (Singleton<Rennomex>.GetInstance().JumpButtonDown)
					this._NextEvent();
				
				if (Singleton<Rennomex>.GetInstance().StartButtonDown)
					this._event.SkipEntireEvent(this._fadeOutOnSkipEntireEvent);
			}
		}
	}
	
	//exit the state
	public override void Exit()
	{
		base.Exit();
		
		// Controllers come back with input zeroed and any jump cancelled.
		this._EnableControllers(true);
		if (this._event != null)
		{
			this._event.CloseDialogs(this._animateCloseDialogs);
		}
		Singleton<DialogManager>.GetInstance().CloseDialog((int)Rennomex.CommonDialogs.SkipTip);
		
		// An animated close goes through the dialog id; otherwise the stored frame instance is
		// destroyed at once.
		if (this._animateCloseDialogs)
		{
			Singleton<DialogManager>.GetInstance().CloseDialog((int)Rennomex.CommonDialogs.CinemaFrame);
		}
		else
		{
			Singleton<DialogManager>.GetInstance().DestroyDialog(this._cinemaFrame);
		}		
	}
	
	// message response
	public override void OnMessage(string message, object data)
	{
		base.OnMessage(message, data);
		
		if (message == ChatDialog.OnCharacterSpeak)
		{
			this._OnCharacterSpeak(data as string);			
		}
		else if (message == ChatDialog.OnDoneProcessingChat)
		{
		}
		else if (message == CinematicEvent.OnDone)
		{
			// Setting _isDone stops Process from reading buttons; the payload must be a
			// CinemaStateData to supply the skip flag.
			this._isDone = true;
			this._data.cinematicEvent = this._event;
			this._data.skippedEntireEvent = ((CinemaStateData)data).skippedEntireEvent;
			// If this scene object exists, it is hidden and its sprite flip reset.
			GameObject flyingDelilah = Misc.FindGameObjectExt("Cutscenes/Boss intro/Flying Delilah");
			if (flyingDelilah != null)
			{
				flyingDelilah.SetActive(false);
				flyingDelilah.GetComponent<UISprite>().flip = UIBasicSprite.Flip.Nothing;
			}
			
			this._observer.OnMessage(message, this._data);
		}
		else if (message == CinematicEvent.OnChatEnd)
		{
		}
		else if (message == CinematicEvent.OnProcessEvent)
		{
			// The observer sees each event before the local tags below are handled.
			this._observer.OnMessage(message, data);
			this._ProcessCinematicEvent(data as CinematicEvent.EventData);
		}
		else if (message == CinematicEvent.OnNextAfterEndText)
		{
			// Stops the current speaker's speaking animation after the last text line.
			if (this._characterSpeaking != null)
			{
				this._characterSpeaking.GetComponent<Actor>().OnSpeak(false);
			}
		}
		else if (message == CinemaState.OnCloseSkipTip)
		{
			Singleton<DialogManager>.GetInstance().CloseDialog((int)Rennomex.CommonDialogs.SkipTip);
		}
		else
		{
			this._observer.OnMessage(message, data);
		}
	}
	
	private void _NextEvent()
	{
		if (this._event != null)
		{
			this._event.Next();
		}
	}
	
	/// <summary>
	/// These members forward to _event, so they need Enter to have run first.
	/// </summary>
	public bool CanSkipEntireEvent
	{
		get { return this._event.CanSkipEntireEvent; }
		set { this._event.CanSkipEntireEvent = value; }
	}
	
	public void SkipEntireEvent(bool fadeOut = false)
	{
		this._event.SkipEntireEvent(fadeOut);
	}
	public void ReadyForNextEvent()
	{
		this._event.ReadyForNextEvent();
	}
	
	public void CloseOpennedDialogs(bool flag = false)
	{
		this._event.CloseDialogs(flag);
	}
		
	// process cinematic event
	private void _ProcessCinematicEvent(CinematicEvent.EventData eventData)
	{
		if (eventData.tag == "close_cinema_dialog")
		{
			Singleton<DialogManager>.GetInstance().CloseDialog((int)Rennomex.CommonDialogs.CinemaFrame);
			this._event.ReadyForNextEvent();
		}
		else if (eventData.tag == "skip_tip")
		{
			if (this._event.CanSkipEntireEvent)
			{
				DialogBase dialog = Singleton<DialogManager>.GetInstance().OpenDialog((int)Rennomex.CommonDialogs.SkipTip, this);
				dialog.transform.localPosition = Vector3.back * 20f;
				
				// Uses the first UILabel found; on mobile "ESC/START" is shortened to "START". The
				// tip closes after 8 seconds through OnCloseSkipTip.
				UILabel label = Misc.GetComponentsInChildrenRecursive<UILabel>(dialog.gameObject)[0];
				if (Misc.IsMobile)
				{
					label.text = label.text.Replace("ESC/START", "START");
				}
				
				FlashingSprite flashingSprite = label.gameObject.AddComponent<FlashingSprite>();
				flashingSprite.fps = 1f;
				label.Visible = false;

				Singleton<TimerManager>.GetInstance().StartTimer(8, this, CinemaState.OnCloseSkipTip);
			}
			
			this._event.ReadyForNextEvent();
		}
		else if (eventData.tag == "safe_skip")
		{
			// On the first play skipping is disabled and a flag saved under the event name; any
			// later play allows skipping.
			bool wasPlayedBefore = SaveLoad.HasData(this._event.name);
			
			if (wasPlayedBefore)
			{
				this._event.CanSkipEntireEvent = true;
			}
			else
			{
				this._event.CanSkipEntireEvent = false;
				SaveLoad.Save(this._event.name, true);
			}
			this._event.ReadyForNextEvent();
		}
	}
	
	// speak handler
	private void _OnCharacterSpeak(string characterName)
	{
		this._characterName = characterName;
		
		// The previous speaker stops only when a different name now speaks.
		if (this._characterSpeaking != null && this._characterName != this._characterSpeaking.name)
		{
			this._characterSpeaking.GetComponent<Actor>().OnSpeak(false);
		}
		
		this._characterSpeaking = this._FindCharacter(characterName);
		// When the named object has no Actor, the first Actor among its children speaks instead;
		// with none there either, no one speaks.
		if (this._characterSpeaking != null && this._characterSpeaking.GetComponent<Actor>() == null)
		{
			Actor actor = this._characterSpeaking.GetComponentInChildren<Actor>();
			if (actor != null)
			{
				this._characterSpeaking = actor.gameObject;
			}
			else
			{
				this._characterSpeaking = null;
			}
		}
		
		this._Speak();
	}
	
	// speak
	private void _Speak()
	{
		if (this._characterSpeaking != null)
		{
			this._characterSpeaking.GetComponent<Actor>().OnSpeak(true);
		}
	}
	
	// find a character speaking
	private GameObject _FindCharacter(string characterName)
	{
		// Returns the lookup result, or null when nothing matches the name.
		GameObject go = Misc.FindGameObjectExt(characterName);

		if (go != null)
		{
			return go;
		}
		
		return null;
	}
	
	// flag to enable/disable player input
	private void _EnableControllers(bool flag = true)
	{
		foreach (SimpleCharacterInput2 controller in this._controllers)
		{
			controller.EnableInput = flag;
			controller.SetInput(Vector2.zero);
			controller.CancelJump();
		}
	}

	/// <summary>
	/// Result passed to the observer with OnDone: whether the whole event was skipped, the event
	/// itself and a spawn flag.
	/// </summary>
	public class CinemaStateData
	{
		// constructor
		public CinemaStateData()
		{
		}
		
		// constructor
		public CinemaStateData(bool skipped, bool spawn)
		{ 
			this.spawnPlayer = spawn;
			this.skippedEntireEvent = skipped;
		}
		
		public bool skippedEntireEvent = false;
		public bool spawnPlayer = false;
		public CinematicEvent cinematicEvent;
	}
	
	DialogBase _cinemaFrame = null;
	
	const string OnCloseSkipTip = "CinemaState.OnCloseSkipTip";
	
	CinematicEvent _event = null;
	ITextReplaceMapper _mapper = null;
	string _chatKey = null;
	string _rawText = null;
	Rewired.Player _input = null;
	CinemaStateData _data = null;
	GameObject _characterSpeaking = null;
	string _characterName = null;
	bool _isDone = false;
	bool _animateCloseDialogs = true;
	bool _allowInput = true;
	bool _fadeOutOnSkipEntireEvent = true;
	List<SimpleCharacterInput2> _controllers = new List<SimpleCharacterInput2>();
}
