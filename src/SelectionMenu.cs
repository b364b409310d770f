using UnityEngine;
using System.Collections.Generic;
using Engine.Utility;
using Engine.Audio;
using Engine.Dialog;
using Engine;

/// <summary>
/// Menu driven by the vertical stick, or by touch on labels; reports highlight and select through
/// the Observer.
/// </summary>
public class SelectionMenu : DialogBase {
	public int cancelOption = -1;
	public UILabel title;
	public Color selectColor = Color.white;
	public Color unselectColor = Color.white;
	public List<UILabel> labelList;
	public List<Transform> anchorPoints;
	public Transform selection;
	public bool canLoopSelection = false;
	public string selectButton;
	public string cancelButton;
	public string moveSound;
	public string selectSound;
	public bool closeOnSelection;
	public bool useColors = false;
	public bool allowTouch = true;
	private int _currSelection = 0;
	private bool _canMove = true;
	private List<TouchButton> _touchButtons = new List<TouchButton>();
	
	public static string OnSelectOption = "SelectionMenu.OnSelectOption";
	public static string OnHighlightOption = "SelectionMenu.OnHighlightOption";
	
	void Start() {
		// Runs before touch setup, so the selector is parented to the anchor for the starting
		// index before any input.
		HighlightOption(_currSelection);
		
		if(allowTouch) {
            // Keeps _touchButtons index-aligned with labelList by adding null for blank labels, so
            // touch index i matches option i.
            foreach(UILabel label in labelList) {
                if(label != null && label.text != string.Empty) {
                    BoxCollider collider = label.gameObject.AddComponent<BoxCollider>();
                    collider.size = new Vector3(label.printedSize.x, label.printedSize.y, 1f);
                    // Offsets the collider from the label pivot by half its printed size so it
                    // covers the text; with pivot offset zero the centre is (w/2, -h/2).
                    collider.center = ((Vector2)collider.size).ToVector3().MultiplyVector3Components((new Vector2(0.5f, -0.5f) + label.pivotOffset).ToVector3());
                    
                    TouchButton button = label.gameObject.AddComponent<TouchButton>();
                    _touchButtons.Add(button);
                } else
                    _touchButtons.Add(null);
            }
        }
	}
	
	void Update() {
		float v = Rennomex.GetInstance().JoypadVertical;
		
		if(_canMove) {
			// first check for cursor up or down
			if(Mathf.Abs(v) >= 0.2f) {
				// Up on the stick (v > 0) gives dir -1, which moves toward a lower index, the top
				// of the list.
				int dir = -(int)(v / Mathf.Abs(v));
				int startSelection = _currSelection;
				bool wasWrapped = false;
				
				// this do while loop will stop when we have selected a valid item (non-blank strings)
				int numchecks = 0;
				do {
					// Caps the search at one step per label, so a menu whose labels are all blank
					// ends instead of looping forever.
					if(++numchecks > labelList.Count) {
						Debug.LogError("SelectionMenu: Safe exit while searching for non-empty text.");
						_currSelection = startSelection;
						break;
					}
					
					// move in the direction the player decided
					if(canLoopSelection) {
						// Adding Count before the modulo keeps the index non-negative: with 3
						// anchors, 0 + 3 - 1 = 2.
						_currSelection = (_currSelection + anchorPoints.Count + dir) % anchorPoints.Count;
					}
					else {
						// Without looping, the index stops at either end; a blank label at an end
						// is re-checked until the cap is reached, and the selection then goes back.
						_currSelection = Mathf.Clamp(_currSelection + dir, 0, anchorPoints.Count - 1);
					}

					if(canLoopSelection && _currSelection < startSelection) { wasWrapped = true; }
				}
				while(labelList[_currSelection] == null || labelList[_currSelection].text == string.Empty);

				HighlightOption(_currSelection);
				// Requires the stick to return near centre before the next step, so one push moves
				// one item.
				_canMove = false;
				
				if(moveSound != string.Empty)
					AudioManager.GetInstance().PlayClip(moveSound);
				
			} else if(allowTouch) {
				for(int i = 0; i < _touchButtons.Count; ++i) {
					if(_touchButtons[i] != null && _touchButtons[i].isJustPressed) {
						// A first tap only highlights a label; a second tap on the same label
						// selects it.
						if(CurrentSelection == i)
							SelectOption(i);
						else {
							if(moveSound != string.Empty)
								AudioManager.GetInstance().PlayClip(moveSound);
							HighlightOption(i);
						}
					}
				}
			}
		}
		else {
			// Sits on the same 0.2 threshold as the move check, so a value of exactly 0.2 both
			// moves and re-arms.
			if(Mathf.Abs(v) <= 0.2f)
				_canMove = true;
		}
		
		// "Accept" button code stuff and thingy
		if(Rennomex.GetInstance().JumpButtonDown) {
			_OnSelect();
		}
		else if(cancelButton != string.Empty && Rennomex.GetInstance().StartButtonDown && cancelOption >= 0) {
            // Cancel jumps straight to cancelOption and selects it; a negative cancelOption turns
            // cancel off.
            _currSelection = cancelOption;
			_OnSelect();
		}
	}

	void OnEnable() {
		// Paired with the call in OnDisable; each enable must be matched by one disable.
		Rennomex.GetInstance().AddVerticalControllerEnabler();
	}

	void OnDisable() {
		Rennomex.GetInstance().SubtractVerticalControllerEnabler();
	}
	
	public void SetLabelAsSelected(int option) {
		if(useColors) {
			foreach(UILabel label in labelList)
				if(label != null)
					label.color = unselectColor;
	
			// Needs a non-null label at option; null entries elsewhere are skipped above.
			labelList[option].color = selectColor;
		}
	}
	
	public void SetTitle(string titleText) {
		if(title != null)
			title.text = titleText;
	}

	/// <summary>
	/// A null array leaves the labels as they are; extra labels are blanked, and extra strings past
	/// the label count are dropped.
	/// </summary>
	public void SetLabels(string[] labels) {
		if(labels != null) {
			// clear out label texts
			foreach(UILabel label in labelList) { if(label != null) { label.text = string.Empty; } }
			
			// set the label texts
			for(int i = 0; i < labelList.Count; ++i) {
				if(i >= labels.Length) { break; }
				if(labelList[i] != null) { labelList[i].text = labels[i]; }
			}
		}
	}

	/// <summary>
	/// Highlights the given option and "selects" it
	/// </summary>
	/// <param name="option">The option number to select</param>
	public void HighlightOption(int option) {
		_currSelection = option;
		// Parents the selector to the anchor and puts it one unit back along z, so it follows the
		// anchor.
		selection.parent = anchorPoints[option].transform;
		selection.localPosition = Vector3.back;

		if(Observer != null)
			Observer.OnMessage(OnHighlightOption, _currSelection);
	}

	/// <summary>
	/// Triggers the on selection callback
	/// </summary>
	/// <param name="option">The option being currently selected</param>
	public void SelectOption(int option) {
		// Goes through the property, so the option is highlighted and an OnHighlightOption is sent
		// before the select message.
		CurrentSelection = option;
		_OnSelect();
	}
	
	/// <summary>
	/// Gets or sets the current selection.
	/// </summary>
	/// <value>The current selection.</value>
	public int CurrentSelection {
		get { return _currSelection; }
		set {
			_currSelection = value;
			HighlightOption(_currSelection);
		}
	}
	
	#region Private Methods
	
	/// <summary>
	/// Colours the chosen label, then plays the sound, notifies the Observer, and only then closes
	/// if asked.
	/// </summary>
	private void _OnSelect() {
		SetLabelAsSelected(_currSelection);
		if(selectSound != string.Empty)
			AudioManager.GetInstance().PlayClip(selectSound);

		if(Observer != null)
			Observer.OnMessage(OnSelectOption, _currSelection);	
		
		if(closeOnSelection) {
			Close();
		}
	}
	
	#endregion
}
