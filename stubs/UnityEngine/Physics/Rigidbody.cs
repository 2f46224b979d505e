// Stand-in for the Unity engine: Rigidbody (body state kept; forces change the velocities directly, nothing is simulated).
using System;

namespace UnityEngine
{
	public enum ForceMode
	{
		Force = 0,
		Impulse = 1,
		VelocityChange = 2,
		Acceleration = 5
	}

	[Flags]
	public enum RigidbodyConstraints
	{
		None = 0,
		FreezePosition = 14
	}

	public enum RigidbodyInterpolation
	{
		None = 0,
		Interpolate = 1
	}

	public class Rigidbody : Component
	{
		Vector3 m_Velocity;
		Vector3 m_AngularVelocity;

		public float mass = 1f;
		public float drag;
		public float angularDrag = 0.05f;
		public bool useGravity = true;
		public bool isKinematic;
		public bool detectCollisions = true;
		public float maxAngularVelocity = 7f;
		public RigidbodyConstraints constraints;
		public RigidbodyInterpolation interpolation;
		public Vector3 centerOfMass;

		public Vector3 velocity
		{
			get { return m_Velocity; }
			set { m_Velocity = value; }
		}

		public Vector3 angularVelocity
		{
			get { return m_AngularVelocity; }
			set { m_AngularVelocity = value.magnitude > maxAngularVelocity ? value.normalized * maxAngularVelocity : value; }
		}

		public Vector3 position
		{
			get { return transform.position; }
			set { transform.position = value; }
		}

		public Quaternion rotation
		{
			get { return transform.rotation; }
			set { transform.rotation = value; }
		}

		public Vector3 worldCenterOfMass
		{
			get { return transform.TransformPoint(centerOfMass); }
		}

		/// <summary>
		/// The transform moves at once, unlike Unity, where the body is carried to the position
		/// during the next physics step.
		/// </summary>
		public void MovePosition(Vector3 position)
		{
			transform.position = position;
		}

		public void MoveRotation(Quaternion rot)
		{
			transform.rotation = rot;
		}

		public void Sleep()
		{
			m_Velocity = Vector3.zero;
			m_AngularVelocity = Vector3.zero;
		}

		// The change in velocity one physics step of this force makes.
		Vector3 Change(Vector3 force, ForceMode mode)
		{
			// A mass of zero or less counts as 1 so the division stays finite; Unity does not let
			// a body's mass fall to zero.
			float m = mass > 0f ? mass : 1f;
			switch (mode)
			{
				case ForceMode.Force: return force * (Time.fixedDeltaTime / m);
				case ForceMode.Acceleration: return force * Time.fixedDeltaTime;
				case ForceMode.Impulse: return force / m;
				default: return force;
			}
		}

		public void AddForce(Vector3 force, ForceMode mode)
		{
			if (isKinematic)
				return;
			// Velocity changes at once and frozen axes in constraints are not respected, unlike
			// Unity, which applies added forces in the next physics step and keeps constrained
			// axes still.
			velocity = m_Velocity + Change(force, mode);
		}

		public void AddForce(Vector3 force)
		{
			AddForce(force, ForceMode.Force);
		}

		public void AddForce(float x, float y, float z, ForceMode mode)
		{
			AddForce(new Vector3(x, y, z), mode);
		}

		// Torque turns into angular velocity as on a body of unit inertia per unit mass.
		public void AddTorque(Vector3 torque, ForceMode mode)
		{
			if (isKinematic)
				return;
			angularVelocity = m_AngularVelocity + Change(torque, mode);
		}

		public void AddTorque(Vector3 torque)
		{
			AddTorque(torque, ForceMode.Force);
		}

		public void AddTorque(float x, float y, float z)
		{
			AddTorque(new Vector3(x, y, z), ForceMode.Force);
		}

		public void AddRelativeTorque(Vector3 torque, ForceMode mode)
		{
			AddTorque(transform.TransformDirection(torque), mode);
		}

		public void AddRelativeTorque(Vector3 torque)
		{
			AddRelativeTorque(torque, ForceMode.Force);
		}

		public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode)
		{
			AddForce(force, mode);
			AddTorque(Vector3.Cross(position - worldCenterOfMass, force), mode);
		}

		public void AddForceAtPosition(Vector3 force, Vector3 position)
		{
			AddForceAtPosition(force, position, ForceMode.Force);
		}

		/// <summary>A push away from the explosion, fading linearly to nothing at the radius (no fade for radius 0); the upwards modifier lowers the explosion point.</summary>
		public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier, ForceMode mode)
		{
			Vector3 centre = worldCenterOfMass;
			Vector3 origin = explosionPosition - Vector3.up * upwardsModifier;
			Vector3 offset = centre - origin;
			float distance = Vector3.Distance(centre, explosionPosition);
			if (explosionRadius > 0f && distance > explosionRadius)
				return;
			float scale = explosionRadius > 0f ? 1f - distance / explosionRadius : 1f;
			AddForce(offset.normalized * (explosionForce * scale), mode);
		}

		public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier)
		{
			AddExplosionForce(explosionForce, explosionPosition, explosionRadius, upwardsModifier, ForceMode.Force);
		}
	}
}
