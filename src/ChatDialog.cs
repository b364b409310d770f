/*
 * Types chat text one character at a time into a label. ProcessChatDialog appends the event's text
 * to the label and reads back the processed text to see how much is shown. It splits the cut-off
 * remainder into pieces for the Observer (OnTruncatedText) and queues only the first piece. Update
 * then types queued characters whenever a delay counter reaches zero or below, and sends
 * OnDoneProcessingChat when the queue empties. The event's speed and speak attributes are applied
 * after queuing, unless the text is snapped, and SpeedUp raises the rate until ChatEnd.
 */
using UnityEngine;
using System.Collections.Generic;
using Engine.Dialog;
using Engine.Messaging;
using Engine.Utility;

public class ChatDialog : DialogBase, IMessageReceiver {
	public static string OnDoneProcessingChat = "ChatDialog.OnDoneProcessingChat";
	public static string OnCharacterSpeak = "ChatDialog.OnCharacterSpeak";
	public static string OnTruncatedText = "ChatDialog.OnTruncatedText";
	
	public UILabel label;

	/// <summary>
	/// Characters still to be typed; _NextCharacter moves them one at a time into the label.
	/// </summary>
	private string _cachedText;
	/// <summary>
	/// Countdown in character units: each typed character adds 1, and Update subtracts elapsed time
	/// multiplied by the rate.
	/// </summary>
	private float _characterDelay = 0;
	private bool _enableTypeWriting = true;
	private bool _isSpeedingUp = false;

	public float baseSpeed = 15.0f;
	private float _speedingUpSpeed = 20.0f;
	private float _speed = 1.0f;
	
	// Use this for initialization
	protected virtual void Awake () 
	{
		ClearChat();
	}
	
	protected virtual void Start()
	{
		
	}
	
	// Update is called once per frame
	protected virtual void Update () 
	{
		if (EnableTypeWriting && _cachedText.Length > 0)
		{
			// With baseSpeed 15 and _speed 1 this types 15 characters per second; while sped up it
			// is 20 * 15 = 300.
			_characterDelay -= Time.deltaTime * ((_isSpeedingUp ? _speedingUpSpeed : _speed) * baseSpeed);
			
			// A long frame can type several characters. For example, a delay of -2.5 types three
			// characters (-1.5, -0.5, 0.5) before the loop stops.
			while (_characterDelay <= 0)
			{
				if (!_NextCharacter())
				{
					_ChatDone();
					break;
				}
			}
		}
	}
	
	public virtual void ProcessChatDialog(CinematicEvent.EventData e)
	{
		_characterDelay = 0;
		_enableTypeWriting = true;
		
		if (e.attributes.ContainsKey(CinematicEvent.ChatAttributes.clear.ToString()))
		{
			ClearChat();
		}
		
		string dialogText = e.attributes[CinematicEvent.ChatAttributes.text.ToString()];
		_cachedText = dialogText;
		
		string oldText = label.text;
		// Appending to the existing text lets processedText show what fits after it; removing the
		// old length from the front leaves only the visible part of the new text.
		label.text += _cachedText;
		
		_cachedText = label.processedText;

		_cachedText = _cachedText.Remove(0,oldText.Length);
		int lastIndex = Mathf.Max(_cachedText.LastIndexOf(' '), _cachedText.LastIndexOf('\n'));
		
		if (lastIndex == (_cachedText.Length -1) && lastIndex != -1)
		{
			lastIndex = Mathf.Max(_cachedText.Remove(_cachedText.Length -1,1).LastIndexOf(' '), _cachedText.Remove(_cachedText.Length -1,1).LastIndexOf('\n'));
		}
		
		int preLastIndex = dialogText.LastIndexOf(' ');
		
		if (preLastIndex == (dialogText.Length -1) && preLastIndex != -1)
		{
			preLastIndex = dialogText.Remove(dialogText.Length -1,1).LastIndexOf(' ');
		}
		
		List<string> strings = new List<string>();
		
		int count = 0;
		// Repeats while the processed text and the remaining input differ in length, splitting off
		// a fitted piece on each pass; at most 9 pieces are split off.
		while(_cachedText.Length > 0 && 
			  dialogText.Length > 0 &&
			  _cachedText.Length != dialogText.Length)
		{
			// safe
			count++;
			if (count >= 10)
			{
				break;
			}
			
			int stoppingIndex = 0;
			// Walks backward through both strings from their last spaces, skipping spaces and
			// newlines and comparing characters. On a mismatch the split point in the input moves
			// to the previous space and the walk restarts, so stoppingIndex ends on a space in the
			// input.
			lastIndex = _cachedText.LastIndexOf(' ');
			if (lastIndex > 0)
			{
				int indexPre = dialogText.LastIndexOf(' ');
				if (indexPre == -1)
				{
					indexPre = dialogText.Length-1;
				}
				stoppingIndex = indexPre;
				int index = lastIndex;
				
				while (indexPre > 0)
				{
					while (_cachedText[index] == ' ' ||  _cachedText[index] == '\n')
					{
						index--;
					}
					while (dialogText[indexPre] == ' ' || dialogText[indexPre] == '\n')
					{
						indexPre--;
					}
					
					if(_cachedText[index] != dialogText[indexPre])
					{
						stoppingIndex = dialogText.Remove(stoppingIndex-1).LastIndexOf(' ');
						index = lastIndex;
						indexPre = stoppingIndex;
					}
					else
					{
						index--;
						indexPre--;
					}
				}
			}
			_cachedText = _cachedText.Substring(0, stoppingIndex);
			string newString = string.Empty;
			
			// stoppingIndex 0 means no split point was found, so the whole remaining input carries
			// on to the next pass.
			if (stoppingIndex == 0)
			{
				newString = dialogText;
			}
			else
			{
				newString = dialogText.Substring(stoppingIndex+1);
			}
			strings.Add(_cachedText);
			
			dialogText = newString;
			_cachedText = dialogText;
			
			label.text = _cachedText;
			
			_cachedText = label.processedText;
			
			// An empty result becomes a single space, which later makes the piece snap instead of
			// being typed.
			if (_cachedText == string.Empty)
			{
				_cachedText = " ";
			}
			
			
			lastIndex = Mathf.Max(_cachedText.LastIndexOf(' '), _cachedText.LastIndexOf('\n'));
			
			
			if (lastIndex == (_cachedText.Length -1) && lastIndex != -1)
			{
				lastIndex = _cachedText.Remove(_cachedText.Length -1,1).LastIndexOf(' ');
			}
			else if (lastIndex == -1)
			{
				lastIndex = _cachedText.Length - 1;
			}
			
			preLastIndex = dialogText.LastIndexOf(' ');
			
			if (preLastIndex == (dialogText.Length -1) && preLastIndex != -1)
			{
				preLastIndex = dialogText.Remove(dialogText.Length -1,1).LastIndexOf(' ');
			}
			else if (preLastIndex == -1)
			{
				preLastIndex = dialogText.Length - 1;
			}
			
		}
		
		// The leftover input becomes the last piece; with no split, the fitted text is the only
		// piece.
		if (strings.Count > 0)
		{
			strings.Add(dialogText);
		}
		else
		{
			strings.Add(_cachedText);
		}
		
		if (strings.Count > 1)
		{
			Observer.OnMessage(OnTruncatedText, strings);
		}
		
		_cachedText = strings[0];
		// Puts back the label text from before this call, since the fitting passes overwrote it.
		label.text = oldText; 
		
		// A blank piece or the snap_text attribute shows the piece at once and reports done
		// without typing.
		if (_cachedText == " " || e.attributes.ContainsKey(CinematicEvent.ChatAttributes.snap_text.ToString()))
		{
			label.text += _cachedText;
			_cachedText = string.Empty;
			_ChatDone();
		}
		else
		{
			_ProcessData(e);
		}
	}
	
	public virtual void OnMessage(string message, object data)
	{
		
	}
	
	public virtual void ClearChat()
	{
		_characterDelay = 0;
		
		// Clears both the shown text and the queued text, so Update has nothing left to type.
		label.text = string.Empty;
		_cachedText = string.Empty;
	}
	
	
	public virtual void ChatEnd()
	{
		_isSpeedingUp = false;
	}
	
	public void SpeedUp(bool flag = true)
	{
		_isSpeedingUp = flag;
	}
	
	public bool EnableTypeWriting
	{
		get
		{
			return _enableTypeWriting;
		}
		set
		{
			_enableTypeWriting = value;
			// Typing the last character here finishes the chat, as it would in Update.
			if(_enableTypeWriting && _cachedText.Length > 0 && !_NextCharacter())
			{
				_ChatDone();
			}
		}
    }
	
	protected virtual void _ChatDone()
	{
		if (Observer != null)
		{
			Observer.OnMessage(OnDoneProcessingChat, this);
		}
	}
	
	#region Tag parsing
	protected virtual void _ProcessData(CinematicEvent.EventData data)
	{
		foreach(KeyValuePair<string, string> curAttr in data.attributes)
		{	
			if (curAttr.Key == CinematicEvent.ChatAttributes.speed.ToString())
			{
				// While sped up, a speed attribute is dropped rather than stored, so _speed keeps
				// its earlier value after ChatEnd.
				if (!_isSpeedingUp)
				{
					float speed = 0;
					if (float.TryParse(curAttr.Value, out speed))
					{
						_ChangeSpeed(speed);
					}
					else
					{
						Debug.LogError("Could not parse speed number: " + curAttr.Value + " - Use 'speed'");
					}
				}
			}
			else if (curAttr.Key == CinematicEvent.ChatAttributes.speak.ToString())
			{
				_Speak(curAttr.Value);
			}
		}
	}
	
	
	
	public enum ChatDataAnimationEventType
	{
		once,
		loop,
		wait_til_done
	};
	
	#endregion
	
	#region Type Writer
	private bool _NextCharacter()
	{
		// Returns whether characters remain after this one. On an empty queue it types nothing and
		// returns false.
		if (_cachedText.Length > 0)
		{
			label.text += _cachedText[0];
			_cachedText = _cachedText.Remove(0,1);
			_characterDelay += 1;
		}
		
		return _cachedText.Length > 0;
	}
	#endregion
	
	#region Modifications
	private void _ChangeSpeed(float speed)
	{
		_speed = speed;
	}
	
	private void _Speak(string characterName)
	{
		Observer.OnMessage(OnCharacterSpeak, characterName);
	}
	#endregion
}
