/*
 * Groups child objects under a sphere trigger and switches them on or off as an object carrying
 * ProximityLoaderCollider enters or leaves it. The trigger callbacks only set _active and _dirty;
 * Update then applies the change through _SetActive, which toggles the children and sends OnLoad
 * or OnUnload with the current time. Start recentres the object on its children's average
 * position, grows the sphere to enclose them, and begins with everything unloaded.
 */
using UnityEngine;
using System.Collections.Generic;
using Engine.Messaging;

[RequireComponent(typeof(SphereCollider))]
public class LoadByProximity : MonoBehaviour
{
	public static string OnLoad = "LoadByProximity.OnLoad";
	public static string OnUnload = "LoadByProximity.OnUnload";

	private bool _active;
	private int _layer;
	private bool _dirty = true; // So it's always set on game start

	public static LoadByProximity LoadObjectByProximity(Transform obj)
	{
		LoadByProximity result = null;
		if(obj != null)
		{
			// Inserts a new parent between obj and obj's former parent, placed at obj's position.
			result = new GameObject().AddComponent<LoadByProximity>();
			result.name = "Proximity - " + obj.name;
			result.transform.position = obj.position;
			result.transform.parent = obj.parent;
			result.gameObject.layer = LayerMask.NameToLayer("TransparentFX");
			obj.parent = result.transform;
		}
		return result;
	}

	public void Evaluate()
	{
		ProximityLoaderCollider loader = GameObject.FindObjectOfType<ProximityLoaderCollider>();
		if(loader != null)
		{
			float distance = (loader.transform.position - transform.position).magnitude;
			// Compares the distance between centres with the sum of both radii, e.g. radii 5 and 3
			// load below distance 8; ignoreIgnore is true here, so ignored children are switched
			// too.
			if(distance >= (loader.collider as SphereCollider).radius + (collider as SphereCollider).radius) { _SetActive(false, true); }
			else { _SetActive(true, true); }
		}
	}

	public void SetManually(bool value)
	{
		_SetActive(value, false);
	}

	void Start ()
	{
		_layer = LayerMask.NameToLayer("TransparentFX");
		if(collider == null) { gameObject.AddComponent<SphereCollider>(); }
		collider.isTrigger = true;

		Dictionary<Transform, Vector3> positionByTransform = new Dictionary<Transform, Vector3>();
		// World positions are recorded before the parent moves, so each child can be put back in
		// place after the recentring.
		foreach(Transform t in transform) { positionByTransform.Add(t, t.position); }
		Vector3 averagePosition = Vector3.zero;
		foreach(KeyValuePair<Transform, Vector3> kvp in positionByTransform) { averagePosition += kvp.Value; }
		averagePosition /= positionByTransform.Count;

		float maxSqrMagnitude = 0;
		foreach(KeyValuePair<Transform, Vector3> kvp in positionByTransform)
		{
			float sqrMagnitude = (averagePosition - kvp.Value).sqrMagnitude;
			if(sqrMagnitude > maxSqrMagnitude)
			{
				maxSqrMagnitude = sqrMagnitude;
			}
		}
		// The radius only grows; if every child sits at the same point, the spread is 0 and the
		// radius becomes 1.
		if((collider as SphereCollider).radius < Mathf.Sqrt(maxSqrMagnitude))
		{
			if(maxSqrMagnitude > 0)
			{
				(collider as SphereCollider).radius = Mathf.Sqrt(maxSqrMagnitude);
			}
			else
			{
				(collider as SphereCollider).radius = 1;
			}
		}
		transform.position = averagePosition;

		foreach(KeyValuePair<Transform, Vector3> kvp in positionByTransform)
		{
			kvp.Key.position = kvp.Value;
		}

		// Do this after finding the average
		gameObject.layer = LayerMask.NameToLayer("TransparentFX");

		_SetActive(false, false);
	}

	void Update ()
	{
		// Forces the stored layer back every frame.
		if(gameObject.layer != _layer)
		{
			gameObject.layer = _layer;
		}
		if(_dirty)
		{
			_SetActive(_active, false);
		}
	}

	void OnTriggerEnter (Collider other)
	{
		if(other.GetComponent<ProximityLoaderCollider>() != null)
		{
			_active = true;
			_dirty = true;
		}
	}

	void OnTriggerExit (Collider other)
	{
		if(other.GetComponent<ProximityLoaderCollider>() != null)
		{
			_active = false;
			_dirty = true;
		}
	}

	void _SetActive(bool flag, bool ignoreIgnore = false)
	{
		_dirty = false;
		_active = flag;
		string message = (flag) ? (OnLoad) : (OnUnload);
		float time = Time.time;
		foreach(Transform t in transform)
		{
			// Children carrying LoadByProximityIgnore are left untouched unless ignoreIgnore is
			// set.
			if(t.GetComponent<LoadByProximityIgnore>() == null || ignoreIgnore)
			{
				_RecursiveSetActive(t, flag, message, time);
			}
		}
	}

	private void _RecursiveSetActive(Transform t, bool flag, string message, float time)
	{
		t.gameObject.SetActive(flag);
		List<MonoBehaviour> behaviours = new List<MonoBehaviour>(t.GetComponents<MonoBehaviour>());
		// Objects without any MonoBehaviour are descended into; an object that has one receives
		// the message instead, and its children are not visited.
		if(behaviours.Count == 0)
		{
			foreach(Transform child in t)
			{
				_RecursiveSetActive(child, flag, message, time);
			}
		}
		else
		{
			t.gameObject.OnMessage(message, time);
		}
	}
}
