/*
 * Marks a node object whose transform field is stored here for other scripts to read.
 */
using UnityEngine;

[RequireComponent(typeof(CameraNode))]
public class CameraProximityNode : MonoBehaviour {
	public Transform node;
	
}
