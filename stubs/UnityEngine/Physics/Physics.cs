// Stand-in for the Unity engine: Physics queries (no physics world runs, so nothing is ever hit), and the hit and contact records.
using System;

namespace UnityEngine
{
	public enum QueryTriggerInteraction
	{
		UseGlobal = 0,
		Ignore = 1,
		Collide = 2
	}

	public struct RaycastHit
	{
		public Vector3 point;
		public Vector3 normal;
		public float distance;
		public Collider collider;

		public Transform transform { get { return collider != null ? collider.transform : null; } }
	}

	public struct ContactPoint
	{
		public Vector3 point;
		public Vector3 normal;
	}

	public class Collision
	{
		public Collider collider;
		public Vector3 relativeVelocity;
		public ContactPoint[] contacts = new ContactPoint[0];

		public GameObject gameObject { get { return collider != null ? collider.gameObject : null; } }
	}

	public class Physics
	{
		public const int DefaultRaycastLayers = -5;

		/// <summary>
		/// Every argument is ignored and hitInfo comes back all zero with a null collider and
		/// transform, unlike Unity, which fills it from the nearest collider the ray meets.
		/// </summary>
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
		{
			hitInfo = new RaycastHit();
			return false;
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			return Raycast(origin, direction, out hitInfo, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal);
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			RaycastHit hit;
			return Raycast(origin, direction, out hit, maxDistance, layerMask, queryTriggerInteraction);
		}

		public static bool Raycast(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			RaycastHit hit;
			return Raycast(ray.origin, ray.direction, out hit, maxDistance, layerMask, queryTriggerInteraction);
		}

		public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
		{
			Vector3 dir = end - start;
			return Raycast(start, dir, out hitInfo, dir.magnitude, layerMask, queryTriggerInteraction);
		}

		public static bool Linecast(Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers)
		{
			RaycastHit hit;
			return Linecast(start, end, out hit, layerMask, QueryTriggerInteraction.UseGlobal);
		}

		/// <summary>
		/// This answers a new empty array on every call, unlike Unity, which returns the colliders
		/// touching or inside the sphere.
		/// </summary>
		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = -1, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return new Collider[0];
		}

		/// <summary>No contacts are ever made, so ignoring a pair changes nothing.</summary>
		public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
		{
		}

		/// <summary>No contacts are ever made, so ignoring a pair of layers changes nothing.</summary>
		public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
		{
		}
	}
}
