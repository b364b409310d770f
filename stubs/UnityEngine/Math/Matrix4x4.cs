// Stand-in for Unity's UnityEngine math types (no Unity code): real math, written from the documented behaviour.
using System;
using System.Globalization;

namespace UnityEngine {
	public struct Matrix4x4 : IEquatable<Matrix4x4> {
		// Fields in column-major order, as Unity lays them out: index = row + column * 4.
		public float m00, m10, m20, m30;
		public float m01, m11, m21, m31;
		public float m02, m12, m22, m32;
		public float m03, m13, m23, m33;

		public Matrix4x4(Vector4 column0, Vector4 column1, Vector4 column2, Vector4 column3) {
			m00 = column0.x; m10 = column0.y; m20 = column0.z; m30 = column0.w;
			m01 = column1.x; m11 = column1.y; m21 = column1.z; m31 = column1.w;
			m02 = column2.x; m12 = column2.y; m22 = column2.z; m32 = column2.w;
			m03 = column3.x; m13 = column3.y; m23 = column3.z; m33 = column3.w;
		}

		public float this[int row, int column] {
			get { return this[row + column * 4]; }
			set { this[row + column * 4] = value; }
		}
		public float this[int index] {
			get {
				switch (index) {
					case 0: return m00; case 1: return m10; case 2: return m20; case 3: return m30;
					case 4: return m01; case 5: return m11; case 6: return m21; case 7: return m31;
					case 8: return m02; case 9: return m12; case 10: return m22; case 11: return m32;
					case 12: return m03; case 13: return m13; case 14: return m23; case 15: return m33;
					default: throw new IndexOutOfRangeException("Invalid matrix index!");
				}
			}
			set {
				switch (index) {
					case 0: m00 = value; break; case 1: m10 = value; break; case 2: m20 = value; break; case 3: m30 = value; break;
					case 4: m01 = value; break; case 5: m11 = value; break; case 6: m21 = value; break; case 7: m31 = value; break;
					case 8: m02 = value; break; case 9: m12 = value; break; case 10: m22 = value; break; case 11: m32 = value; break;
					case 12: m03 = value; break; case 13: m13 = value; break; case 14: m23 = value; break; case 15: m33 = value; break;
					default: throw new IndexOutOfRangeException("Invalid matrix index!");
				}
			}
		}

		public static Matrix4x4 zero => new Matrix4x4();
		public static Matrix4x4 identity => new Matrix4x4 { m00 = 1f, m11 = 1f, m22 = 1f, m33 = 1f };

		public Vector4 GetColumn(int index) => new Vector4(this[0, index], this[1, index], this[2, index], this[3, index]);

		public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s) {
			Vector3 c0 = q * new Vector3(s.x, 0f, 0f), c1 = q * new Vector3(0f, s.y, 0f), c2 = q * new Vector3(0f, 0f, s.z);
			return new Matrix4x4(new Vector4(c0.x, c0.y, c0.z, 0f), new Vector4(c1.x, c1.y, c1.z, 0f),
				new Vector4(c2.x, c2.y, c2.z, 0f), new Vector4(pos.x, pos.y, pos.z, 1f));
		}
		public static Matrix4x4 Translate(Vector3 vector) => TRS(vector, Quaternion.identity, Vector3.one);
		public static Matrix4x4 Rotate(Quaternion q) => TRS(Vector3.zero, q, Vector3.one);
		public static Matrix4x4 Scale(Vector3 vector) => TRS(Vector3.zero, Quaternion.identity, vector);

		public Matrix4x4 inverse {
			get {
				double[] c = Adjugate(this);
				double det = m00 * c[0] + m01 * c[1] + m02 * c[2] + m03 * c[3];
				if (det == 0.0 || double.IsNaN(det)) return zero;
				Matrix4x4 inv = new Matrix4x4();
				// inverse = adjugate / det.
				for (int i = 0; i < 16; i++) inv[i] = (float)(c[i] / det);
				return inv;
			}
		}
		public static Matrix4x4 Inverse(Matrix4x4 m) => m.inverse;
		// Returns the adjugate (transposed cofactor matrix) in column-major order, in double precision.
		static double[] Adjugate(Matrix4x4 m) {
			double[] a = new double[16];
			for (int i = 0; i < 16; i++) a[i] = m[i];
			double[] adj = new double[16];
			for (int r = 0; r < 4; r++) {
				for (int c = 0; c < 4; c++) {
					double[] minor = new double[9];
					int k = 0;
					for (int rr = 0; rr < 4; rr++) {
						if (rr == r) continue;
						for (int cc = 0; cc < 4; cc++) {
							if (cc == c) continue;
							minor[k++] = a[rr + cc * 4];
						}
					}
					double det3 = minor[0] * (minor[4] * minor[8] - minor[5] * minor[7])
						- minor[1] * (minor[3] * minor[8] - minor[5] * minor[6])
						+ minor[2] * (minor[3] * minor[7] - minor[4] * minor[6]);
					double cof = ((r + c) & 1) == 0 ? det3 : -det3;
					adj[c + r * 4] = cof; // adjugate[c, r] = cofactor(r, c)
				}
			}
			return adj;
		}

		public Vector3 lossyScale => new Vector3(((Vector3)GetColumn(0)).magnitude, ((Vector3)GetColumn(1)).magnitude, ((Vector3)GetColumn(2)).magnitude);
		public Quaternion rotation {
			get {
				Vector3 c0 = ((Vector3)GetColumn(0)).normalized, c1 = ((Vector3)GetColumn(1)).normalized, c2 = ((Vector3)GetColumn(2)).normalized;
				if (Vector3.Dot(Vector3.Cross(c0, c1), c2) < 0f) c0 = -c0;
				return Quaternion.FromBasis(c0, c1, c2);
			}
		}

		public Vector3 MultiplyPoint3x4(Vector3 p) => new Vector3(
			m00 * p.x + m01 * p.y + m02 * p.z + m03,
			m10 * p.x + m11 * p.y + m12 * p.z + m13,
			m20 * p.x + m21 * p.y + m22 * p.z + m23);
		public Vector3 MultiplyVector(Vector3 v) => new Vector3(
			m00 * v.x + m01 * v.y + m02 * v.z,
			m10 * v.x + m11 * v.y + m12 * v.z,
			m20 * v.x + m21 * v.y + m22 * v.z);

		public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b) {
			Matrix4x4 r = new Matrix4x4();
			for (int row = 0; row < 4; row++)
				for (int col = 0; col < 4; col++)
					r[row, col] = a[row, 0] * b[0, col] + a[row, 1] * b[1, col] + a[row, 2] * b[2, col] + a[row, 3] * b[3, col];
			return r;
		}
		public static Vector4 operator *(Matrix4x4 m, Vector4 v) => new Vector4(
			m.m00 * v.x + m.m01 * v.y + m.m02 * v.z + m.m03 * v.w,
			m.m10 * v.x + m.m11 * v.y + m.m12 * v.z + m.m13 * v.w,
			m.m20 * v.x + m.m21 * v.y + m.m22 * v.z + m.m23 * v.w,
			m.m30 * v.x + m.m31 * v.y + m.m32 * v.z + m.m33 * v.w);
		public static bool operator ==(Matrix4x4 lhs, Matrix4x4 rhs) =>
			lhs.GetColumn(0) == rhs.GetColumn(0) && lhs.GetColumn(1) == rhs.GetColumn(1) && lhs.GetColumn(2) == rhs.GetColumn(2) && lhs.GetColumn(3) == rhs.GetColumn(3);
		public static bool operator !=(Matrix4x4 lhs, Matrix4x4 rhs) => !(lhs == rhs);

		public bool Equals(Matrix4x4 other) {
			for (int i = 0; i < 16; i++) if (!this[i].Equals(other[i])) return false;
			return true;
		}
		public override bool Equals(object other) => other is Matrix4x4 m && Equals(m);
		public override int GetHashCode() => GetColumn(0).GetHashCode() ^ (GetColumn(1).GetHashCode() << 2) ^ (GetColumn(2).GetHashCode() >> 2) ^ (GetColumn(3).GetHashCode() >> 1);
		public override string ToString() => ToString("F5");
		public string ToString(string format) {
			var sb = new System.Text.StringBuilder();
			for (int r = 0; r < 4; r++) {
				for (int c = 0; c < 4; c++) {
					if (c > 0) sb.Append('\t');
					sb.Append(this[r, c].ToString(format, CultureInfo.InvariantCulture));
				}
				sb.Append('\n');
			}
			return sb.ToString();
		}
	}
}
