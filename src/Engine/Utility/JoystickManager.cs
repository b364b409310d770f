/*
 * Maintains one Rewired joystick controller map for player 0 and lets callers rebind its actions.
 * Awake collects the actions of the first user-assignable map category, records the connected
 * joysticks, and fetches or builds a default map. _actionElementMap mirrors the map's entries and
 * is rebuilt after each change. ReassignButtonAndWaitForInput pushes a PollForInputState onto a
 * state machine that Update processes every frame. Once a joystick element is pressed, the state
 * reports OnReassigned or OnAssignmentConflict back to OnMessage, which pops it and re-dispatches
 * the result. Connect and disconnect events update the joystick dictionary and are broadcast too.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Engine.Messaging;
using Rewired;
using Engine.StateMachine;

namespace Engine.Utility
{
	public class JoystickManager : Singleton<JoystickManager>, IMessageReceiver
	{
		/// <summary>
		/// Snapshot of one joystick kept in _joystickControllers; type holds the Rewired controller
		/// type cast to an int.
		/// </summary>
		public class JoystickData
		{
			public Rewired.Joystick rewiredJoystick;
			
			public int id;
			public int type;
			public string name;
		}
		
		/// <summary>
		/// Outcome of one rebind poll, sent with OnReassigned or OnAssignmentConflict; pollState
		/// lets OnMessage pop the exact state that produced it.
		/// </summary>
		public class ReassignmentResult
		{
			public bool success;
			public Rewired.ActionElementMap map;
			public Rewired.ElementAssignmentConflictInfo conflict;
			
			public string oldButton;
			public string newButton;
			
			public Rewired.InputAction action;
			
			public UnityEngine.KeyCode keyboardKey;
			public int elementIdentifierId;
			public Rewired.ControllerElementType type;
			public Rewired.AxisRange axisRange;
			public Rewired.Pole pole;
			public JoystickManager.PollForInputState pollState;
		}
		
		/// <summary>
		/// The element maps already bound to one action, split by kind so that a poll can pick
		/// which one to replace: the axis map, or the button map on the positive or negative pole.
		/// </summary>
		public class PollStateReplaceButtonInfo
		{
			public Rewired.ActionElementMap fullAxis = null;
			public Rewired.ActionElementMap buttonPositive = null;
			public Rewired.ActionElementMap buttonNegative = null;
		}
		
		/// <summary>
		/// State that waits frame by frame for the first pressed element on joystick 0, then
		/// rebinds the chosen action to that element.
		/// </summary>
		public class PollForInputState : Engine.StateMachine.State
		{
			Rewired.InputAction actionToReassign = null;
			PollStateReplaceButtonInfo replaceButtonInfo;
			bool _isPositive;
			
			Rewired.ControllerMap controllerMap;
			
			public PollForInputState(IMessageReceiver observer, Rewired.ControllerMap controllerMap, 
				                     Rewired.InputAction actionToReassign, PollStateReplaceButtonInfo replaceButtonInfo, bool isPositive) : base(observer)
			{
				this.controllerMap = controllerMap;
				this.actionToReassign = actionToReassign;
				this.replaceButtonInfo = replaceButtonInfo;
				this._isPositive = isPositive;
			}
			
			/// <summary>
			/// Each call polls once. If nothing is pressed, or no existing entry fits the kind of
			/// element pressed, it returns and the state stays on the machine to try again next
			/// frame.
			/// </summary>
			public override void Process()
			{
				base.Process();
				
				Rewired.Player player = ReInput.players.GetPlayer(0);
				
				Rewired.ActionElementMap mapToUse = null;
				Rewired.ControllerPollingInfo pollingInfo = player.controllers.polling.PollControllerForFirstElementDown(ControllerType.Joystick, 0);
				
				// replace logic
				if(pollingInfo.success)
				{
					// A pressed axis replaces the full-axis entry. A pressed button replaces the
					// button entry on the pole chosen by isPositive, so an action's stick and its
					// two direction buttons are rebound separately.
					if(pollingInfo.elementType == ControllerElementType.Axis)
					{
						mapToUse = replaceButtonInfo.fullAxis;
					}
					else
					{
						mapToUse = (_isPositive) ? replaceButtonInfo.buttonPositive : replaceButtonInfo.buttonNegative;
					}
				}
				
				// mapToUse is null either when nothing was pressed or when the action has no entry
				// of the needed kind, for example when a button is pressed for an action that has
				// only an axis entry.
				if(mapToUse == null)
				{
					return;
				}
				
				// create our result data object
				JoystickManager.ReassignmentResult resultData = new JoystickManager.ReassignmentResult();
				resultData.pollState = this;
				resultData.success = true;
				// Read before the replacement, so oldButton names the element that was bound until
				// now.
				resultData.oldButton = mapToUse.elementIdentifierName;
				resultData.map = mapToUse;
				resultData.action = actionToReassign;
				resultData.keyboardKey = pollingInfo.keyboardKey;
				resultData.elementIdentifierId = pollingInfo.elementIdentifierId;
				resultData.type = pollingInfo.elementType;
				resultData.axisRange = mapToUse.axisRange;
				resultData.pole = mapToUse.axisContribution;
				
				// check for conflict
				ElementAssignment assignment = new ElementAssignment(ControllerType.Joystick, pollingInfo.elementType, pollingInfo.elementIdentifierId, mapToUse.axisRange, 
																     pollingInfo.keyboardKey, ModifierKeyFlags.None, actionToReassign.id, mapToUse.axisContribution, false, mapToUse.id);
				ElementAssignmentConflictCheck conflictCheck = new ElementAssignmentConflictCheck(0, ControllerType.Joystick, 0, controllerMap.id, mapToUse.elementType, 
																							      pollingInfo.elementIdentifierId, mapToUse.axisRange, pollingInfo.keyboardKey,
									                                                              ModifierKeyFlags.None, actionToReassign.id, mapToUse.axisContribution, false);
				
				// On a conflict the map is left unchanged. The observer receives success false and
				// pops this state, so a new rebind has to be started.
				if( controllerMap.DoesElementAssignmentConflict(conflictCheck ) )
				{
					resultData.success = false;
					_observer.OnMessage(OnAssignmentConflict, resultData);
					return;
				}
				
				// do the reassignment
				resultData.success = controllerMap.ReplaceOrCreateElementMap(assignment);
				resultData.newButton = pollingInfo.elementIdentifierName;
					
				// OnReassigned makes the observer pop this state, which ends the poll.
				_observer.OnMessage(OnReassigned, resultData);
			}
		}
		
		/// <summary>
		/// These message names are dispatched through MessageSubscription. The connect and
		/// disconnect messages carry JoystickData, and the reassignment messages carry a
		/// ReassignmentResult.
		/// </summary>
		public static string OnJoystickConnected = "JoystickManager.OnJoystickConnected";
		public static string OnJoystickDisconnected = "JoystickManager.OnJoystickDisconnected";
		
		public static string OnReassigned = "JoystickManager.OnReassigned";
		public static string OnAssignmentConflict = "JoystickManager.OnAssignmentConflict";
		
		Rewired.Player _player = null;
		Rewired.InputCategory _actionCategory = null;
		Rewired.InputMapCategory _inputMapCategory = null;
		/// <summary>
		/// The single joystick map that every rebind and listing works on; it belongs to player 0
		/// and the map category chosen in Awake.
		/// </summary>
		Rewired.ControllerMap _controllerMap = null;
		
		/// <summary>
		/// The known joysticks. The connect handler replaces any entry under the same key rather
		/// than adding a duplicate.
		/// </summary>
		Dictionary<int, JoystickData> _joystickControllers = new Dictionary<int, JoystickData>();
		ParallelStateMachine _processMachine = new ParallelStateMachine();
		
		List<Rewired.InputAction> _actions = new List<InputAction>();
		
		/// <summary>
		/// Flat copy of every entry in _controllerMap. _FindElementMappings clears and refills it
		/// after each map change, and ReassignButton searches it.
		/// </summary>
		List<Rewired.ActionElementMap> _actionElementMap = new List<ActionElementMap>();
		
		/// <summary>
		/// Looks up the action by name among those collected in Awake and does nothing if it is
		/// missing. Otherwise it starts a rebind whose result arrives later as a dispatched
		/// message, not as a return value.
		/// </summary>
		public void ReassignButtonAndWaitForInput(string actionName, bool isPositive)
		{
			Rewired.InputAction action = null;
			
			foreach(var a in _actions)
			{
				if(a.name == actionName)
				{
					action = a;
					break;
				}
			}
			
			if(action == null)
			{
				return;
			}
			
			// deal with splitting action because there can be multiple input sources (fullaxis, positive, negative) to one action
			JoystickManager.PollStateReplaceButtonInfo info = new JoystickManager.PollStateReplaceButtonInfo();
			// If an action has several entries of the same kind, the last one seen wins; two
			// positive buttons leave only the second in buttonPositive.
			foreach(var m in _controllerMap.ElementMapsWithAction(action.id))
			{
				if(m.elementType == ControllerElementType.Axis)
				{
					info.fullAxis = m;
				}
				else
				{
					if(m.axisContribution == Pole.Positive)
					{
						info.buttonPositive = m;
					}
					else
					{
						info.buttonNegative = m;
					}
				}
			}
			
			// actually do re-assignment
			_processMachine.Push(new PollForInputState(this, _controllerMap, action, info, isPositive));
		}
		
		/// <summary>
		/// Rebinds without polling. It finds the entry for the action id whose pole and axis range
		/// both match, and returns silently if none does.
		/// </summary>
		public void ReassignButton(string actionName, ControllerElementType controllerElementType, AxisRange axisRange, Pole pole, int elementIdentifierId, int keyboardKey, int actionToReassignId)
		{	
			int actionElementMapId = -1;
			
			// Get the actual ActionElementMap instance for the named Action. We need this instance to know if it's axisContribution
			// is positive or negative.
			foreach (ActionElementMap elementMap in _actionElementMap)
			{
				if(elementMap.actionId == actionToReassignId && elementMap.axisContribution == pole && axisRange == elementMap.axisRange)
				{
					actionElementMapId = elementMap.id;
					break;
				}
			}
			
			if(actionElementMapId == -1)
			{
				return;
			}
			
			// the keyboardKey and modifierKeyFlags parameters are for Keyboard controllers only and will be ignored for Joystick
			// create a new ElementAssignment
			ElementAssignment entry = new ElementAssignment(ControllerType.Joystick, controllerElementType, elementIdentifierId, axisRange, (KeyCode)keyboardKey, ModifierKeyFlags.None, actionToReassignId, pole, false, actionElementMapId);
			
			//replace or create a new ElementAssignment in the ControllerMap - it will overwrite an conflicting assignments
			_controllerMap.ReplaceOrCreateElementMap(entry);
			
			// Refreshes the cached entry list against the first stored joystick; First throws when
			// no joystick is stored.
			_FindElementMappings(_joystickControllers.Values.First());
		}
		
		/// <summary>
		/// Receives the poll state's results. Both kinds pop the finished state and are forwarded
		/// to subscribers, but only OnReassigned refreshes _actionElementMap, because a conflict
		/// left the map untouched.
		/// </summary>
		public void OnMessage(string message, object data)
		{
			if(message == OnReassigned)
			{
				JoystickManager.ReassignmentResult resultData = (JoystickManager.ReassignmentResult)data;
				
				_processMachine.Pop(resultData.pollState);
				_FindElementMappings(_joystickControllers.Values.First());
				
				MessageSubscription.GetInstance().Dispatch(message, data);
				
			}
			else if(message == OnAssignmentConflict)
			{
				JoystickManager.ReassignmentResult resultData = (JoystickManager.ReassignmentResult)data;
				
				_processMachine.Pop(resultData.pollState);
				
				MessageSubscription.GetInstance().Dispatch(message, data);
			}
		}
		
		public int NumberOfJoystickControllers
		{
			get
			{
				return _joystickControllers.Count;
			}
		}
		
		/// <summary>
		/// Returns the dictionary object itself, so callers see later connects and disconnects, and
		/// any change they make affects this manager.
		/// </summary>
		public Dictionary<int, JoystickData> GetJoystickMap
		{
			get
			{
				return _joystickControllers;
			}
		}

		public List<ActionElementMap> ActionElementMap
		{
			get
			{
				return _actionElementMap;
			}
		}

		public List<InputAction> Actions
		{
			get
			{
				return _actions;
			}
		}

		/// <summary>
		/// Subscribes to Rewired's controller events and keeps this object across scene loads.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();
			
			DontDestroyOnLoad(gameObject);
			
			Rewired.ReInput.ControllerConnectedEvent += _OnJoystickConnected;
			Rewired.ReInput.ControllerDisconnectedEvent += _OnJoystickDisconnected;
			Rewired.ReInput.ControllerPreDisconnectEvent += _OnJoystickPreDisconnected;
			
			_player = Rewired.ReInput.players.GetPlayer(0);
			
			// Takes the first non-null user-assignable map category. The action category is then
			// looked up by that same name.
			foreach(var category in ReInput.mapping.UserAssignableMapCategories)
			{
				if(category != null)
				{
					_inputMapCategory = category;
					break;
				}
			}
			
			_actionCategory = ReInput.mapping.GetActionCategory(_inputMapCategory.name);
			foreach(var action in ReInput.mapping.ActionsInCategory(_actionCategory.id))
			{
				_actions.Add(action);
			}
			
			// Joysticks already connected at startup are keyed by enumeration index 0, 1, and so
			// on, so whenever Count is above zero the _joystickControllers[0] lookups below find
			// an entry.
			for(int i = 0; i < ReInput.controllers.joystickCount; i++)
			{
				Rewired.Joystick j = ReInput.controllers.GetJoystick(i);
				
				JoystickData jdata = new JoystickData();
				jdata.rewiredJoystick = j;
				jdata.id = j.id;
				jdata.type = (int)j.type;
				jdata.name = j.name;
				
				_joystickControllers.Add(i, jdata);
			}
			
			// Set up the controller map of the first joystick
			if(_joystickControllers.Count > 0)
			{
				// Prefers an existing map for joystick 0 in that category, otherwise adds an empty
				// one. Defaults are filled in only when the map holds no buttons.
				_controllerMap = _player.controllers.maps.GetFirstMapInCategory(ControllerType.Joystick, 0, _inputMapCategory.id);
				if(_controllerMap == null)
				{
					_controllerMap = _player.controllers.maps.AddEmptyMap(_joystickControllers[0].rewiredJoystick.type, _joystickControllers[0].id, _inputMapCategory.id, 0);
				}
				
				if(_controllerMap.buttonMapCount == 0)
				{
					_CreateNewControllerMap(_joystickControllers[0]);
				}
				
				_FindElementMappings(_joystickControllers[0]);
			}
		}
		
		/// <summary>
		/// Drives any pending rebind poll once per frame.
		/// </summary>
		private void Update()
		{
			_processMachine.Process();
		}

		/// <summary>
		/// The joystick is stored under its Rewired id, replacing any entry with that key. Mappings
		/// are then refreshed and subscribers are told.
		/// </summary>
		private void _OnJoystickConnected(Rewired.ControllerStatusChangedEventArgs args)
		{
			// Another one!
			Rewired.Joystick j = ReInput.controllers.GetJoystick(args.controllerId);
			
			JoystickData jdata = new JoystickData();
			jdata.rewiredJoystick = j;
			jdata.id = j.id;
			jdata.type = (int)j.type;
			jdata.name = j.name;
			
			_AssignJoystickController(jdata.id, jdata);
			// Mappings are refreshed with the joystick just connected, whatever its id.
			_FindElementMappings(jdata);
			
			// Also let everyone else know they can use it
			MessageSubscription.GetInstance().Dispatch(OnJoystickConnected, jdata);
		}

		private void _OnJoystickPreDisconnected(Rewired.ControllerStatusChangedEventArgs args)
		{

		}
		
		/// <summary>
		/// Only a joystick stored under the event's controller id is removed and announced. Its
		/// data is read before removal, so subscribers still receive it.
		/// </summary>
		private void _OnJoystickDisconnected(Rewired.ControllerStatusChangedEventArgs args)
		{
			if (_joystickControllers.ContainsKey(args.controllerId))
			{
				// Remove the Joystick from the Player.
				JoystickData data = _joystickControllers[args.controllerId];
				_RemoveJoystickController(args.controllerId);
				
				// Also let everyone else know we lost a controller
				MessageSubscription.GetInstance().Dispatch(OnJoystickDisconnected, data);
			}
		}

		/// <summary>
		/// Returns the smallest key from 1 upward that is not in _joystickControllers; with keys 1,
		/// 2 and 4 it returns 3.
		/// </summary>
		private int _FindNextAvailablePlayerId()
		{
			int id = 1;
			while(true)
			{
				if(_joystickControllers.ContainsKey(id))
				{
					id++;
				}
				else
				{
					break;
				}
			}
			
			return id;
		}
		
		/// <summary>
		/// Rebuilds _actionElementMap from _controllerMap. The joystick passed in is used only when
		/// the current map is missing or has no buttons, either to fetch its map or to build
		/// defaults for it.
		/// </summary>
		private void _FindElementMappings(JoystickManager.JoystickData joystickData)
		{
			// dirty things up
			_actionElementMap.Clear();
			
			// A map with zero buttons counts as unset, so defaults are created for it.
			if(_controllerMap == null || _controllerMap.buttonMapCount == 0)
			{
				_controllerMap = _player.controllers.maps.GetFirstMapInCategory(joystickData.rewiredJoystick.type, joystickData.id, _inputMapCategory.id);
				if(_controllerMap == null || _controllerMap.buttonMapCount == 0)
				{
					_CreateNewControllerMap(joystickData);
				}
			}
			
			// collect all element maps of the controller map
			foreach(var am in _controllerMap.AllMaps)
			{
				_actionElementMap.Add(am); 
			}
		}
		
		/// <summary>
		/// Removing the old entry first keeps Add from throwing when a joystick reconnects under
		/// the same id.
		/// </summary>
		private void _AssignJoystickController(int controllerId, JoystickData data)
		{
			if (_joystickControllers.ContainsKey(controllerId))
			{
				_joystickControllers.Remove(controllerId);
			}
			
			_joystickControllers.Add(controllerId, data);
		}
		
		private void _RemoveJoystickController(int id)
		{
			if (_joystickControllers.ContainsKey(id))
			{
				_joystickControllers.Remove(id);
			}
		}
			
		/// <summary>
		/// Writes default bindings into the joystick's map in action order. Button actions take
		/// buttons 0, 1, 2 and so on. Axis actions take axes 0, 1 and so on, plus two buttons each,
		/// positive then negative. For example, the actions Jump (button), Move (axis) and Fire
		/// (button) give Jump button 0, Move axis 0 with buttons 2 and 3, and Fire button 1.
		/// </summary>
		private void _CreateNewControllerMap(JoystickData joystickData)
		{
			// Get or create controller map to set defaults on
			_controllerMap = _player.controllers.maps.GetMap(joystickData.rewiredJoystick.type, joystickData.id, _inputMapCategory.id, 0);
			
			// Assign each Joystick Axis to an InputAction. Using an axis element automatically fills in the negative action range
			int axisCounter = 0;
			int buttonCounter = 0;
			// The axis actions' buttons come after those of the plain button actions.
			int secondaryCounter = _actions.Count(a => a.type != InputActionType.Axis);
			
			foreach (Rewired.InputAction action in _actions)
			{
				// Set up a full axis mapping and negative/positive button mappings
				// This assumes every axis has a "full" axis, so will not work for "half-value input" axis which only send
				// values between 0 -> 1
				
				if(action.type == InputActionType.Axis)
				{
					// Create a button element map to assign axis to action
					ElementAssignment ea;
					ea = Rewired.ElementAssignment.FullAxisAssignment(joystickData.rewiredJoystick.AxisElementIdentifiers[axisCounter++].id, action.id, false);
					_controllerMap.ReplaceOrCreateElementMap(ea);
					
					// since we are setting up an axis we need the regular buttons to send events as well
					ea = Rewired.ElementAssignment.ButtonAssignment(joystickData.rewiredJoystick.ButtonElementIdentifiers[secondaryCounter++].id, action.id, Pole.Positive);
					ea.axisRange = AxisRange.Full;
					_controllerMap.ReplaceOrCreateElementMap(ea);
					
					ea = Rewired.ElementAssignment.ButtonAssignment(joystickData.rewiredJoystick.ButtonElementIdentifiers[secondaryCounter++].id, action.id, Pole.Negative);
					ea.axisRange = AxisRange.Full;
					_controllerMap.ReplaceOrCreateElementMap(ea);
				}
				else
				{
					Rewired.ElementAssignment ea = Rewired.ElementAssignment.ButtonAssignment(joystickData.rewiredJoystick.ButtonElementIdentifiers[buttonCounter++].id, action.id, Pole.Positive);
					ea.axisRange = AxisRange.Full;
					_controllerMap.ReplaceOrCreateElementMap(ea);              
				}
			}
		}
	}
}
