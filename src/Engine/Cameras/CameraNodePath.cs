/*
 * Drives the sibling CameraNode by interpolating between neighbouring CameraNodes in path, based
 * on where the target stands. When useDiffAsAxis is set, the target is projected onto each segment
 * to find a fraction t. Otherwise the segment with the smallest summed distance to both of its
 * ends is chosen, and t is the share of that sum lying on the left side. _AdjustValues then writes
 * the interpolated offsets, dampening, FOV, limits and freeze flags into the node, whose own
 * Update moves the camera. Update does this each frame when the node is active, has a target and
 * the path holds at least two nodes. Snap does it once and places the camera at once.
 */
namespace Engine.Cameras {
	using UnityEngine;
	
	
	using Engine.Messaging;
	using Engine.Utility;

	[RequireComponent(typeof(CameraNode))]
	public class CameraNodePath : MonoBehaviour {
		public CameraNode[] path;
		public bool useDiffAsAxis = true;
		
		CameraNode _cameraNode;
		
		/// <summary>
		/// The last interpolated FOV; Snap copies it into the node without easing.
		/// </summary>
		float _targetFOV;
		
		void Awake() {
			_cameraNode = GetComponent<CameraNode>();
		}
		
		void Update() {
			if(_cameraNode.FindTarget()) {
				if(_cameraNode.IsActive) {
					if(path.Length > 1) {
						if(useDiffAsAxis) _InterpolateAxis();
						else _InterpolateRatio();
					}
				}
			}
		}
		
		public void Snap() {
			if(_cameraNode.FindTarget()) {
				float t = 0;
				int l = 0;
				
				// In ratio mode, l and t stay 0, so the flags and offset below are taken from the
				// first segment.
				if(useDiffAsAxis) l = _DeterminePathLocationAxis(out t);
				else _InterpolateRatio();
				
				CameraNode leftNode = path[l].GetComponent<CameraNode>();
				CameraNode rightNode = path[l + 1].GetComponent<CameraNode>();
				
					// An axis stays frozen only when both ends of the segment freeze it.
					for(int ind = 0; ind < 3; ++ind) {
						_cameraNode.SetFreezePosFlag(ind, false);
						_cameraNode.SetFreezeRotFlag(ind, false);
						
						bool lfp = leftNode.GetFreezePosFlag(ind);
						bool rfp = rightNode.GetFreezePosFlag(ind);
						
						bool lfr = leftNode.GetFreezeRotFlag(ind);
						bool rfr = rightNode.GetFreezeRotFlag(ind);
						
						if((lfp && rfp)) _cameraNode.SetFreezePosFlag(ind, true);
						if((lfr && rfr)) _cameraNode.SetFreezeRotFlag(ind, true);
					}
		
				Vector3 offsetPos = _AdjustOffsetPosition(leftNode, rightNode, t);
				
				_cameraNode.offsetPos = offsetPos;
				_cameraNode.SnapToPlayer();
				
				// Reruns the interpolation so _targetFOV is current, then the FOV is set directly
				// without dampening.
				Update();
				
				_cameraNode.fov = _targetFOV;
			}
		}
		
		void _InterpolateAxis() {
			float t;
			int l = _DeterminePathLocationAxis(out t);
			
			_AdjustValues(l,t);
		}
		
		/// <summary>
		/// Returns the first segment whose t is 1 or less, so t can be negative before the path
		/// start. If none qualifies, the last segment is returned with its t above 1; the Unity
		/// lerps used later clamp t to 0..1.
		/// </summary>
		int _DeterminePathLocationAxis(out float t) {
			int ind = 0;
			t = 0;
			
			for(ind = 0; ind < path.Length - 1; ++ind) {
				CameraNode leftNode = path[ind];
				CameraNode rightNode = path[ind + 1];
				
				t = _CalculateTWithAxis(leftNode,rightNode);
				
				if(t <= 1) break;
			}
			
			if(ind >= path.Length - 1) ind = path.Length - 2;
			
			return ind;
		}
		
		/// <summary>
		/// Ties go to the later segment because the test is &lt;=. For example, distances of 3 to
		/// the left node and 1 to the right give a sum of 4 and a ratio of 0.75.
		/// </summary>
		void _InterpolateRatio() {
			float min = float.MaxValue;
			float best = 0;
			
			int index = 0;
			
			for(int ind = 0; ind < path.Length - 1; ++ind) {
				CameraNode leftNode = path[ind];
				CameraNode rightNode = path[ind + 1];
				
				Vector3 temp = Vector3.zero;
				float sum = _CalculateBiLineDistance(leftNode, rightNode, out temp); 
				
				if(sum <= min) {
					index = ind;
					min = sum;
					best = temp.magnitude;
				}
			}
			
			float ratio = best/min;
			_AdjustValues(index,ratio);
		}
		
		/// <summary>
		/// Projects the target onto the segment and divides by its length. Nodes at x = 0 and x =
		/// 10 with the target at x = 4 give t = 0.4.
		/// </summary>
		float _CalculateTWithAxis(CameraNode leftNode, CameraNode rightNode) {
			Transform left = leftNode.proximityNode != null ? leftNode.proximityNode : leftNode.transform;
			Transform right = rightNode.proximityNode != null ? rightNode.proximityNode : rightNode.transform;
							
			Vector3 diff = right.transform.position - left.transform.position; 
			Vector3 dir = diff.normalized;
	
			Vector3 diffToTarget = _cameraNode.Target.transform.position - left.transform.position;
		
			var t = Vector3.Dot(dir, diffToTarget);
		
			t = t/diff.magnitude;
		
			return t;
		}
		
		float _CalculateBiLineDistance(CameraNode leftNode, CameraNode rightNode, out Vector3 diffLeft) {
			Transform left = leftNode.proximityNode != null ? leftNode.proximityNode : leftNode.transform;
			Transform right = rightNode.proximityNode != null ? rightNode.proximityNode : rightNode.transform;
				
			diffLeft = _cameraNode.Target.transform.position - left.position;
			Vector3 diffRight = _cameraNode.Target.transform.position - right.position;
	
			float sum = diffLeft.magnitude + diffRight.magnitude;
			
			return sum;
		}
		
		void _AdjustValues(int ind, float t) {
			CameraNode leftNode = path[ind].GetComponent<CameraNode>();
			CameraNode rightNode = path[ind + 1].GetComponent<CameraNode>();
			
			Vector3 offsetPos = _AdjustOffsetPosition(leftNode,rightNode,t);
			_cameraNode.offsetPos = offsetPos;
			
			Vector3 offsetRot = _AdjustOffsetRotation(leftNode,rightNode,t);
			_cameraNode.offsetRot = offsetRot;
			
			_cameraNode.dampeningStrafe = Mathf.Lerp(leftNode.dampeningStrafe, rightNode.dampeningStrafe, t);
			_cameraNode.dampeningRotate = Mathf.Lerp(leftNode.dampeningRotate, rightNode.dampeningRotate, t);
			_cameraNode.dampeningFOV = Mathf.Lerp(leftNode.dampeningFOV, rightNode.dampeningFOV, t);
			
			// A node fov of 0 is treated as 60.
			float lastFOV = leftNode.fov == 0 ? 60 : leftNode.fov;
			float nextFOV = rightNode.fov == 0 ? 60 : rightNode.fov;
			
			_targetFOV = Mathf.Lerp(lastFOV, nextFOV, t);
			
			_cameraNode.fov = Mathf.Lerp(_cameraNode.fov, _targetFOV, Time.deltaTime * (1 / _cameraNode.dampeningFOV));
			
			_AdjustLimits(leftNode,rightNode,t);
		}
		
		/// <summary>
		/// Starts from the lerped offsets. On each axis that either node freezes, it turns each end
		/// into a world coordinate (the node's own position if frozen, otherwise position plus
		/// offset) and re-expresses the blend relative to the target. On an axis that neither node
		/// freezes, it only clears the camera's freeze flag.
		/// </summary>
		Vector3 _AdjustOffsetPosition(CameraNode leftNode, CameraNode rightNode, float t) {
			Vector3 result = Vector3.Lerp(leftNode.offsetPos, rightNode.offsetPos, t);
			
			for(int ind = 0; ind < 3; ++ind) {
				bool lf = leftNode.GetFreezePosFlag(ind);
				bool rf = rightNode.GetFreezePosFlag(ind);
				
				float left;
				
				if(lf) left = leftNode.transform.position[ind];
				else left = leftNode.transform.position[ind] + leftNode.offsetPos[ind];
				
				float right;
				
				if(rf) right = rightNode.transform.position[ind];
				else right = rightNode.transform.position[ind] + rightNode.offsetPos[ind];
				
				if(lf || rf) {
					if(lf && rf) {
						// The camera axis is frozen and pinned only when both ends agree and the
						// camera already sits there. Either way, the lerp below still sets the
						// offset.
						if(left.FloatEquals(right, 0.001f) && left.FloatEquals(_cameraNode.transform.position[ind], 0.001f)) {
							_cameraNode.SetFreezePosFlag(ind,true);
							
							Vector3 pos = _cameraNode.transform.position;
							pos[ind] = left;
							
							_cameraNode.transform.position = pos;
						}
						else {
							_cameraNode.SetFreezePosFlag(ind,false);
						}
					}
					else if(lf && t <= 0) {
						if(left.FloatEquals(_cameraNode.transform.position[ind], 0.001f)) {
							_cameraNode.SetFreezePosFlag(ind,true);
							
							Vector3 pos = _cameraNode.transform.position;
							pos[ind] = left;
							
							_cameraNode.transform.position = pos;
						}
						else {
							// The camera hasn't reached the frozen value yet, so this offset
							// steers it there.
							result[ind] = left - _cameraNode.Target.transform.position[ind];
						}
						
						continue;
					}
					else if(rf && t >= 1) {
						if(right.FloatEquals(_cameraNode.transform.position[ind], 0.001f)) {
							_cameraNode.SetFreezePosFlag(ind,true);
							
							Vector3 pos = _cameraNode.transform.position;
							pos[ind] = right;
							
							_cameraNode.transform.position = pos;
						}
						else {
							result[ind] = right - _cameraNode.Target.transform.position[ind];
						}
						
						continue;
					}
					else {
						_cameraNode.SetFreezePosFlag(ind, false);
					}
					
					var wantedVal = Mathf.Lerp(left, right, t);
					
					result[ind] = wantedVal - _cameraNode.Target.transform.position[ind];
				}
				else {
					_cameraNode.SetFreezePosFlag(ind,false);
				}
			}
			
			return result;
		}
		
		/// <summary>
		/// fromNode is the current look direction from the camera to the target. Each end's wanted
		/// Euler angles are its own rotation on frozen axes, or that look direction plus its
		/// offset. The slerped result is returned relative to fromNode, so it can be used as
		/// offsetRot.
		/// </summary>
		Vector3 _AdjustOffsetRotation(CameraNode leftNode, CameraNode rightNode, float t) {
			Vector3 result = Quaternion.Slerp(Quaternion.Euler(leftNode.offsetRot),Quaternion.Euler(rightNode.offsetRot),t).eulerAngles;
			
			Quaternion lookRotation = Quaternion.LookRotation(_cameraNode.Target.transform.position - _cameraNode.transform.position);
			
			Vector3 fromNode = lookRotation.eulerAngles;
			
			Vector3 leftValues = Vector3.zero;
			Vector3 rightValues = Vector3.zero;
			
			for(int ind = 0; ind < 3; ++ind) {
				bool lf = leftNode.GetFreezeRotFlag(ind);
				bool rf = rightNode.GetFreezeRotFlag(ind);
				
				if(lf) leftValues[ind] = leftNode.transform.rotation.eulerAngles[ind];
				else leftValues[ind] = fromNode[ind] + leftNode.offsetRot[ind];
				
				if(rf) rightValues[ind] = rightNode.transform.rotation.eulerAngles[ind];
				else rightValues[ind] = fromNode[ind] + rightNode.offsetRot[ind];
			}
			
			for(int ind = 0; ind < 3; ++ind) {
				// The slerp baseline is moved into signed form before being used per axis.
				if(result[ind] > 180) result[ind] -= 360;
				
				bool lf = leftNode.GetFreezeRotFlag(ind);
				bool rf = rightNode.GetFreezeRotFlag(ind);
				
				float left;
				
				if(lf) left = leftNode.transform.rotation.eulerAngles[ind];
				else left = fromNode[ind] + leftNode.offsetRot[ind];
				
				float right;
				
				if(rf) right = rightNode.transform.rotation.eulerAngles[ind];
				else right = fromNode[ind] + rightNode.offsetRot[ind];
				
				if(lf || rf) {
					if(lf && rf) {
						if(left.FloatEquals(right, 0.001f) && left.FloatEquals(_cameraNode.transform.rotation.eulerAngles[ind],0.001f)) {
							_cameraNode.SetFreezeRotFlag(ind,true);
							
							Quaternion rot = Quaternion.identity;
							Vector3 eulerAngles = _cameraNode.transform.rotation.eulerAngles;
							eulerAngles[ind] = left;
							
							rot.eulerAngles = eulerAngles;
							
							_cameraNode.transform.rotation = rot;
						}
						else {
							_cameraNode.SetFreezeRotFlag(ind,false);
						}
					}
					else if(lf && t <= 0) {
						if(left.FloatEquals(_cameraNode.transform.rotation.eulerAngles[ind],0.001f)) {
							_cameraNode.SetFreezeRotFlag(ind,true);
							
							Quaternion rot = Quaternion.identity;
							Vector3 eulerAngles = _cameraNode.transform.rotation.eulerAngles;
							eulerAngles[ind] = left;
							
							rot.eulerAngles = eulerAngles;
							
							_cameraNode.transform.rotation = rot;
						}
						else {
							result[ind] = left - fromNode[ind];
						}
						
						continue;
					}
					else if(rf && t >= 1) {
						if(right.FloatEquals(_cameraNode.transform.rotation.eulerAngles[ind],0.001f)) {
							_cameraNode.SetFreezeRotFlag(ind,true);
							
							Quaternion rot = Quaternion.identity;
							Vector3 eulerAngles = _cameraNode.transform.rotation.eulerAngles;
							eulerAngles[ind] = right;
							
							rot.eulerAngles = eulerAngles;
							
							_cameraNode.transform.rotation = rot;
						}
						else {
							result[ind] = right - fromNode[ind];
						}
						
						continue;
					}
													
					var sphereRel = Quaternion.Slerp(Quaternion.Euler(leftValues), Quaternion.Euler(rightValues), t).eulerAngles;
					
					result[ind] = sphereRel[ind] - fromNode[ind];
				}
				else {
					_cameraNode.SetFreezeRotFlag(ind,false);
					
					result[ind] = Quaternion.Slerp(Quaternion.Euler(leftValues), Quaternion.Euler(rightValues), t).eulerAngles[ind] - fromNode[ind];
				}
			}
			
			// Wraps every axis into -180..180.
			for(int ind = 0; ind < 3; ++ind) {
				while(result[ind] < -180) result[ind] += 360;
				while(result[ind] > 180) result[ind] -= 360;
			}
			
			return result;
		}
		
		void _AdjustLimits(CameraNode leftNode, CameraNode rightNode, float t) {
			_cameraNode.limitPosMin.x = _InterpolateLimit(leftNode.limitPosMin.x, rightNode.limitPosMin.x, t);
			_cameraNode.limitPosMin.y = _InterpolateLimit(leftNode.limitPosMin.y, rightNode.limitPosMin.y, t);
			_cameraNode.limitPosMin.z = _InterpolateLimit(leftNode.limitPosMin.z, rightNode.limitPosMin.z, t);
			
			_cameraNode.limitPosMax.x = _InterpolateLimit(leftNode.limitPosMax.x, rightNode.limitPosMax.x, t);
			_cameraNode.limitPosMax.y = _InterpolateLimit(leftNode.limitPosMax.y, rightNode.limitPosMax.y, t);
			_cameraNode.limitPosMax.z = _InterpolateLimit(leftNode.limitPosMax.z, rightNode.limitPosMax.z, t);
			
			_cameraNode.limitRotMin.x = _InterpolateLimit(leftNode.limitRotMin.x, rightNode.limitRotMin.x, t);
			_cameraNode.limitRotMin.y = _InterpolateLimit(leftNode.limitRotMin.y, rightNode.limitRotMin.y, t);
			_cameraNode.limitRotMin.z = _InterpolateLimit(leftNode.limitRotMin.z, rightNode.limitRotMin.z, t);
			
			_cameraNode.limitRotMax.x = _InterpolateLimit(leftNode.limitRotMax.x, rightNode.limitRotMax.x, t);
			_cameraNode.limitRotMax.y = _InterpolateLimit(leftNode.limitRotMax.y, rightNode.limitRotMax.y, t);
			_cameraNode.limitRotMax.z = _InterpolateLimit(leftNode.limitRotMax.z, rightNode.limitRotMax.z, t);
		}
		
		/// <summary>
		/// 0 means no limit. When only one side is set, that value is used for both, so the limit
		/// stays steady instead of fading toward 0: left 5 and right 0 give 5 for every t, and both
		/// 0 give 0.
		/// </summary>
		float _InterpolateLimit(float left, float right, float t) {
			float result = 0;
			
			if(left != 0 || right != 0) {
				if(left == 0) left = right;
				if(right == 0) right = left;
				
				result = Mathf.Lerp(left, right, t);
			}
			
			return result;
		}
	}
}
