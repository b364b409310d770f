/*
 * Moves and turns this object each frame toward a target that it looks up by tag, but only after
 * it has been activated. Activation comes through OnMessage or the IsActive setter. Each frame
 * Update runs FindTarget, then _HandleStrafe, which eases each position axis toward the target
 * position plus offsetPos through _FixPosition. It then runs _HandleRotate, which eases each Euler
 * angle toward the look-at rotation plus offsetRot through _FixAngle and _ClampToRotationLimits.
 * SnapToPlayer applies the same placement at once, without dampening. CameraNodePath rewrites the
 * offsets, dampening, limits, freeze flags and fov on this component while it runs.
 */
using UnityEngine;


using Engine.Cameras;
using Engine.Messaging;
using Engine.Utility;

public class CameraNode : MonoBehaviour, IMessageReceiver {
	/// <summary>
	/// Only CameraNodePath eases and assigns this value; nothing in this class reads it.
	/// </summary>
	public float fov;
	
	public Vector3 offsetPos;
	public Vector3 offsetRot;
	
	/// <summary>
	/// Per-axis bounds in which a component of 0 switches that bound off. For example,
	/// limitPosMin.y = 2 with limitPosMax.y = 0 keeps y at 2 or above and sets no ceiling.
	/// </summary>
	public Vector3 limitPosMin;
	public Vector3 limitPosMax;
	public Vector3 limitRotMin;
	public Vector3 limitRotMax;
	
	/// <summary>
	/// The per-frame lerp factor is Time.deltaTime / dampening, so smaller values follow faster. At
	/// 60 fps, a value of 0.5 gives about 0.033 per frame, and 0 snaps straight to the wanted
	/// value.
	/// </summary>
	public float dampeningStrafe = 1.0f;
	public float dampeningRotate = 1.0f;
	public float dampeningFOV = 1.0f;
	
	/// <summary>
	/// A frozen axis keeps its current value instead of following the target; CameraNodePath
	/// toggles these through SetFreezePosFlag and SetFreezeRotFlag.
	/// </summary>
	public bool freezePosX;
	public bool freezePosY;
	public bool freezePosZ;
	
	public bool freezeRotX;
	public bool freezeRotY;
	public bool freezeRotZ;
	
	/// <summary>
	/// When set, CameraNodePath measures the target's distance against this transform instead of
	/// the node's own.
	/// </summary>
	public Transform proximityNode;
	
	/// <summary>
	/// Static, so one tag is shared by every CameraNode.
	/// </summary>
	static public string tagOfObjectToFollow = "Player";
	GameObject _target;
	
	bool _isActive;
	
	bool _isPhantomNode;
	
	// Use this for initialization
	void Awake () {
		// Starts inactive, so Update does nothing until IsActive is set.
		_isActive = false;
	}
	
	// Update is called once per frame
	void Update () {
		if(_isActive) {
			if(FindTarget()) {
				_HandleStrafe();
				
				_HandleRotate();
			}
		}
	}
	
	/// <summary>
	/// Only CameraSwitch.OnReachedDestination is handled; it goes through the IsActive setter so
	/// _OnActiveChanged runs.
	/// </summary>
	public virtual void OnMessage ( string key, object data = null ) {
		if(key == CameraSwitch.OnReachedDestination) {
			IsActive = true;
		}
	}
	
	public void SnapToPlayer() {
		if(FindTarget()) {
			Vector3 vec = transform.position;
			
			if(!freezePosX) vec.x = _target.transform.position.x + offsetPos.x;
			if(!freezePosY) vec.y = _target.transform.position.y + offsetPos.y;
			if(!freezePosZ) vec.z = _target.transform.position.z + offsetPos.z;
							
			// Clamping also applies to frozen axes, so a frozen coordinate outside the limits is
			// still pulled inside them.
			vec.x = _HandlePositionClamping(vec.x, limitPosMin.x, limitPosMax.x);
			vec.y = _HandlePositionClamping(vec.y, limitPosMin.y, limitPosMax.y);
			vec.z = _HandlePositionClamping(vec.z, limitPosMin.z, limitPosMax.z);
			
			transform.position = vec;
				
			Vector3 origRot = transform.rotation.eulerAngles;
			Quaternion rot = new Quaternion();
			
			// Uses the camera's own up vector, whereas _HandleRotate uses world up.
			rot.eulerAngles = Quaternion.LookRotation(_target.transform.position - transform.position, transform.up).eulerAngles + offsetRot;
			
			if(!freezeRotX) origRot.x = rot.eulerAngles.x;
			if(!freezeRotY) origRot.y = rot.eulerAngles.y;
			if(!freezeRotZ) origRot.z = rot.eulerAngles.z;
				
			origRot.x = _HandleRotationClamping(transform.rotation.eulerAngles.x, origRot.x, limitRotMin.x, limitRotMax.x);
			origRot.y = _HandleRotationClamping(transform.rotation.eulerAngles.y, origRot.y, limitRotMin.y, limitRotMax.y);
			origRot.z = _HandleRotationClamping(transform.rotation.eulerAngles.z, origRot.z, limitRotMin.z, limitRotMax.z);
			
			origRot = _ClampToRotationLimits(origRot);
			
			rot.eulerAngles = origRot;
			
			transform.rotation = rot;
		}
	}
	
	/// <summary>
	/// The setter calls _OnActiveChanged on every assignment, even when the value doesn't change.
	/// </summary>
	public bool IsActive { get { return _isActive; } set { _isActive = value;_OnActiveChanged(); } }
	
	protected virtual void _OnActiveChanged() {
		
	}
	
	public GameObject Target { get { return _target; } set { _target = value; } }
	public bool IsPhantomNode { get { return _isPhantomNode; } set { _isPhantomNode = value; } }
	
	public bool HasTarget() {
		return _target != null;
	}
	
	public bool FindTarget() {
		// The tag search runs only while no target is cached, so it repeats on each call until an
		// object with the tag exists.
		if(!HasTarget()) _target = GameObject.FindGameObjectWithTag(tagOfObjectToFollow);
		
		return HasTarget();
	}
	
	/// <summary>
	/// Wanted is clamped before easing, but a frozen axis returns current unclamped.
	/// </summary>
	float _FixPosition(float current, float wanted, bool freezeFlag, float min, float max) {
		float result = current;
		
		wanted = _HandlePositionClamping(wanted, min, max);
		
		if(!freezeFlag) {
			if(dampeningStrafe != 0) { 
				result = Mathf.Lerp(current, wanted, Time.deltaTime * (1 / dampeningStrafe));
			}
			else {
				result = wanted;
			}
		}
		
		return result;
	}
	
	/// <summary>
	/// Euler angles arrive in 0..360. When the gap is over 180, current is shifted by 360 so the
	/// lerp takes the short way: current 350 and wanted 10 become -10 and 10, and the lerp passes
	/// through 0.
	/// </summary>
	float _FixAngle(float current, float wanted, bool freezeFlag, float min, float max) {
		float result = current;
		
		if(!freezeFlag) {		
			wanted = _HandleRotationClamping(current, wanted, min, max);
				
			if(dampeningRotate != 0) {
				if(Mathf.Abs(current - wanted) > 180) {	
	   				if(current < 180) current += 360;
					else current -= 360;
				}
	
				result = Mathf.Lerp(current, wanted, Time.deltaTime * (1 / dampeningRotate));
			}
			else {
				result = wanted;
			}
		}
		
		return result;
	}
	
	/// <summary>
	/// Bounds are inclusive, and a bound of 0 is skipped.
	/// </summary>
	float _HandlePositionClamping(float value, float min, float max) {
		if(min != 0) {
			if(value <= min) value = min; 
		}
		if(max != 0) {
			if(value >= max) value = max;
		}
		
		return value;
	}
	
	/// <summary>
	/// A negative min is moved into 0..360, so -30 becomes 330. Both angles are unwrapped as in
	/// _FixAngle, then wanted is clamped only when current is on the allowed side of the bound. For
	/// example, min 330, current 340 and wanted 300 give a gap of 40, no unwrap, and a result of
	/// 330. The result may lie outside 0..360.
	/// </summary>
	float _HandleRotationClamping(float current, float wanted, float min, float max) {	
		if(min != 0) {
			if(min < 0) min += 360;
			
			if(Mathf.Abs(current - wanted) > 180) {	
   				if(current > wanted && !current.FloatEquals(min,0.0001f)) wanted += 360;
				else current += 360;
			}
			
			if(wanted < min && (min < current || min.FloatEquals(current,0.0001f))) wanted = min;
		}
		if(max != 0) {
			if(Mathf.Abs(current - wanted) > 180) {	
   				if(current > wanted || current.FloatEquals(max,0.0001f)) current -= 360;
				else wanted -= 360;
			}
			
			if(wanted > max && (current < max || max.FloatEquals(current, 0.0001f))) wanted = max;
		}
		
		return wanted;
	}
	
	void _HandleStrafe() {
		Vector3 source = transform.position;
		Vector3 wanted = offsetPos + _target.transform.position;
		
		Vector3 result = Vector3.zero;
		
		for(int index = 0; index < 3; ++index) {
			result[index] = _FixPosition(source[index], wanted[index], GetFreezePosFlag(index), limitPosMin[index], limitPosMax[index]);
		}
					
		transform.position = result;
	}
						   
	void _HandleRotate() {
		Vector3 source = transform.rotation.eulerAngles;
		// Unlike SnapToPlayer, the look rotation here uses world up.
		Vector3 wanted = Quaternion.LookRotation(_target.transform.position - transform.position, Vector3.up).eulerAngles;
		Vector3 resultWanted = wanted + offsetRot;
		
		Vector3 result = Vector3.zero;
		
		for(int index = 0; index < 3; ++index) {
			result[index] = _FixAngle(source[index], resultWanted[index], GetFreezeRotFlag(index), limitRotMin[index], limitRotMax[index]);
		}
		
		// _FixAngle can return values outside 0..360, and this call folds them back after applying
		// the limits.
		result = _ClampToRotationLimits(result);
		
		Quaternion rotation = transform.rotation;
		rotation.eulerAngles = result;
		
		transform.rotation = rotation;
	}
	
	/// <summary>
	/// Shifts angles and limits above 180 into signed form, clamps against each nonzero bound, then
	/// wraps back. For example, an angle of 300 becomes -60; a min of 330 becomes -30, so the angle
	/// is clamped to -30 and stored as 330.
	/// </summary>
	Vector3 _ClampToRotationLimits(Vector3 angles) {
		for(int ind = 0; ind < 3; ++ind) {
			float cur = angles[ind];
			
			float min = limitRotMin[ind];
			if(min > 180) min -= 360;
			
			if(cur > 180) cur -= 360;
			
			float max = limitRotMax[ind];
			if(max > 180) max -= 360;
			if(max != 0 && cur > max) cur = max;
			if(min != 0 && cur < min) cur = min;
			
			while(cur < 0) cur += 360;
			while(cur > 360) cur -= 360;
			
			angles[ind] = cur;
		}
		
		return angles;
	}
	
	/// <summary>
	/// Indices 0, 1 and 2 map to x, y and z; any other index returns false.
	/// </summary>
	public bool GetFreezePosFlag(int i) {
		switch(i) {
		case 0:
			return freezePosX;
		case 1:
			return freezePosY;
		case 2:
			return freezePosZ;
		}
		
		return false;
	}
	
	public bool GetFreezeRotFlag(int i) {
		bool result = false;
		
		switch(i) {
		case 0:
			result = freezeRotX;
			break;
		case 1:
			result = freezeRotY;
			break;
		case 2:
			result = freezeRotZ;
			break;
		}
		
		return result;
	}
	
	/// <summary>
	/// Indices outside 0..2 are ignored.
	/// </summary>
	public void SetFreezePosFlag(int i, bool flag) {
		switch(i) {
		case 0:
			freezePosX = flag;
			return;
		case 1:
			freezePosY = flag;
			return;
		case 2:
			freezePosZ = flag;
			return;
		}
	}
	
	public void SetFreezeRotFlag(int i, bool flag) {
		switch(i) {
		case 0:
			freezeRotX = flag;
			return;
		case 1:
			freezeRotY = flag;
			return;
		case 2:
			freezeRotZ = flag;
			return;
		}
	}
}
