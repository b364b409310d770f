/*
 * Singleton that survives scene loads and hosts all dialogs. With no children, Awake builds a
 * hierarchy on the "Dialogs" layer: an orthographic UI camera with a 16:9 aspect enforcer, an
 * anchor and a panel, plus a background camera that clears to black. Otherwise it takes the camera
 * and panel from existing children. LoadDialog registers a prefab under an id, and OpenDialog
 * instantiates it under the panel and points its stretch and anchor widgets at the UI camera. Open
 * instances are tracked so they can be found or closed by id. OnMessage opens a dialog on request
 * and replies with OnDialogOpenned.
 */
using UnityEngine;
using System.Collections.Generic;
using Engine.Messaging;
using Engine.Dialog;
using Engine.Utility;

namespace Engine.Dialog
{
	public class DialogManager : Singleton<DialogManager>, IMessageReceiver
	{
		public class DialogMsgData
		{
			public int id;
			public IMessageReceiver receiver;
			
			private DialogMsgData(int _id, IMessageReceiver _receiver)
			{
				id = _id;
				receiver = _receiver;
			}
		}
		
		public static string OnDialogOpenned = "DM.OnDialogOpenned";
		
		protected override void Awake()
		{
			base.Awake();
			DontDestroyOnLoad(this.gameObject);
			
			// No children means the hierarchy has not been built yet. Otherwise the camera must be
			// child 0 and the panel three levels under it (Camera, Anchor, Panel).
			if (transform.childCount == 0)
			{
				if (GetComponent<UIRoot>() == null)
				{
					gameObject.AddComponent<UIRoot>();
				}
				
				UIRoot root = gameObject.GetComponent<UIRoot>();
				root.scalingStyle = UIRoot.Scaling.Constrained;
				
				// Both cameras draw and take input only on the Dialogs layer.
				int dialogLayer = LayerMask.NameToLayer("Dialogs");
				
				GameObject newUiCameraGo = new GameObject("Camera");
				UICamera newUICamera = newUiCameraGo.AddComponent<UICamera>();
				EnforceAspectRatio enforceAR = newUICamera.gameObject.AddComponent<EnforceAspectRatio>();
				enforceAR.wantedAspectRatio = 16.0f / 9.0f;
				newUICamera.transform.parent = transform;
				newUICamera.transform.localPosition = new Vector3(125612,654123,78923);
				newUICamera.gameObject.layer = dialogLayer;
				newUICamera.eventReceiverMask = 1 << dialogLayer;
				
				
				_uiCamera = newUICamera.camera;
				// Clearing only depth at depth 90 draws dialogs over scene cameras of lower depth.
				_uiCamera.clearFlags = CameraClearFlags.Depth;
				_uiCamera.cullingMask = 1 << dialogLayer;
				_uiCamera.isOrthoGraphic = true;
				// A near plane of -10 and a far plane of 10 keep widgets on either side of the
				// camera within range.
				_uiCamera.nearClipPlane = -10;
				_uiCamera.farClipPlane = 10;
				_uiCamera.orthographicSize = 1.0f;
				_uiCamera.depth = 90;
				
				
				GameObject newDialogAnchor = new GameObject("Anchor");
				UIAnchor uIAnchor = newDialogAnchor.AddComponent<UIAnchor>();
				uIAnchor.transform.parent = newUICamera.transform;
				uIAnchor.transform.localPosition = Vector3.zero;
				uIAnchor.gameObject.layer = dialogLayer;
				uIAnchor.uiCamera = newUICamera.camera;
				
				
				GameObject newUiPanelGo = new GameObject("Panel");
				_panel = newUiPanelGo.AddComponent<UIPanel>();
				_panel.transform.parent = newDialogAnchor.transform;
				_panel.transform.localPosition = Vector3.zero;
				_panel.gameObject.layer = dialogLayer;
				_panel.generateNormals = true;
				
				// background
				newUiCameraGo = new GameObject("Background Camera");
				newUICamera = newUiCameraGo.AddComponent<UICamera>();
				newUICamera.transform.parent = transform;
				newUICamera.transform.localPosition = Vector3.up * 1000000;
				newUICamera.gameObject.layer = dialogLayer;
				newUICamera.eventReceiverMask = 1 << dialogLayer;
				
				
				_backgroundCamera = newUICamera.camera;
				// At depth -100 this clears to black before cameras of higher depth draw.
				_backgroundCamera.clearFlags = CameraClearFlags.Color;
				_backgroundCamera.backgroundColor = Color.black;
				_backgroundCamera.cullingMask = 1 << dialogLayer;
				_backgroundCamera.isOrthoGraphic = true;
				_backgroundCamera.nearClipPlane = 0;
				_backgroundCamera.farClipPlane = 0.001f;
				_backgroundCamera.orthographicSize = 0.1f;
				_backgroundCamera.depth = -100;
				
			}
			else 
			{
				// On this path _backgroundCamera stays null.
				_uiCamera = transform.GetChild(0).camera;
				_panel = transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<UIPanel>();
			}
		}
		
		public Camera UICamera
		{
			get
			{
				return _uiCamera;
			}
		}
		
		public bool LoadDialog(int id, string resourcesPath)
		{
			// A repeated id is rejected with an error and false.
			if (_dialogs.ContainsKey(id))
			{
				Debug.LogError("Dialog id '" + id + "' already exists.");
				return false;
			}
			
			GameObject dialogPrefab = Resources.Load(resourcesPath) as GameObject;
			
			if (dialogPrefab == null)
			{
				Debug.LogError("Dialog '" + id + "' does not exist at location " + resourcesPath);
				return false;
			}
			
			if (dialogPrefab.GetComponent<DialogBase>() == null)
			{
				Debug.LogError("Dialog '" + id + "' does not have DialogBase component to the base GameObject");
				return false;
			}
			
			DialogBase dialog = dialogPrefab.GetComponent<DialogBase>();
			// The Id goes on the prefab's component; the registry holds the prefab, not an
			// instance.
			dialog.Id = id;
			_dialogs.Add(id, dialog);
			
			return true;
		}
		
		public DialogBase OpenDialog(int id, IMessageReceiver observer)
		{
			DialogBase dialog = null;
			
			if (_dialogs.ContainsKey(id))
			{
                // An unknown id returns null and logs nothing.
                GameObject dialogPrefab = Instantiate(_dialogs[id].gameObject) as GameObject;
				
				dialog = dialogPrefab.GetComponent<DialogBase>();
				dialog.Observer = observer;
				dialog.Id = id;
				
				dialog.transform.parent = _panel.transform;
				dialog.transform.localPosition = Vector3.zero;
				dialog.transform.localScale = Vector3.one;
				
				// Sets the camera on the dialog and its whole subtree through recursion.
				_SetUICamera(dialog.transform);
            
				_opennedDialogs.Add(dialog);
			}
			
			return dialog;
		}
		
		public List<DialogBase> GetDialogsById(int id)
		{
			List<DialogBase> dialogs = new List<DialogBase>();
			foreach(DialogBase dialog in _opennedDialogs)
			{
				if(dialog.Id == id)
				{
					dialogs.Add(dialog);
				}
			}
			return dialogs;
		}
		
		public void DestroyDialog(DialogBase dialog)
		{
			if (dialog != null)
			{
				// Destroy takes effect at the end of the frame, while removal from the list is
				// immediate.
				Destroy(dialog.gameObject);
				_opennedDialogs.Remove(dialog);
			}
		}
		
		public void CloseDialog(int id)
		{
			for(int i = _opennedDialogs.Count-1; i >= 0; i--)
			{
				if (_opennedDialogs[i].Id == id)
				{
					_opennedDialogs[i].Close();
				}
			}
		}
		
		public void CloseAllDialogs()
		{
			// Iterates backward because Close may remove the entry from the list; CinemaFrame only
			// removes itself after its animation.
			for(int i = _opennedDialogs.Count-1; i >= 0; i--)
			{
				_opennedDialogs[i].Close();
			}
		}
		
		public void OnMessage(string message, object data)
		{
			if (data != null)
			{
				// Null data is ignored. The reply goes to the receiver named in the data and
				// carries the dialog, or null for an unknown id.
				DialogMsgData msgData = (DialogMsgData) data;
				if (msgData != null)
				{
					int id = msgData.id;
					
					IMessageReceiver receiver = msgData.receiver;
					
					DialogBase dialog = OpenDialog(id, receiver);
					receiver.OnMessage(OnDialogOpenned, dialog);
				}
			}
		}
		
		#region private
		private Camera _uiCamera;
		private UIPanel _panel;
		private Camera _backgroundCamera;
		private UIPanel _backgroundPanel;
		/// <summary>
		/// Registered prefabs, one per id.
		/// </summary>
		private Dictionary<int, DialogBase> _dialogs = new Dictionary<int, DialogBase>();
		/// <summary>
		/// Live instances; several can share an id.
		/// </summary>
		private List<DialogBase> _opennedDialogs = new List<DialogBase>();
		
		private void _SetUICamera(Transform t)
		{
			UIStretch stretchValue = t.GetComponent<UIStretch>();
			UIAnchor anchorValue = t.GetComponent<UIAnchor>();
			
			if (stretchValue != null)
			{
				stretchValue.uiCamera = _uiCamera;
			}
			if (anchorValue != null)
			{
				anchorValue.uiCamera = _uiCamera;
			}
			
			foreach(Transform childT in t)
			{
				_SetUICamera(childT);
			}
		}
		#endregion
	}
}
