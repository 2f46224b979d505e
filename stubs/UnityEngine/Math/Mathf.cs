// Stand-in for the Unity engine: Mathf (float maths helpers in degrees and radians).
using System;

namespace UnityEngine
{
	public static class Mathf
	{
		public const float Infinity = float.PositiveInfinity;
		public const float Deg2Rad = (float)(Math.PI / 180.0);
		public const float Rad2Deg = (float)(180.0 / Math.PI);
		public static readonly float Epsilon = float.Epsilon;

		public static float Sin(float f) { return (float)Math.Sin(f); }
		public static float Cos(float f) { return (float)Math.Cos(f); }
		public static float Acos(float f) { return (float)Math.Acos(f); }
		public static float Atan(float f) { return (float)Math.Atan(f); }
		public static float Atan2(float y, float x) { return (float)Math.Atan2(y, x); }
		public static float Sqrt(float f) { return (float)Math.Sqrt(f); }

		public static float Abs(float f) { return Math.Abs(f); }
		public static int Abs(int value) { return Math.Abs(value); }

		public static float Min(float a, float b) { return a < b ? a : b; }
		public static int Min(int a, int b) { return a < b ? a : b; }

		public static float Max(float a, float b) { return a > b ? a : b; }
		public static int Max(int a, int b) { return a > b ? a : b; }

		// 1 for zero and positive values, -1 for negative ones.
		public static float Sign(float f) { return f >= 0f ? 1f : -1f; }

		public static float Round(float f) { return (float)Math.Round(f, MidpointRounding.ToEven); }
		public static int RoundToInt(float f) { return (int)Math.Round(f, MidpointRounding.ToEven); }

		// Checks below min first, then above max.
		public static float Clamp(float value, float min, float max)
		{
			if (value < min)
			{
				value = min;
			}
			else if (value > max)
			{
				value = max;
			}
			return value;
		}

		public static int Clamp(int value, int min, int max)
		{
			if (value < min)
			{
				value = min;
			}
			else if (value > max)
			{
				value = max;
			}
			return value;
		}

		public static float Clamp01(float value)
		{
			if (value < 0f)
			{
				return 0f;
			}
			if (value > 1f)
			{
				return 1f;
			}
			return value;
		}

		public static float Lerp(float a, float b, float t)
		{
			return a + (b - a) * Clamp01(t);
		}

		public static float LerpUnclamped(float a, float b, float t)
		{
			return a + (b - a) * t;
		}

		// Lerp between angles in degrees the short way round.
		public static float LerpAngle(float a, float b, float t)
		{
			float delta = Repeat(b - a, 360f);
			if (delta > 180f)
			{
				delta -= 360f;
			}
			return a + delta * Clamp01(t);
		}

		public static float MoveTowards(float current, float target, float maxDelta)
		{
			if (Math.Abs(target - current) <= maxDelta)
			{
				return target;
			}
			return current + Sign(target - current) * maxDelta;
		}

		// Wraps t into [0, length).
		public static float Repeat(float t, float length)
		{
			return Clamp(t - (float)Math.Floor(t / length) * length, 0f, length);
		}

		// Goes from 0 up to length and back down as t grows.
		public static float PingPong(float t, float length)
		{
			t = Repeat(t, length * 2f);
			return length - Math.Abs(t - length);
		}

		public static bool Approximately(float a, float b)
		{
			return Math.Abs(b - a) < Math.Max(1E-06f * Math.Max(Math.Abs(a), Math.Abs(b)), Epsilon * 8f);
		}

		// sRGB transfer curve, gamma to linear.
		public static float GammaToLinearSpace(float value)
		{
			if (value <= 0.04045f)
			{
				return value / 12.92f;
			}
			return (float)Math.Pow((value + 0.055) / 1.055, 2.4);
		}

		// sRGB transfer curve, linear to gamma.
		public static float LinearToGammaSpace(float value)
		{
			if (value <= 0.0031308f)
			{
				return value * 12.92f;
			}
			return (float)(1.055 * Math.Pow(value, 1.0 / 2.4) - 0.055);
		}

		// Smooth 2D gradient noise, about 0.5 on average and within [0, 1]; the same for the same input.
		public static float PerlinNoise(float x, float y)
		{
			int x0 = (int)Math.Floor(x);
			int y0 = (int)Math.Floor(y);
			float fx = x - x0;
			float fy = y - y0;
			float n00 = GradientDot(x0, y0, fx, fy);
			float n10 = GradientDot(x0 + 1, y0, fx - 1f, fy);
			float n01 = GradientDot(x0, y0 + 1, fx, fy - 1f);
			float n11 = GradientDot(x0 + 1, y0 + 1, fx - 1f, fy - 1f);
			float u = Fade(fx);
			float v = Fade(fy);
			float nx0 = n00 + (n10 - n00) * u;
			float nx1 = n01 + (n11 - n01) * u;
			float n = nx0 + (nx1 - nx0) * v;
			return Clamp01(0.5f + n * 0.70710678f);
		}

		private static float Fade(float t)
		{
			return t * t * t * (t * (t * 6f - 15f) + 10f);
		}

		// Dot product of the lattice point's pseudo-random unit gradient with the offset (dx, dy).
		private static float GradientDot(int ix, int iy, float dx, float dy)
		{
			uint h = (uint)ix * 0x8DA6B343u ^ (uint)iy * 0xD8163841u;
			h ^= h >> 15;
			h *= 0x2C1B3C6Du;
			h ^= h >> 12;
			h *= 0x297A2D39u;
			h ^= h >> 15;
			double angle = (h & 0xFFFF) / 65536.0 * 2.0 * Math.PI;
			return (float)(Math.Cos(angle) * dx + Math.Sin(angle) * dy);
		}
	}
}
