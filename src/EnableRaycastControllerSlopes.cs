/*
 * Turns its box collider into a trigger at Start, then switches slope handling on for a
 * RaycastCharacterController entering the volume and off again when it leaves.
 */
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class EnableRaycastControllerSlopes : MonoBehaviour 
{
	private void Start()
	{
		collider.isTrigger = true;
	}
	
	private void OnTriggerEnter(Collider other)
	{
		if(other.GetComponent<RaycastCharacterController>() != null)
		{
			other.GetComponent<RaycastCharacterController>().slopes.allowSlopes = true;
		}
	}
	
	private void OnTriggerExit(Collider other)
	{
		if(other.GetComponent<RaycastCharacterController>() != null)
		{
			other.GetComponent<RaycastCharacterController>().slopes.allowSlopes = false;
		}
	}
}
