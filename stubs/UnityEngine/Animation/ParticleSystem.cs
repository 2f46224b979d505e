// Stand-in for the Unity engine: ParticleSystem (playing state, module settings and the particle buffer kept as state; nothing is emitted or simulated).
using System;

namespace UnityEngine
{
	public enum ParticleSystemGradientMode
	{
		Color = 0
	}

	public class ParticleSystem : Component
	{
		bool playing;
		Particle[] particles = new Particle[0];

		// Module settings; the module structs read and write these, as Unity's modules do their system's.
		MinMaxGradient startColor = new MinMaxGradient(new Color(1f, 1f, 1f, 1f));
		int maxParticles = 1000;
		Vector3 shapeScale = new Vector3(1f, 1f, 1f);
		bool velocityEnabled;
		MinMaxCurve velocityX, velocityY, velocityZ;

		public MainModule main { get { return new MainModule(this); } }
		public ShapeModule shape { get { return new ShapeModule(this); } }
		public VelocityOverLifetimeModule velocityOverLifetime { get { return new VelocityOverLifetimeModule(this); } }

		public void Play()
		{
			playing = true;
		}

		public void Stop()
		{
			playing = false;
		}

		/// <summary>Removes every live particle.</summary>
		public void Clear()
		{
			particles = new Particle[0];
		}

		/// <summary>Copies the live particles into the array and answers how many were copied.</summary>
		public int GetParticles(Particle[] buffer)
		{
			int count = Math.Min(buffer.Length, particles.Length);
			Array.Copy(particles, buffer, count);
			return count;
		}

		/// <summary>The first size entries of the array become the live particles (at most maxParticles).</summary>
		public void SetParticles(Particle[] buffer, int size)
		{
			int count = Math.Max(0, Math.Min(Math.Min(size, buffer.Length), maxParticles));
			particles = new Particle[count];
			Array.Copy(buffer, particles, count);
		}

		public struct Particle
		{
			public Vector3 position;
		}

		public struct MinMaxCurve
		{
			public float constantMax;
		}

		public struct MinMaxGradient
		{
			public ParticleSystemGradientMode mode;
			public Color color;
			public Color colorMin;

			/// <summary>A single constant color: mode Color, the color in color and colorMin left black, as in Unity.</summary>
			public MinMaxGradient(Color color)
			{
				mode = ParticleSystemGradientMode.Color;
				this.color = color;
				colorMin = new Color(0f, 0f, 0f, 1f);
			}

			public static implicit operator MinMaxGradient(Color color)
			{
				return new MinMaxGradient(color);
			}
		}

		public struct MainModule
		{
			readonly ParticleSystem system;

			internal MainModule(ParticleSystem system)
			{
				this.system = system;
			}

			public MinMaxGradient startColor
			{
				get { return system.startColor; }
				set { system.startColor = value; }
			}

			public int maxParticles
			{
				get { return system.maxParticles; }
				set { system.maxParticles = value; }
			}
		}

		public struct ShapeModule
		{
			readonly ParticleSystem system;

			internal ShapeModule(ParticleSystem system)
			{
				this.system = system;
			}

			public Vector3 scale
			{
				get { return system.shapeScale; }
				set { system.shapeScale = value; }
			}
		}

		public struct VelocityOverLifetimeModule
		{
			readonly ParticleSystem system;

			internal VelocityOverLifetimeModule(ParticleSystem system)
			{
				this.system = system;
			}

			public bool enabled
			{
				get { return system.velocityEnabled; }
				set { system.velocityEnabled = value; }
			}

			public MinMaxCurve x
			{
				get { return system.velocityX; }
				set { system.velocityX = value; }
			}

			public MinMaxCurve y
			{
				get { return system.velocityY; }
				set { system.velocityY = value; }
			}

			public MinMaxCurve z
			{
				get { return system.velocityZ; }
				set { system.velocityZ = value; }
			}
		}
	}
}
