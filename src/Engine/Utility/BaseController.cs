using UnityEngine;
using System.Collections.Generic;
using Engine.Utility;

namespace Engine.Utility {
	public class BaseController : MonoBehaviour, ICharacterController {
		public class CharacterControllerHit {
			public Vector3 normal;
			public Vector3 point;
			public Collider otherCollider;
			
			public CharacterControllerHit(Vector3 _normal, Vector3 _point, Collider _otherCollider) { normal = _normal; point = _point; otherCollider = _otherCollider; }
		}
		
		public class ControllerHitData {
			public CollisionFlags flags;
			public List<RaycastHit> hits;
			public Vector3 collisionNormal;
			
			public ControllerHitData(CollisionFlags f, List<RaycastHit> rayHits, Vector3 collNorm) {
				flags = f;
				hits = rayHits;
				collisionNormal = collNorm;
			}
		}
		
		public bool inputFreezeX; // freeze x input (2d games only)
		public bool inputFreezeZ; // freeze z input
		public float stepOffset;  // the height of the step object
		public float slopeLimit;  // max slope the actor can walk on
		
		#region Getters and Setters

		/// <summary>
		/// Gets or sets the height of the step offset. 
		/// WARNING: Not used by the movement code; it is stored only.
		/// </summary>
		/// <value>The height of the step offset.</value>
		public float StepOffset {
			get { return stepOffset; }
			set { stepOffset = value; }
		}
		
		/// <summary>
		/// Gets or sets the slope limit.
		/// WARNING: Not used by the movement code; it is stored only.
		/// </summary>
		/// <value>The slope limit.</value>
		public float SlopeLimit {
			get { return slopeLimit; }
			set { slopeLimit = value; }
		}
		
		/// <summary>
		/// Gets the collider.
		/// </summary>
		/// <value>The collider.</value>
		public Collider GetCollider { get { return collider; } }
		#endregion
		
		/// <summary>
		/// Moves by sweeps, sliding along each surface hit; at most 3 sweeps are made, so any move
		/// left over is dropped.
		/// </summary>
		public ControllerHitData Move(Vector3 moveVector) {
			CollisionFlags flags = 0;
			Vector3 moveAmount = new Vector3(moveVector.x, moveVector.y, moveVector.z);
			Vector3 hitNormal = Vector3.zero;
			Vector3 hitPoint = Vector3.zero;
			Collider collider = null;
			List<RaycastHit> hitList = new List<RaycastHit>();
			int maxTest = 4;
			
			// while we have more move to make, keep cycling through sweep tests
			while(moveAmount.magnitude > 0f) {
				if(--maxTest <= 0)
					break;
				
				// The sweep is made with the collider briefly made solid, then its trigger flag is
				// put back.
				bool wasTrig = rigidbody.collider.isTrigger;
				rigidbody.collider.isTrigger = false;
				RaycastHit[] hits = rigidbody.SweepTestAll(moveAmount.normalized);
				rigidbody.collider.isTrigger = wasTrig;
				
				// if stuff was hit, adjust collision data
				if(hits.Length > 0) {
					RaycastHit firstHit = hits[0];
					float limit = moveAmount.magnitude;
					foreach(RaycastHit h in hits) {
						// Keeps the nearest hit closer than the remaining move, and ignores
						// Actors, so characters pass through each other.
						if(h.distance < limit && h.collider.GetComponent<Actor>() == null) {
							limit = h.distance;
							firstHit = h;
						}
					}
					
					// if we've collided with a new object, then keep sweep testing
					if(limit != moveAmount.magnitude) {
						// translate the character transform to be pretty much against the colliding object
						transform.Translate(moveAmount.normalized * (limit - 0.0001f), Space.World);
						
						// adjust the move amount
						moveAmount -= moveAmount.normalized * limit;
						hitNormal += firstHit.normal;
						hitPoint += firstHit.point;
						
						// Takes away the part of the move going into the surface: moving (1,-1,0)
						// onto floor normal (0,1,0) leaves (1,0,0).
						float projTemp = Vector3.Dot(moveAmount, firstHit.normal);
						moveAmount -= firstHit.normal * projTemp;
						
						// account for collision flags
						// walls
						if(Mathf.Abs(firstHit.normal.x) > 0.1f || Mathf.Abs(firstHit.normal.z) > 0.1f) {
							flags |= CollisionFlags.Sides;
						}
						
						// ceiling
						if(firstHit.normal.y < -0.1f) {
							flags |= CollisionFlags.Above;
						}
						
						// floor
						if(firstHit.normal.y > 0.1f) {
							flags |= CollisionFlags.Below;
						}

						if(collider == null)
							collider = firstHit.collider;
						
						// add to the hit data list
						hitList.Add(firstHit);
					}
					else {
						// no more collisions detected, just move the character and clear the move amount
						transform.Translate(moveAmount, Space.World);
						moveAmount = Vector3.zero;
					}
				}
				else {
					// no collisions, just move the object
					transform.Translate(moveAmount, Space.World);
					moveAmount = Vector3.zero;
				}
			}
			
			// send collision message to the game object
			// OnControllerColliderHit()
			if(flags != 0) {
				hitNormal.Normalize();
				// Averages the contact points; the summed normals are normalized into one
				// direction.
				hitPoint *= (1f / hitList.Count);
				// RequireReceiver means Unity logs an error if nothing on the object handles
				// OnControllerColliderHit.
				gameObject.SendMessage ("OnControllerColliderHit", 
					new BaseController.CharacterControllerHit (hitNormal, hitPoint, collider), 
					SendMessageOptions.RequireReceiver);
			}

			return new ControllerHitData(flags, hitList, hitNormal);
		}
	}
}
