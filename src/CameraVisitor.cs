/*
 * Makes the camera follow a CameraNode, copying each frame the node's position, its rotation and
 * any nonzero field of view while visiting is on. Visiting is turned off and on by two broadcast
 * messages that it subscribes to in Start. CameraSwitch sends the stop message when a blend begins
 * and the start message when it ends. Unsubscribing is skipped once the application is quitting.
 */
using UnityEngine;
using Engine;
using Engine.Cameras;
using Engine.Messaging;

[RequireComponent(typeof(Camera))]
public class CameraVisitor : MonoBehaviour, IMessageReceiver {
	
	public static string OnStopVisiting = "Engine.Cameras.CameraVisitor.OnStopVisiting";
	public static string OnStartVisiting = "Engine.Cameras.CameraVisitor.OnStartVisiting";
	
	/// <summary>
	/// The node being followed. It can be set in the inspector for the first camera, and
	/// SwitchCameras replaces it.
	/// </summary>
	public CameraNode currentNode = null;
	private bool _isQuiting = false;
	private bool _isVisiting = true;
	
	// Use this for initialization
	void Start () 
	{
		MessageSubscription.GetInstance().Subscribe(CameraVisitor.OnStartVisiting, this);
		MessageSubscription.GetInstance().Subscribe(CameraVisitor.OnStopVisiting, this);
		
		// first camera
		if (currentNode != null)
		{
			currentNode.IsActive = true;
			// The first node is activated and snapped the same way SwitchCameras does after a
			// switch.
			if (currentNode.GetComponent<CameraNodePath>() != null)
			{
				currentNode.GetComponent<CameraNodePath>().Snap();
			}
			currentNode.SnapToPlayer();
		}
	}
	
	void OnDestroy()
	{
		// OnApplicationQuit runs before objects are destroyed at shutdown, so the message
		// singleton is not touched then.
		if(!_isQuiting)
		{
			MessageSubscription.GetInstance().Unsubscribe(CameraVisitor.OnStartVisiting, this);
			MessageSubscription.GetInstance().Unsubscribe(CameraVisitor.OnStopVisiting, this);
		}
	}
	
	void OnApplicationQuit()
	{
		_isQuiting = true;
	}
	
	// Update is called once per frame
	void Update () 
	{
		if(currentNode != null && currentNode.IsActive && _isVisiting)
		{
			transform.position = currentNode.transform.position;
			transform.rotation = currentNode.transform.rotation;
			// A fov of zero leaves the camera's field of view as it is.
			if (currentNode.fov != 0)
			{
				camera.fieldOfView = currentNode.fov;
			}
		}
	}
	
	public void Reset()
	{
		currentNode = null;
	}
	
	#region Messaging
	public void OnMessage(string message, object data = null)
	{
		if (message == CameraVisitor.OnStopVisiting)
		{
			_isVisiting = false;
			// When data is given it must be a boxed bool. True also removes any CameraSwitch blend
			// that is running.
			if (data != null && (bool)data)
			{
				
				CameraSwitch cs = GetComponent<CameraSwitch>();
				if (cs != null)
				{
					Destroy(cs);
				}
				
			}
			
		}
		else if (message == CameraVisitor.OnStartVisiting)
		{
			_isVisiting = true;
		}
	}
	#endregion
}
