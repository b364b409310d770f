// Stand-in for Unity's UnityEngine math types (no Unity code): real math, written from the documented behaviour.
using System;

namespace UnityEngine {
	public static class Random {
		static int _seed = Environment.TickCount;
		static System.Random _rng = new System.Random(_seed);

		public static int seed { get { return _seed; } set { InitState(value); } }
		public static void InitState(int seed) { _seed = seed; _rng = new System.Random(seed); }

		// Unity's value is in [0, 1] with both ends inclusive.
		public static float value => (float)(_rng.Next(0, 16777217) / 16777216.0);
		public static float Range(float min, float max) => min + (max - min) * value;
		public static int Range(int min, int max) {
			if (min < max) return _rng.Next(min, max);
			if (min == max) return min;
			return max + 1 + _rng.Next(0, min - max);
		}
		public static Quaternion rotation => rotationUniform;
		public static Quaternion rotationUniform {
			get {
				double u1 = _rng.NextDouble(), u2 = _rng.NextDouble() * 2 * Math.PI, u3 = _rng.NextDouble() * 2 * Math.PI;
				double a = Math.Sqrt(1 - u1), b = Math.Sqrt(u1);
				return new Quaternion((float)(a * Math.Sin(u2)), (float)(a * Math.Cos(u2)), (float)(b * Math.Sin(u3)), (float)(b * Math.Cos(u3)));
			}
		}
	}
}
