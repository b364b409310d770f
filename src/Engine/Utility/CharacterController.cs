/*
 * Each frame, turns Unity Input axes into a direction and jump flag for CharacterMotorCS. The
 * vertical axis maps to y in 2D mode and to z otherwise.
 */
using UnityEngine;

namespace Engine.Utility {
	[RequireComponent(typeof(Collider))]
	[RequireComponent(typeof(Rigidbody))]
	[RequireComponent(typeof(CharacterMotorCS))]
	public class CharacterController : BaseController, ICharacterController {
		public bool is2dControls;
		public float movementThreshold = 0.3f;
		
		private CharacterMotorCS _motor;

		private void Awake() {
			_motor = GetComponent<CharacterMotorCS>();
		}
		
		/// <summary>
		/// Frame update.
		/// </summary>
		private void Update () {
			Vector3 move;
			
			if(is2dControls) {
				move = new Vector3(Input.GetAxis("Horizontal"), Input.GetAxis("Vertical"), 0);
			}
			else {
				move = new Vector3(Input.GetAxis("Horizontal"), 0, Input.GetAxis("Vertical"));
			}
			
			if(inputFreezeX)
				move.x = 0;
			// Clears y as well as z, so in 2D mode this also drops vertical input.
			if(inputFreezeZ) {
				move.y = 0;
				move.z = 0;
			}
			
			// Each axis is tested alone, so (0.25, 0.25) stays zero although its length is about
			// 0.35.
			if(Mathf.Abs(move.x) > movementThreshold || Mathf.Abs(move.y) > movementThreshold || Mathf.Abs(move.z) > movementThreshold) {
				// magnitude
				float magnitude = move.magnitude;
				move /= magnitude;
				magnitude = Mathf.Min (1f, magnitude);
				
				// Length is capped at 1 then squared, so an input of length 0.5 moves at 0.25.
				magnitude = magnitude * magnitude;
				move *= magnitude;
				
				_motor.inputMoveDirection = transform.rotation * move;
			}
			else {
				_motor.inputMoveDirection = Vector3.zero;
			}

			_motor.inputJump = Input.GetButton("Jump");
		}
	}
}
