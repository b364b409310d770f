/*
 * Each frame turns the object so its forward axis points along the camera's backward direction, or
 * along its forward direction with reverseFace, using the chosen Axis, rotated by the camera, as
 * up.
 */
using UnityEngine;

public class CameraFacing : MonoBehaviour 
{
	public enum Axis
	{
		up, 
		down, 
		left, 
		right, 
		forward, 
		back
	}
	
	private Camera referenceCamera;
	public bool reverseFace = false;
	public Axis axis = Axis.up;	
	
	/// <summary>
	/// Maps an Axis to its unit vector; up, and any value not listed, gives Vector3.up.
	/// </summary>
	public Vector3 GetAxis (Axis refAxis)
	{
		switch (refAxis)
		{
		case Axis.down:
			return Vector3.down;
		case Axis.forward:
			return Vector3.forward;
		case Axis.back:
			return Vector3.back;
		case Axis.left:
			return Vector3.left;
		case Axis.right:
			return Vector3.right;
		}	
		
		// default is Vector3.up	
		return Vector3.up;
	}

	void Awake()
	{
		// referenceCamera is private and assigned nowhere else here, so it comes from Camera.main.
		if ( !referenceCamera )
		{
			referenceCamera = Camera.main;
		}
	}

	void Update ()
	{
		Vector3 targetPos = transform.position + referenceCamera.transform.rotation * (reverseFace ? Vector3.forward : Vector3.back);
		Vector3 targetOrientation = referenceCamera.transform.rotation * GetAxis(axis);
		
		transform.LookAt(targetPos,targetOrientation);
	}
}
