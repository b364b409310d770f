/*
 * Two-choice dialog where index 0 is yes and 1 is no. Each frame the chosen joypad axis moves the
 * choice, which is shown either by moving the selector's UIAnchor to the matching anchor point or
 * by tweening the option's colour. The jump button reports the choice to the Observer.
 */
using UnityEngine;

using Rewired;
using Engine.Utility;
using Engine.Messaging;

namespace Engine.Dialog {
	public class YesNoDialog : DialogBase, IMessageReceiver {
		public static string OnResponse = "YesNoDialog.OnResponse";
		
		public GameObject yes;
		public GameObject no;
		public GameObject selector;
		public bool isHorizontal = true;
		/// <summary>
		/// When a selector is set, this needs one offset per option, indexed by the selection (0
		/// and 1).
		/// </summary>
		public Vector2[] anchorPoints;
		public bool closeOnSelection = true;
		public string prependMessage;
		
		private int _currentSelection;
		private Rewired.Player _input;
		private bool _moveEnabled = true;
		
		public void OnMessage(string message, object data) {}
		
		// Use this for initialization
		void Start () {
			GameObject[] objects = new GameObject[] {yes, no};
			
			_input = ReInput.players.GetPlayer(0);
			
			_currentSelection = 0;
			// if we have a selector then set position
			// otherwise set the tint to red
			if(selector != null) {
				selector.GetComponent<UIAnchor>().relativeOffset = anchorPoints[_currentSelection];
			}
			else {
				objects[_currentSelection].GetComponentInChildren<TweenColor>().Play(true);
			}
		}
		
		// Update is called once per frame
		void Update () {
			GameObject[] objects = new GameObject[] {yes, no};
			
			float v = isHorizontal ? Rennomex.GetInstance().JoypadHorizontal : Rennomex.GetInstance().JoypadVertical;
			bool jump = Rennomex.GetInstance().JumpButtonDown;
			
			// Movement is edge-triggered: one step per push, and the axis must read exactly 0
			// before the next step.
			if(_moveEnabled) {
				if(v != 0) {
					_moveEnabled = false;
					
					v /= Mathf.Abs(v);
					int prevSelection = _currentSelection;
					// v is now ±1, and the modulo wraps, e.g. (0 - 1 + 2) % 2 = 1, so with two
					// options either direction toggles.
					_currentSelection = (_currentSelection + (int)v + objects.Length) % objects.Length;

					if(selector != null) {
						selector.GetComponent<UIAnchor>().relativeOffset = anchorPoints[_currentSelection];
					}
					else {
						objects[prevSelection].GetComponentInChildren<TweenColor>().Play(false);
						objects[_currentSelection].GetComponentInChildren<TweenColor>().Play(true);
					}
				}
			}
			else {
				if(v == 0)
					_moveEnabled = true;
			}
			
			if(jump) {
				if(Observer != null)
					Observer.OnMessage(prependMessage + OnResponse, _currentSelection == 0 ? true : false);
				
				if(closeOnSelection) {
					Close();
				}
			}
		}
	}
}
