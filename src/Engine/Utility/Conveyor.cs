using UnityEngine;
using Engine.Messaging;

namespace Engine.Utility
{
	/// <summary>
	/// Conveyors always aim for the first child object.
	/// Required setup for prefab : a collider, a rigidbody, a GameObjectBookKeeping, an empty object
	/// </summary>
	public class Conveyor : MonoBehaviour
	{
		/// <summary>
		/// Message names sent to objects that enter and leave the conveyor; receivers compare
		/// against these strings.
		/// </summary>
		public static string OnActivate = "Conveyor.OnActivate";
		public static string OnDeactivate = "Conveyor.OnDeactivate";
		
		public Transform endNode;
		public Direction direction;
		public float speed = 5f;
		
		private Vector3 _cachedDirection;
		
		/// <summary>
		/// Caches the direction vector and finds the end node once, so the trigger callbacks do no
		/// per-frame lookups.
		/// </summary>
		private void Start()
		{
			// Make sure we are set to fire collision events
			collider.isTrigger = true;
			
			// Cache our direction as a vector
			switch(direction)
			{
				case Direction.Right : _cachedDirection = Vector3.right; break;
				case Direction.Left : _cachedDirection = Vector3.left; break;
				case Direction.Up : _cachedDirection = Vector3.up; break;
				case Direction.Down : _cachedDirection = Vector3.down; break;
				// Back maps to Vector3.forward and Forward to Vector3.back, so the enum names are
				// the reverse of Unity's axes.
				case Direction.Back : _cachedDirection = Vector3.forward; break;
				case Direction.Forward : _cachedDirection = Vector3.back; break;
			}
			
			// Automatically set the endNode if we can find it
			if(endNode == null && transform.childCount > 0)
			{
				// Only the first child is used as the end node, so its sibling order matters in
				// the prefab.
				endNode = transform.GetChild(0);
			}
		}
		
		/// <summary>
		/// With an end node, the object is tweened along one axis to the node's coordinate; the
		/// other two axes are left alone.
		/// </summary>
		private void OnTriggerEnter(Collider other)
		{
			// Make sure this object wants to interact with conveyors
			if(other.GetComponent<ConveyorIgnore>() != null)
			{
				return;
			}
			
			// Activation is sent even when no end node exists, so receivers hear it in both the
			// tween and translate modes.
			other.gameObject.OnMessage(OnActivate, this);
			
			if(endNode == null)
			{
				return;
			}
			
			switch(direction)
			{
				// Duration is distance over speed, so the carry speed stays constant: 10 units at
				// speed 5 gives a 2 second tween.
				case Direction.Right : TweenPositionAxis.Begin(other.gameObject, Mathf.Abs(endNode.position.x - other.transform.position.x) / speed, endNode.position.x, TweenPositionAxis.Axis.X, true); break;
				case Direction.Left : TweenPositionAxis.Begin(other.gameObject, Mathf.Abs(endNode.position.x - other.transform.position.x) / speed, endNode.position.x, TweenPositionAxis.Axis.X, true); break;
				case Direction.Forward : TweenPositionAxis.Begin(other.gameObject, Mathf.Abs(endNode.position.z - other.transform.position.z) / speed, endNode.position.z, TweenPositionAxis.Axis.Z, true); break;
				case Direction.Back : TweenPositionAxis.Begin(other.gameObject, Mathf.Abs(endNode.position.z - other.transform.position.z) / speed, endNode.position.z, TweenPositionAxis.Axis.Z, true); break;
				case Direction.Up : TweenPositionAxis.Begin(other.gameObject, Mathf.Abs(endNode.position.y - other.transform.position.y) / speed, endNode.position.y, TweenPositionAxis.Axis.Y, true); break;
				case Direction.Down : TweenPositionAxis.Begin(other.gameObject, Mathf.Abs(endNode.position.y - other.transform.position.y) / speed, endNode.position.y, TweenPositionAxis.Axis.Y, true); break;
			}
		}
		
		/// <summary>
		/// Continuous translation only runs without an end node; with one, the tween started on
		/// enter does the moving.
		/// </summary>
		private void OnTriggerStay(Collider other)
		{
			// Make sure this object wants to interact with conveyors
			if(other.GetComponent<ConveyorIgnore>() != null)
			{
				return;
			}
			
			if(endNode == null)
			{
				Vector3 translate = _cachedDirection * Time.deltaTime * speed;
				// Moved in world space, so a rotated object still moves along the conveyor's axis.
				other.transform.Translate(translate, Space.World);
			}
		}
		
		private void OnTriggerExit(Collider other)
		{
			// Make sure this object wants to interact with conveyors
			if(other.GetComponent<ConveyorIgnore>() != null)
			{
				return;
			}
				
			other.gameObject.OnMessage(OnDeactivate, this);
		}
		
		public enum Direction
		{
			Right,
			Left,
			Up,
			Down,
			Back,
			Forward,
		}
	}
}
