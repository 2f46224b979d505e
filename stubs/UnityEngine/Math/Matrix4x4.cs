// Stand-in for the Unity engine: Matrix4x4 (4x4 transform matrix acting on column vectors; mRC is row R, column C).
using System;

namespace UnityEngine
{
	public struct Matrix4x4
	{
		public float m00, m10, m20, m30;
		public float m01, m11, m21, m31;
		public float m02, m12, m22, m32;
		public float m03, m13, m23, m33;

		public float this[int row, int column]
		{
			get { return this[row + column * 4]; }
			set { this[row + column * 4] = value; }
		}

		// Column-major index: 0..3 is the first column.
		public float this[int index]
		{
			get
			{
				switch (index)
				{
					case 0: return m00;
					case 1: return m10;
					case 2: return m20;
					case 3: return m30;
					case 4: return m01;
					case 5: return m11;
					case 6: return m21;
					case 7: return m31;
					case 8: return m02;
					case 9: return m12;
					case 10: return m22;
					case 11: return m32;
					case 12: return m03;
					case 13: return m13;
					case 14: return m23;
					case 15: return m33;
					// Unity throws this same exception type for an out-of-range index, but with
					// its own message text.
					default: throw new IndexOutOfRangeException("A 4x4 matrix has elements 0 to 15.");
				}
			}
			set
			{
				switch (index)
				{
					case 0: m00 = value; break;
					case 1: m10 = value; break;
					case 2: m20 = value; break;
					case 3: m30 = value; break;
					case 4: m01 = value; break;
					case 5: m11 = value; break;
					case 6: m21 = value; break;
					case 7: m31 = value; break;
					case 8: m02 = value; break;
					case 9: m12 = value; break;
					case 10: m22 = value; break;
					case 11: m32 = value; break;
					case 12: m03 = value; break;
					case 13: m13 = value; break;
					case 14: m23 = value; break;
					case 15: m33 = value; break;
					default: throw new IndexOutOfRangeException("A 4x4 matrix has elements 0 to 15.");
				}
			}
		}

		public static Matrix4x4 zero { get { return new Matrix4x4(); } }

		public static Matrix4x4 identity
		{
			get
			{
				Matrix4x4 m = new Matrix4x4();
				m.m00 = 1f;
				m.m11 = 1f;
				m.m22 = 1f;
				m.m33 = 1f;
				return m;
			}
		}

		// Translation, then rotation, then scale, applied to a point as T * R * S.
		public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
		{
			Quaternion n = q.normalized;
			float xx = n.x * n.x, yy = n.y * n.y, zz = n.z * n.z;
			float xy = n.x * n.y, xz = n.x * n.z, yz = n.y * n.z;
			float wx = n.w * n.x, wy = n.w * n.y, wz = n.w * n.z;
			Matrix4x4 m = new Matrix4x4();
			m.m00 = (1f - 2f * (yy + zz)) * s.x;
			m.m10 = 2f * (xy + wz) * s.x;
			m.m20 = 2f * (xz - wy) * s.x;
			m.m01 = 2f * (xy - wz) * s.y;
			m.m11 = (1f - 2f * (xx + zz)) * s.y;
			m.m21 = 2f * (yz + wx) * s.y;
			m.m02 = 2f * (xz + wy) * s.z;
			m.m12 = 2f * (yz - wx) * s.z;
			m.m22 = (1f - 2f * (xx + yy)) * s.z;
			m.m03 = pos.x;
			m.m13 = pos.y;
			m.m23 = pos.z;
			m.m33 = 1f;
			return m;
		}

		// Full point transform with the projective divide.
		public Vector3 MultiplyPoint(Vector3 point)
		{
			float x = m00 * point.x + m01 * point.y + m02 * point.z + m03;
			float y = m10 * point.x + m11 * point.y + m12 * point.z + m13;
			float z = m20 * point.x + m21 * point.y + m22 * point.z + m23;
			float w = m30 * point.x + m31 * point.y + m32 * point.z + m33;
			w = 1f / w;
			return new Vector3(x * w, y * w, z * w);
		}

		// Direction transform: no translation.
		public Vector3 MultiplyVector(Vector3 vector)
		{
			return new Vector3(
				m00 * vector.x + m01 * vector.y + m02 * vector.z,
				m10 * vector.x + m11 * vector.y + m12 * vector.z,
				m20 * vector.x + m21 * vector.y + m22 * vector.z);
		}

		public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
		{
			Matrix4x4 r = new Matrix4x4();
			for (int row = 0; row < 4; row++)
			{
				for (int col = 0; col < 4; col++)
				{
					float sum = 0f;
					for (int k = 0; k < 4; k++)
					{
						sum += a[row, k] * b[k, col];
					}
					r[row, col] = sum;
				}
			}
			return r;
		}

		// Determinant by expansion along the first row of 3x3 minors.
		public float determinant
		{
			get
			{
				double det = 0.0;
				for (int col = 0; col < 4; col++)
				{
					double minor = Minor3(col);
					det += (col % 2 == 0 ? 1.0 : -1.0) * this[0, col] * minor;
				}
				return (float)det;
			}
		}

		// Determinant of the 3x3 matrix left after removing row 0 and the given column.
		private double Minor3(int skipCol)
		{
			int[] c = new int[3];
			int n = 0;
			for (int col = 0; col < 4; col++)
			{
				if (col != skipCol)
				{
					c[n++] = col;
				}
			}
			double a = this[1, c[0]], b = this[1, c[1]], d = this[1, c[2]];
			double e = this[2, c[0]], f = this[2, c[1]], g = this[2, c[2]];
			double h = this[3, c[0]], i = this[3, c[1]], j = this[3, c[2]];
			return a * (f * j - g * i) - b * (e * j - g * h) + d * (e * i - f * h);
		}

		// General inverse by Gauss-Jordan elimination; a singular matrix gives zero.
		public Matrix4x4 inverse
		{
			get
			{
				double[,] a = new double[4, 8];
				for (int row = 0; row < 4; row++)
				{
					for (int col = 0; col < 4; col++)
					{
						a[row, col] = this[row, col];
					}
					a[row, row + 4] = 1.0;
				}
				for (int col = 0; col < 4; col++)
				{
					int pivot = col;
					for (int row = col + 1; row < 4; row++)
					{
						if (Math.Abs(a[row, col]) > Math.Abs(a[pivot, col]))
						{
							pivot = row;
						}
					}
					if (Math.Abs(a[pivot, col]) < 1e-12)
					{
						return zero;
					}
					if (pivot != col)
					{
						for (int k = 0; k < 8; k++)
						{
							double t = a[col, k];
							a[col, k] = a[pivot, k];
							a[pivot, k] = t;
						}
					}
					double div = a[col, col];
					for (int k = 0; k < 8; k++)
					{
						a[col, k] /= div;
					}
					for (int row = 0; row < 4; row++)
					{
						if (row == col)
						{
							continue;
						}
						double f = a[row, col];
						if (f == 0.0)
						{
							continue;
						}
						for (int k = 0; k < 8; k++)
						{
							a[row, k] -= f * a[col, k];
						}
					}
				}
				Matrix4x4 r = new Matrix4x4();
				for (int row = 0; row < 4; row++)
				{
					for (int col = 0; col < 4; col++)
					{
						r[row, col] = (float)a[row, col + 4];
					}
				}
				return r;
			}
		}

		public override string ToString()
		{
			return Row(0) + "\n" + Row(1) + "\n" + Row(2) + "\n" + Row(3) + "\n";
		}

		private string Row(int row)
		{
			System.Globalization.CultureInfo inv = System.Globalization.CultureInfo.InvariantCulture;
			return this[row, 0].ToString("F5", inv) + "\t" + this[row, 1].ToString("F5", inv) + "\t" + this[row, 2].ToString("F5", inv) + "\t" + this[row, 3].ToString("F5", inv);
		}
	}
}
