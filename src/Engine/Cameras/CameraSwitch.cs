/*
 * Moves Camera.main between CameraNodes, either at once or as a timed blend. SwitchCameras makes
 * sure the camera has a CameraVisitor, deactivates the old node (destroying it if it is a phantom
 * node), and activates and snaps the new one. It then either places the camera directly or adds a
 * CameraSwitch that interpolates position, rotation and field of view over the switch time. Awake
 * sends OnStopVisiting so the visitor does not fight the blend, and the finished blend sends
 * OnStartVisiting. The destination node gets OnReachedDestination on either path.
 */
using UnityEngine;
using Engine.Cameras;
using Engine.Utility;
using Engine.Messaging;

namespace Engine.Cameras
{
	public class CameraSwitch : MonoBehaviour
	{
		public static string OnReachedDestination = "OnReachedDestination";
		/// <summary>
		/// Set by SwitchCameras right after AddComponent; Update and OnDestroy read it.
		/// </summary>
		private CameraNode _destinationNode = null;
		
		/// <summary>
		/// Blend length in seconds. It is above zero here, because a time of zero or less takes the
		/// instant path.
		/// </summary>
		private float _timeFly;
		private float _timeCurrent = 0;
		
		private Vector3 _startPos;
		private Quaternion _startRot;
		private float _startFOV = 0;
		
		public static void SwitchCameras(CameraNode destinationNode, float switchTime)
		{
			CameraSwitch cameraSwitch = Camera.main.GetComponent<CameraSwitch>();
			CameraVisitor cameraVisit = Camera.main.GetComponent<CameraVisitor>();
			
			if (cameraVisit == null)
			{
				cameraVisit = Camera.main.gameObject.AddComponent<CameraVisitor>();
			}
			
			// Switching again to the node already being blended toward, or already current, does
			// nothing, so repeated trigger exits don't restart the move; an instant switch to the
			// node being blended toward ends the blend at once.
			if (cameraSwitch != null && cameraSwitch._destinationNode == destinationNode && switchTime > 0)
			{
				return;
			}
			
			if (cameraVisit.currentNode == destinationNode && (cameraSwitch == null || cameraSwitch._destinationNode != destinationNode))
			{
				return;
			}
			
			// delete and remove node
			if (cameraVisit.currentNode != null)
			{
				cameraVisit.currentNode.IsActive = false;
				
				if (cameraVisit.currentNode.IsPhantomNode && destinationNode != null && destinationNode != cameraVisit.currentNode)
				{
					GameObject.Destroy(cameraVisit.currentNode.gameObject);
				}
			}
			
			
			// set new node
			if (destinationNode != null)
			{
				cameraVisit.currentNode = destinationNode;
			}
			
			cameraVisit.currentNode.IsActive = true;
			if (cameraVisit.currentNode.GetComponent<CameraNodePath>() != null)
			{
				cameraVisit.currentNode.GetComponent<CameraNodePath>().Snap();
			}
			cameraVisit.currentNode.SnapToPlayer();
			
			// cancel camera switching if it exists
			GameObject.Destroy(cameraSwitch);
			
			// create switcher if needed
			if(switchTime <= 0)
			{
				// Instant path: the camera is placed here because no blend component will run.
				Camera.main.transform.position = cameraVisit.currentNode.transform.position;
				Camera.main.transform.rotation = cameraVisit.currentNode.transform.rotation;
				
				if (cameraVisit.currentNode.fov != 0)
				{
					Camera.main.fieldOfView = cameraVisit.currentNode.fov;
				}
				
				cameraVisit.currentNode.OnMessage(CameraSwitch.OnReachedDestination);
				
				// A cancelled blend had stopped the visitor.
				if (cameraSwitch != null)
				{
					MessageSubscription.GetInstance().Dispatch(CameraVisitor.OnStartVisiting);
				}
			}
			else 
			{
				// AddComponent runs the new component's Awake at once. That records the camera's
				// present pose as the start, even part-way through a cancelled blend, and stops
				// the visitor before the fields below are set.
				cameraSwitch = Camera.main.gameObject.AddComponent<CameraSwitch>();
				cameraSwitch._destinationNode = cameraVisit.currentNode;
				cameraSwitch._timeFly = switchTime;
				cameraSwitch._startFOV = cameraSwitch.camera.fieldOfView;
			}
		}
		
		/// <summary>
		/// When node is already current, SwitchCameras returns early, so the snaps here still run.
		/// A null node re-snaps the node the visitor already holds.
		/// </summary>
		public static void TeleportCamera(CameraNode node)
		{
			CameraSwitch.SwitchCameras(node, 0);		// destroy camera accelerator if it exists, gets visitor and assign or creates type of CameraVisitor in scene
			
			if (node != null)
			{
				if (node.GetComponent<CameraNodePath>() != null)
				{
					node.GetComponent<CameraNodePath>().Snap();
				}
				node.SnapToPlayer();
				if (node.fov != 0)
				{
					Camera.main.fieldOfView = node.fov;
				}
				
			}
			else if (Camera.main.GetComponent<CameraVisitor>().currentNode != null)
			{
				if (Camera.main.GetComponent<CameraVisitor>().currentNode.GetComponent<CameraNodePath>() != null)
				{
					Camera.main.GetComponent<CameraVisitor>().currentNode.GetComponent<CameraNodePath>().Snap();
				}
				Camera.main.GetComponent<CameraVisitor>().currentNode.SnapToPlayer();
				if (Camera.main.GetComponent<CameraVisitor>().currentNode.fov != 0)
				{
					Camera.main.fieldOfView = Camera.main.GetComponent<CameraVisitor>().currentNode.fov;
				}
			}
			
		}
		
		private void Awake()
		{
			// Stops the visitor so this component alone moves the camera until the blend ends.
			MessageSubscription.GetInstance().Dispatch(CameraVisitor.OnStopVisiting);
			
			_timeCurrent = 0;
			
			// get starting pos
			_startPos = transform.position;
			_startRot = transform.rotation;
			
			transform.position = _startPos;
			transform.rotation = _startRot;
		}
		
		private void Update()
		{
			_timeCurrent += Time.deltaTime;
			
			// Ending notifies the node, restarts the visitor and removes this component; OnDestroy
			// then sets the exact final pose.
			if (_timeCurrent >= _timeFly)
			{
				_destinationNode.OnMessage(OnReachedDestination);
				MessageSubscription.GetInstance().Dispatch(CameraVisitor.OnStartVisiting);
				Destroy(this);
				return;
			}
			
			if (_destinationNode.fov != 0)
			{
				// The fraction runs from 0 towards 1; 0.25 s into a 1 s blend moves a quarter of
				// the way. The destination is read each frame, so a moving node is followed.
				camera.fieldOfView = Mathf.Lerp(_startFOV, _destinationNode.fov, (_timeCurrent / _timeFly));
			}
			transform.position = Vector3.Lerp(_startPos, _destinationNode.transform.position, (_timeCurrent / _timeFly) );
			transform.rotation = Quaternion.Slerp(_startRot, _destinationNode.transform.rotation, (_timeCurrent / _timeFly));
		}
		
		private void OnDestroy()
		{
			// Only a finished blend snaps to the destination; one cancelled part-way leaves the
			// camera where it was.
			if (_timeCurrent >= _timeFly)
			{
				Camera.main.transform.position = _destinationNode.transform.position; 
				Camera.main.transform.rotation = _destinationNode.transform.rotation;
				if (_destinationNode.fov != 0)
				{
					camera.fieldOfView = _destinationNode.fov;
				}
			}
		}
	}
}
