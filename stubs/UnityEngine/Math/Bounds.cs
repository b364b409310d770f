// Stand-in for Unity's UnityEngine math types (no Unity code): real math, written from the documented behaviour.
using System;

namespace UnityEngine {
	public struct Bounds : IEquatable<Bounds> {
		Vector3 _center;
		Vector3 _extents;

		public Bounds(Vector3 center, Vector3 size) { _center = center; _extents = size * 0.5f; }

		public Vector3 center { get { return _center; } set { _center = value; } }
		public Vector3 size { get { return _extents * 2f; } set { _extents = value * 0.5f; } }
		public Vector3 min { get { return _center - _extents; } set { SetMinMax(value, max); } }
		public Vector3 max { get { return _center + _extents; } set { SetMinMax(min, value); } }

		public void SetMinMax(Vector3 min, Vector3 max) {
			_extents = (max - min) * 0.5f;
			_center = min + _extents;
		}
		public void Encapsulate(Vector3 point) { SetMinMax(Vector3.Min(min, point), Vector3.Max(max, point)); }
		public void Encapsulate(Bounds bounds) {
			Encapsulate(bounds._center - bounds._extents);
			Encapsulate(bounds._center + bounds._extents);
		}
		public void Expand(float amount) { amount *= 0.5f; _extents += new Vector3(amount, amount, amount); }
		public void Expand(Vector3 amount) { _extents += amount * 0.5f; }
		public bool Contains(Vector3 point) {
			Vector3 lo = min, hi = max;
			return point.x >= lo.x && point.x <= hi.x && point.y >= lo.y && point.y <= hi.y && point.z >= lo.z && point.z <= hi.z;
		}
		public bool Intersects(Bounds bounds) {
			Vector3 lo = min, hi = max, blo = bounds.min, bhi = bounds.max;
			return lo.x <= bhi.x && hi.x >= blo.x && lo.y <= bhi.y && hi.y >= blo.y && lo.z <= bhi.z && hi.z >= blo.z;
		}
		public bool IntersectRay(Ray ray) { float d; return IntersectRay(ray, out d); }
		public bool IntersectRay(Ray ray, out float distance) {
			Vector3 lo = min, hi = max, o = ray.origin, dir = ray.direction;
			float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
			for (int i = 0; i < 3; i++) {
				if (Math.Abs(dir[i]) < 1e-12f) {
					if (o[i] < lo[i] || o[i] > hi[i]) { distance = 0f; return false; }
				} else {
					float t1 = (lo[i] - o[i]) / dir[i], t2 = (hi[i] - o[i]) / dir[i];
					if (t1 > t2) { float t = t1; t1 = t2; t2 = t; }
					tMin = Math.Max(tMin, t1);
					tMax = Math.Min(tMax, t2);
				}
			}
			if (tMax < tMin || tMax < 0f) { distance = 0f; return false; }
			distance = tMin > 0f ? tMin : 0f;
			return true;
		}

		public static bool operator ==(Bounds lhs, Bounds rhs) => lhs._center == rhs._center && lhs._extents == rhs._extents;
		public static bool operator !=(Bounds lhs, Bounds rhs) => !(lhs == rhs);
		public bool Equals(Bounds other) => _center.Equals(other._center) && _extents.Equals(other._extents);
		public override bool Equals(object other) => other is Bounds b && Equals(b);
		public override int GetHashCode() => _center.GetHashCode() ^ (_extents.GetHashCode() << 2);
		public override string ToString() => "Center: " + _center + ", Extents: " + _extents;
		public string ToString(string format) => "Center: " + _center.ToString(format) + ", Extents: " + _extents.ToString(format);
	}
}
