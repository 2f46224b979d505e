// Stand-in for the Unity engine: Camera (view settings kept as state, perspective screen/world conversions by plain maths, no rendering).
using System;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public float orthographicSize = 5f;
		public RenderTexture targetTexture;
		public Rect rect = new Rect(0f, 0f, 1f, 1f);
		public float[] layerCullDistances = new float[32];

		bool pixelRectSet;
		Rect fixedPixelRect;

		/// <summary>The first enabled camera tagged MainCamera in an active object, as Unity answers.</summary>
		public static Camera main
		{
			get
			{
				Camera[] all = Object.FindObjectsOfType<Camera>();
				for (int i = 0; i < all.Length; i++)
				{
					if (all[i].isActiveAndEnabled && all[i].CompareTag("MainCamera"))
						return all[i];
				}
				return null;
			}
		}

		public Rect pixelRect
		{
			get
			{
				if (pixelRectSet)
					return fixedPixelRect;
				float w = TargetWidth, h = TargetHeight;
				return new Rect(rect.x * w, rect.y * h, rect.width * w, rect.height * h);
			}
			// Once set, the pixel rectangle stays fixed even if the screen or target texture later
			// changes size, unlike Unity, where pixelRect always follows rect and the current
			// target size.
			set
			{
				fixedPixelRect = value;
				pixelRectSet = true;
				float w = TargetWidth, h = TargetHeight;
				rect = new Rect(value.x / w, value.y / h, value.width / w, value.height / h);
			}
		}

		public float aspect
		{
			get
			{
				Rect r = pixelRect;
				return r.height > 0f ? r.width / r.height : 1f;
			}
		}

		float TargetWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
		float TargetHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }

		/// <summary>Nothing is drawn: there is no renderer.</summary>
		public void Render()
		{
		}

		/// <summary>There is no renderer, so no face is drawn and the call reports failure, as Unity does where it cannot render.</summary>
		public bool RenderToCubemap(Cubemap cubemap)
		{
			return false;
		}

		// Half extents of the perspective view at distance 1.
		void HalfExtents(out float halfW, out float halfH)
		{
			halfH = (float)Math.Tan(fieldOfView * 0.5f * Math.PI / 180.0);
			halfW = halfH * aspect;
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float halfW, halfH;
			HalfExtents(out halfW, out halfH);
			float z = local.z;
			float d = Math.Abs(z) > 1E-06f ? z : 1E-06f;
			float x = local.x / (d * halfW);
			float y = local.y / (d * halfH);
			return new Vector3(x * 0.5f + 0.5f, y * 0.5f + 0.5f, z);
		}

		Vector3 ViewportToWorldPoint(Vector3 position)
		{
			float halfW, halfH;
			HalfExtents(out halfW, out halfH);
			float x = (position.x - 0.5f) * 2f * halfW * position.z;
			float y = (position.y - 0.5f) * 2f * halfH * position.z;
			return transform.position + transform.rotation * new Vector3(x, y, position.z);
		}

		Vector3 ViewportToScreenPoint(Vector3 position)
		{
			Rect r = pixelRect;
			return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
		}

		Vector3 ScreenToViewportPoint(Vector3 position)
		{
			Rect r = pixelRect;
			float w = r.width != 0f ? r.width : 1f;
			float h = r.height != 0f ? r.height : 1f;
			return new Vector3((position.x - r.x) / w, (position.y - r.y) / h, position.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			return ViewportToScreenPoint(WorldToViewportPoint(position));
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			return ViewportToWorldPoint(ScreenToViewportPoint(position));
		}

		Ray ViewportPointToRay(Vector3 position)
		{
			Vector3 near = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			return new Ray(near, near - transform.position);
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			return ViewportPointToRay(ScreenToViewportPoint(position));
		}
	}
}
