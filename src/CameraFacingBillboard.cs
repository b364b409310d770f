/*
 * Each frame matches the object's rotation to the assigned camera's, billboard-style.
 */
using UnityEngine;

public class CameraFacingBillboard : MonoBehaviour 
{

	public Camera m_Camera;

	void Update()
	{
		transform.LookAt(transform.position + m_Camera.transform.rotation * Vector3.forward, m_Camera.transform.rotation * Vector3.up);
	}
	
}
