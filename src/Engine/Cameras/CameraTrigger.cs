/*
 * A trigger box that switches cameras when a Player-tagged collider leaves it. The side it leaves
 * through picks the node: the red node and time for the box's local left, the blue ones otherwise.
 * The choice is passed to CameraSwitch.SwitchCameras, and gizmos draw the two halves in matching
 * colours.
 */
using UnityEngine;
using Engine.Utility;
using Engine.Cameras;

namespace Engine.Cameras
{
	[RequireComponent(typeof(BoxCollider))]
	public class CameraTrigger : MonoBehaviour {
		
		public CameraNode redCameraNode = null;
		public CameraNode blueCameraNode = null;
		
		public float redSwitchCameraTime = 1.0f;
		public float blueSwitchCameraTime = 1.0f;
		
		void Awake()
		{
			// Forced to a trigger so exits raise OnTriggerExit.
			collider.isTrigger = true;
		}
		
		void OnTriggerExit(Collider other) 
		{	
			if (other.tag == "Player")
			{
				Vector3 leftDir = Vector3.left;
				// Local left in world space. For an unrotated box at the origin and a player
				// leaving at x = -2, the dot is 2, so red is chosen.
				leftDir = transform.rotation * leftDir;
				
				Vector3 PlayerPosition = other.transform.position - transform.position;
				
				float result = Vector3.Dot(leftDir, PlayerPosition);
				
				if (result > 0)
				{
					if (redCameraNode != null)
					{
						CameraSwitch.SwitchCameras(redCameraNode, redSwitchCameraTime);
					}
				}
				else
				{
					if (blueCameraNode != null)
					{
						CameraSwitch.SwitchCameras(blueCameraNode, blueSwitchCameraTime);
					}
				}
				
			}
		}
		
		void OnDrawGizmos()
		{
			Matrix4x4 rot = Matrix4x4.TRS(transform.position,   transform.rotation, transform.lossyScale);
			Gizmos.matrix = rot;
			Gizmos.color = Color.red;
			Gizmos.DrawCube(Vector3.left * 0.25f, new Vector3(0.5f, 1, 1));
			
			Gizmos.color = Color.blue;
			Gizmos.DrawCube(Vector3.right * 0.25f, new Vector3(0.5f, 1, 1));
			
			Gizmos.color = Color.white;
		}
	}
}
