// Stand-in for Unity's UnityEngine math types (no Unity code): real math, written from the documented behaviour.
using System;
using System.Globalization;

namespace UnityEngine {
	public struct Rect : IEquatable<Rect> {
		float _x, _y, _width, _height;

		public Rect(float x, float y, float width, float height) { _x = x; _y = y; _width = width; _height = height; }
		public Rect(Vector2 position, Vector2 size) { _x = position.x; _y = position.y; _width = size.x; _height = size.y; }
		public Rect(Rect source) { _x = source._x; _y = source._y; _width = source._width; _height = source._height; }

		public static Rect zero => new Rect(0f, 0f, 0f, 0f);
		public void Set(float x, float y, float width, float height) { _x = x; _y = y; _width = width; _height = height; }

		public float x { get { return _x; } set { _x = value; } }
		public float y { get { return _y; } set { _y = value; } }
		public float width { get { return _width; } set { _width = value; } }
		public float height { get { return _height; } set { _height = value; } }
		public Vector2 position { get { return new Vector2(_x, _y); } set { _x = value.x; _y = value.y; } }
		public Vector2 size { get { return new Vector2(_width, _height); } set { _width = value.x; _height = value.y; } }
		public Vector2 center {
			get { return new Vector2(_x + _width / 2f, _y + _height / 2f); }
			set { _x = value.x - _width / 2f; _y = value.y - _height / 2f; }
		}
		public Vector2 min { get { return new Vector2(xMin, yMin); } set { xMin = value.x; yMin = value.y; } }
		public Vector2 max { get { return new Vector2(xMax, yMax); } set { xMax = value.x; yMax = value.y; } }
		public float xMin { get { return _x; } set { float oldMax = xMax; _x = value; _width = oldMax - _x; } }
		public float yMin { get { return _y; } set { float oldMax = yMax; _y = value; _height = oldMax - _y; } }
		public float xMax { get { return _x + _width; } set { _width = value - _x; } }
		public float yMax { get { return _y + _height; } set { _height = value - _y; } }

		public bool Contains(Vector2 point) => point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;
		public bool Contains(Vector3 point) => point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;
		/// <summary>
		/// With allowInverse a rect of negative width or height is reordered first, so the edge
		/// that counts as inside is always the smaller coordinate; Unity instead keeps a point
		/// lying on xMin inside and one on xMax outside even when xMin is the larger, so points
		/// exactly on an edge of an inverted rect can differ.
		/// </summary>
		public bool Contains(Vector3 point, bool allowInverse) => allowInverse ? OrderMinMax(this).Contains(point) : Contains(point);
		public bool Overlaps(Rect other) => other.xMax > xMin && other.xMin < xMax && other.yMax > yMin && other.yMin < yMax;
		public bool Overlaps(Rect other, bool allowInverse) => allowInverse ? OrderMinMax(this).Overlaps(OrderMinMax(other)) : Overlaps(other);
		static Rect OrderMinMax(Rect r) {
			if (r.xMin > r.xMax) { float t = r.xMin; r.xMin = r.xMax; r.xMax = t; }
			if (r.yMin > r.yMax) { float t = r.yMin; r.yMin = r.yMax; r.yMax = t; }
			return r;
		}

		public static bool operator ==(Rect lhs, Rect rhs) => lhs._x == rhs._x && lhs._y == rhs._y && lhs._width == rhs._width && lhs._height == rhs._height;
		public static bool operator !=(Rect lhs, Rect rhs) => !(lhs == rhs);
		public bool Equals(Rect other) => _x.Equals(other._x) && _y.Equals(other._y) && _width.Equals(other._width) && _height.Equals(other._height);
		public override bool Equals(object other) => other is Rect r && Equals(r);
		public override int GetHashCode() => _x.GetHashCode() ^ (_width.GetHashCode() << 2) ^ (_y.GetHashCode() >> 2) ^ (_height.GetHashCode() >> 1);
		public override string ToString() => ToString("F2");
		public string ToString(string format) =>
			"(x:" + _x.ToString(format, CultureInfo.InvariantCulture) + ", y:" + _y.ToString(format, CultureInfo.InvariantCulture) +
			", width:" + _width.ToString(format, CultureInfo.InvariantCulture) + ", height:" + _height.ToString(format, CultureInfo.InvariantCulture) + ")";
	}
}
