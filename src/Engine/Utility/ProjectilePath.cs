/*
 * Models a projectile arc in a vertical plane as (horizontal distance, height) under constant
 * downward gravity. Each constructor derives initial velocity, flight time, peak height and time
 * to peak from a different set of inputs, and ProjectilePosition then samples the arc at any time.
 * Yi is the start height relative to the destination, so a path built from two points is back at
 * height 0 at Time.
 */
using UnityEngine;

namespace Engine.Utility
{
	public class ProjectilePath
	{
		public ProjectilePath(float time, Vector3 start, Vector3 destination, float gravity = 9.8f) // Vf squared = Vi sqaured + 2ad
		{
			// When time <= 0, every field keeps its default of zero.
			if(time > 0)
			{
				_Vi = new Vector2();
				Vector3 deltaD = destination - start;
				_gravity = gravity;
				_time = time;
				_Yi = -deltaD.y;
				deltaD.y = 0;
				_distance = deltaD.magnitude;
				_Vi.x = _distance / _time;
				// Chosen so that the height at _time is 0; e.g. Yi 0, time 2 and g 9.8 give Vi.y
				// 9.8 and a peak height of 4.9.
				_Vi.y = (0.5f * _gravity * (_time * _time) - _Yi) / _time;
				_maxHeight = _Vi.y * _Vi.y / (2 * _gravity) + _Yi;
				_maxHeightTime = _Vi.y / _gravity;
			}
		}

		public ProjectilePath(Vector3 start, Vector3 destination, float maxHeight, float gravity = 9.8f) // Vf squared = Vi sqaured + 2ad
		{
			if(maxHeight > 0)
			{
				_Vi = new Vector2();
				Vector3 deltaD = destination - start;
				_gravity = gravity;
				_Yi = -deltaD.y;
				deltaD.y = 0;
				_distance = deltaD.magnitude;
				// maxHeight is measured from the start, so the stored peak is relative to the
				// destination.
				_maxHeight = maxHeight + _Yi;
				_Vi.y = Mathf.Sqrt(2 * _gravity * (_maxHeight - _Yi));
				// The later root of height = 0; Max(0, ...) keeps the square root defined when the
				// peak lies below the destination.
				_time = (_Vi.y + Mathf.Sqrt(Mathf.Max(0, _Vi.y * _Vi.y + 2 * _gravity * _Yi))) / _gravity;
				_Vi.x = _distance / _time;
				_maxHeightTime = _Vi.y / _gravity;
			}
		}

		/// <summary>
		/// Yi and Vi are used directly; Time is taken as the later root of height = 0.
		/// </summary>
		public ProjectilePath(float Yi, Vector2 Vi, float gravity)
		{
			_Yi = Yi;
			_Vi = new Vector2(Vi.x, Vi.y);
			_gravity = gravity;
			_maxHeight = _Vi.y * _Vi.y / (2 * _gravity) + _Yi;
			_time = (_Vi.y + Mathf.Sqrt(_Vi.y * _Vi.y + 2 * _gravity * _Yi)) / _gravity;
			_distance = _Vi.x * _time;
			_maxHeightTime = _Vi.y / _gravity;
		}

		/// <summary>
		/// Returns (horizontal distance, height) at the given time; the time is not limited to
		/// 0..Time.
		/// </summary>
		public Vector2 ProjectilePosition(float time)
		{
			float distance = _Vi.x * time; // distance = Vx * t
			float height = 0.5f * -_gravity * time * time + _Vi.y * time + _Yi;	// Yf = Yi - (1/2) * g * t^2 + Viy * t
			return new Vector2(distance, height);
		}

		public float Yi
		{
			get
			{
				return _Yi;
			}
		}

		public Vector2 Vi
		{
			get
			{
				return new Vector2(_Vi.x, _Vi.y);
			}
		}

		public float Vix	// Alias to be consistent
		{
			get
			{
				return Vi.x;
			}
		}

		public float Viy
		{
			get
			{
				return Vi.y;
			}
		}

		public float Gravity
		{
			get
			{
				return _gravity;
			}
		}

		public float MaxHeight
		{
			get
			{
				return _maxHeight;
			}
		}

		public float Distance
		{
			get
			{
				return _distance;
			}
		}

		public float Time
		{
			get
			{
				return _time;
			}
		}

		public float TimeAtMaxHeight
		{
			get
			{
				return _maxHeightTime;
			}
		}

		private float _Yi;
		private Vector2 _Vi;
		private float _gravity;
		private float _maxHeight;
		private float _distance;
		private float _time;
		private float _maxHeightTime;
	}
}
