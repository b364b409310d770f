/*
 * Base for dialogs handled by DialogManager: an Id for finding open instances, an Observer that
 * gets the dialog's messages, and a Close that destroys the dialog at once.
 */
using UnityEngine;
using Engine.Messaging;
using Engine.Dialog;
using Engine.Utility;

namespace Engine.Dialog
{
	public abstract class DialogBase : MonoBehaviour 
	{
		private int _id;
		public int Id
		{
			get
			{
				return _id;
			}
			set
			{
				_id = value;
			}
		}
		
		private IMessageReceiver _observer;
		public IMessageReceiver Observer
		{
			get
			{
				return _observer;
			}
			set
			{
				_observer = value;
			}
		}
		
		public virtual void Close()
		{
			DialogManager.GetInstance().DestroyDialog(this);
		}
	}
}
