/*
 * Relays this box collider's collision-enter events to another object, whose components receive
 * them through OnCollisionEnter via SendMessage.
 */
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class CollisionHitForwarding : MonoBehaviour
{
	public GameObject parentColliderGO;
	
	public bool isController = false;
	
	void OnCollisionEnter(Collision hit)
	{
		if(parentColliderGO != null)
		{
			parentColliderGO.SendMessage("OnCollisionEnter", hit);
		}
	}
}
