// Stand-in for Unity's UnityEngine math types (no Unity code): real math, written from the documented behaviour.
using System;
using System.Globalization;

namespace UnityEngine {
	public struct Ray {
		Vector3 _origin;
		Vector3 _direction;

		public Ray(Vector3 origin, Vector3 direction) { _origin = origin; _direction = direction.normalized; }

		public Vector3 origin { get { return _origin; } set { _origin = value; } }
		public Vector3 direction { get { return _direction; } set { _direction = value.normalized; } }
		public override string ToString() => "Origin: " + _origin + ", Dir: " + _direction;
		public string ToString(string format) => "Origin: " + _origin.ToString(format) + ", Dir: " + _direction.ToString(format);
	}

	public struct Plane {
		Vector3 _normal;
		float _distance;

		public Plane(Vector3 inNormal, Vector3 inPoint) { _normal = inNormal.normalized; _distance = -Vector3.Dot(_normal, inPoint); }
		public Plane(Vector3 inNormal, float d) { _normal = inNormal.normalized; _distance = d; }
		public Plane(Vector3 a, Vector3 b, Vector3 c) { _normal = Vector3.Cross(b - a, c - a).normalized; _distance = -Vector3.Dot(_normal, a); }

		public Vector3 normal { get { return _normal; } set { _normal = value; } }
		public float distance { get { return _distance; } set { _distance = value; } }
		public Plane flipped => new Plane(-_normal, -_distance);

		public void Flip() { _normal = -_normal; _distance = -_distance; }
		public void Translate(Vector3 translation) { _distance += Vector3.Dot(_normal, translation); }
		public bool Raycast(Ray ray, out float enter) {
			float vdot = Vector3.Dot(ray.direction, _normal);
			float ndot = -Vector3.Dot(ray.origin, _normal) - _distance;
			if (Mathf.Approximately(vdot, 0f)) { enter = 0f; return false; }
			enter = ndot / vdot;
			return enter > 0f;
		}
		public override string ToString() =>
			"(normal:" + _normal + ", distance:" + _distance.ToString("F1", CultureInfo.InvariantCulture) + ")";
	}
}
