// Stand-in for the Unity engine: Random (the engine's shared random numbers, here a seeded xorshift128 generator).
using System;

namespace UnityEngine
{
	public static class Random
	{
		// The generator's whole state; reading it and setting it back replays the same numbers.
		[Serializable]
		public struct State
		{
			internal uint s0;
			internal uint s1;
			internal uint s2;
			internal uint s3;
		}

		private static State current = Seeded(Environment.TickCount);

		public static void InitState(int seed)
		{
			current = Seeded(seed);
		}

		private static State Seeded(int seed)
		{
			State s = new State();
			s.s0 = (uint)seed;
			s.s1 = s.s0 * 1812433253u + 1u;
			s.s2 = s.s1 * 1812433253u + 1u;
			s.s3 = s.s2 * 1812433253u + 1u;
			if ((s.s0 | s.s1 | s.s2 | s.s3) == 0u)
			{
				s.s3 = 1u;
			}
			return s;
		}

		private static uint NextUInt()
		{
			uint t = current.s0 ^ (current.s0 << 11);
			current.s0 = current.s1;
			current.s1 = current.s2;
			current.s2 = current.s3;
			current.s3 = current.s3 ^ (current.s3 >> 19) ^ t ^ (t >> 8);
			return current.s3;
		}

		// Uniform in [0, 1], both ends included.
		public static float value
		{
			get { return (NextUInt() & 0x7FFFFFu) / 8388607f; }
		}

		// Uniform in [min, max], both ends included.
		public static float Range(float min, float max)
		{
			return min + (max - min) * value;
		}

		// Uniform in [min, max): max is never returned unless it equals min. With max below min the
		// result lies in (max, min].
		public static int Range(int min, int max)
		{
			if (min == max)
			{
				return min;
			}
			if (max > min)
			{
				uint span = (uint)((long)max - min);
				return (int)(min + (long)(NextUInt() % span));
			}
			uint back = (uint)((long)min - max);
			return (int)(min - (long)(NextUInt() % back));
		}

		// Uniform point inside the circle of radius 1.
		public static Vector2 insideUnitCircle
		{
			get
			{
				while (true)
				{
					Vector2 p = new Vector2(value * 2f - 1f, value * 2f - 1f);
					if (p.sqrMagnitude <= 1f)
					{
						return p;
					}
				}
			}
		}

		// Uniform point inside the sphere of radius 1.
		public static Vector3 insideUnitSphere
		{
			get
			{
				while (true)
				{
					Vector3 p = new Vector3(value * 2f - 1f, value * 2f - 1f, value * 2f - 1f);
					if (p.sqrMagnitude <= 1f)
					{
						return p;
					}
				}
			}
		}

		// Uniformly distributed rotation.
		public static Quaternion rotation
		{
			get
			{
				double u1 = value;
				double u2 = value * 2.0 * Math.PI;
				double u3 = value * 2.0 * Math.PI;
				double a = Math.Sqrt(1.0 - u1);
				double b = Math.Sqrt(u1);
				return new Quaternion((float)(a * Math.Sin(u2)), (float)(a * Math.Cos(u2)), (float)(b * Math.Sin(u3)), (float)(b * Math.Cos(u3))).normalized;
			}
		}
	}
}
