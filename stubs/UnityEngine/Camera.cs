// Stand-in for UnityEngine's Camera (engine absent): settings kept, and the screen, viewport and world conversions of a plain perspective or orthographic camera over Screen.width/height.
using System;

namespace UnityEngine
{
	/// <summary>
	/// A camera. It draws nothing, but converts between screen, viewport and world positions as a real one would.
	/// </summary>

	public sealed class Camera : Behaviour
	{
		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public bool orthographic = false;
		public float orthographicSize = 5f;
		public bool hdr = false;

		/// <summary>
		/// Part of the screen it covers, in 0..1.
		/// </summary>

		public Rect rect = new Rect(0f, 0f, 1f, 1f);

		/// <summary>
		/// Part of the screen it covers, in pixels.
		/// </summary>

		public Rect pixelRect
		{
			get
			{
				float w = ScreenWidth, h = ScreenHeight;
				return new Rect(rect.x * w, rect.y * h, rect.width * w, rect.height * h);
			}
			set
			{
				float w = ScreenWidth, h = ScreenHeight;
				rect = new Rect(value.x / w, value.y / h, value.width / w, value.height / h);
			}
		}

		static float ScreenWidth { get { return Mathf.Max(1, Screen.width); } }
		static float ScreenHeight { get { return Mathf.Max(1, Screen.height); } }

		/// <summary>
		/// Width over height of its part of the screen.
		/// </summary>

		public float aspect
		{
			get { Rect r = pixelRect; return (r.height > 0f) ? r.width / r.height : 1f; }
			set { }
		}

		/// <summary>
		/// The enabled camera on an active object tagged "MainCamera".
		/// </summary>

		static public Camera main
		{
			get
			{
				foreach (Component c in Engine.mLive)
				{
					Camera cam = c as Camera;
					if (cam != null && !cam.mDestroyed && cam.enabled && cam.mGameObject.mTag == "MainCamera" && cam.mGameObject.activeInHierarchy) return cam;
				}
				return null;
			}
		}

		/// <summary>
		/// Half the view's height and width at one unit in front of the camera.
		/// </summary>

		void HalfExtents (out float halfW, out float halfH)
		{
			halfH = orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			halfW = halfH * aspect;
		}

		/// <summary>
		/// Ray from the camera through a viewport point (0..1 over the camera's part of the screen).
		/// </summary>

		public Ray ViewportPointToRay (Vector3 position)
		{
			float hw, hh;
			HalfExtents(out hw, out hh);
			float x = (position.x * 2f - 1f) * hw, y = (position.y * 2f - 1f) * hh;
			Transform t = transform;
			Quaternion rot = t.rotation;

			if (orthographic) return new Ray(t.position + rot * new Vector3(x, y, nearClipPlane), rot * Vector3.forward);
			Vector3 dir = rot * new Vector3(x, y, 1f);
			return new Ray(t.position + dir * nearClipPlane, dir);
		}

		public Ray ScreenPointToRay (Vector3 position) { return ViewportPointToRay(ScreenToViewportPoint(position)); }

		/// <summary>
		/// Viewport point (0..1) of a world position; z is the distance in front of the camera.
		/// </summary>

		public Vector3 WorldToViewportPoint (Vector3 position)
		{
			float hw, hh;
			HalfExtents(out hw, out hh);
			Transform t = transform;
			Vector3 local = Quaternion.Inverse(t.rotation) * (position - t.position);
			float div = orthographic ? 1f : local.z;
			if (div == 0f) div = 1E-06f;
			return new Vector3(local.x / (div * hw) * 0.5f + 0.5f, local.y / (div * hh) * 0.5f + 0.5f, local.z);
		}

		public Vector3 WorldToScreenPoint (Vector3 position) { return ViewportToScreenPoint(WorldToViewportPoint(position)); }

		public Vector3 ScreenToViewportPoint (Vector3 position)
		{
			Rect r = pixelRect;
			return new Vector3((position.x - r.x) / Mathf.Max(1f, r.width), (position.y - r.y) / Mathf.Max(1f, r.height), position.z);
		}

		public Vector3 ViewportToScreenPoint (Vector3 position)
		{
			Rect r = pixelRect;
			return new Vector3(position.x * r.width + r.x, position.y * r.height + r.y, position.z);
		}
	}
}
