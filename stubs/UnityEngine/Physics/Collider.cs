// Stand-in for the Unity engine: colliders (shape and state kept; no contacts are ever found) and the wheel collider with its ground hit.
namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled = true;
		public bool isTrigger;

		/// <summary>The world-space box around the shape; a point at the object's position for a shape with no size.</summary>
		public virtual Bounds bounds
		{
			get { return new Bounds(transform.position, Vector3.zero); }
		}

		public Vector3 ClosestPointOnBounds(Vector3 position)
		{
			Bounds b = bounds;
			Vector3 min = b.min, max = b.max;
			return new Vector3(Mathf.Clamp(position.x, min.x, max.x), Mathf.Clamp(position.y, min.y, max.y), Mathf.Clamp(position.z, min.z, max.z));
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = new Vector3(1f, 1f, 1f);

		/// <summary>The box's corners carried to world space through the transform, boxed again along the world axes.</summary>
		public override Bounds bounds
		{
			get
			{
				Vector3 half = size * 0.5f;
				Vector3 wMin = Vector3.zero, wMax = Vector3.zero;
				for (int i = 0; i < 8; i++)
				{
					Vector3 corner = center + new Vector3((i & 1) == 0 ? -half.x : half.x, (i & 2) == 0 ? -half.y : half.y, (i & 4) == 0 ? -half.z : half.z);
					Vector3 w = transform.TransformPoint(corner);
					wMin = i == 0 ? w : Vector3.Min(wMin, w);
					wMax = i == 0 ? w : Vector3.Max(wMax, w);
				}
				Bounds b = new Bounds();
				b.SetMinMax(wMin, wMax);
				return b;
			}
		}
	}

	public struct WheelHit
	{
		public Vector3 point;
	}

	public class WheelCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;
		public float suspensionDistance = 0.3f;
		public float motorTorque;
		public float brakeTorque;
		public float steerAngle;

		/// <summary>No physics runs, so the wheel never touches ground.</summary>
		public bool isGrounded { get { return false; } }

		/// <summary>The wheel does not turn without a simulation.</summary>
		public float rpm { get { return 0f; } }

		/// <summary>No physics runs, so there is never a ground hit.</summary>
		public bool GetGroundHit(out WheelHit hit)
		{
			hit = new WheelHit();
			return false;
		}

		/// <summary>An ungrounded wheel hangs at full suspension travel below its centre, turned by the steer angle.</summary>
		public void GetWorldPose(out Vector3 pos, out Quaternion quat)
		{
			pos = transform.TransformPoint(center) - transform.up * suspensionDistance;
			quat = transform.rotation * Quaternion.Euler(0f, steerAngle, 0f);
		}
	}
}
