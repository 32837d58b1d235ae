// Stand-in for the Unity engine: Camera, a perspective view from its transform used for projections; nothing is rendered.
namespace UnityEngine
{
	public class Camera : Behaviour
	{
		private float m_fAspect = -1f;

		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public int pixelWidth { get; set; } = 1920;
		public int pixelHeight { get; set; } = 1080;

		/// <summary>Width over height; follows the pixel size unless set.</summary>
		public float aspect
		{
			get { return m_fAspect > 0f ? m_fAspect : (float)pixelWidth / pixelHeight; }
			set { m_fAspect = value; }
		}

		public void ResetAspect() { m_fAspect = -1f; }

		/// <summary>The first enabled camera tagged "MainCamera".</summary>
		public static Camera main
		{
			get
			{
				foreach (Camera cam in FindObjectsOfType<Camera>())
				{
					if (cam.isActiveAndEnabled && cam.CompareTag("MainCamera")) { return cam; }
				}
				return null;
			}
		}

		/// <summary>World to camera space, looking down -z as the engine's view matrix does.</summary>
		public Matrix4x4 worldToCameraMatrix
		{
			get { return Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse; }
		}

		public Matrix4x4 projectionMatrix
		{
			get { return Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane); }
		}

		/// <summary>(0,0) bottom left to (1,1) top right; z is the distance in front of the camera.</summary>
		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float fTanHalf = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			float fNdcX = local.x / (local.z * fTanHalf * aspect);
			float fNdcY = local.y / (local.z * fTanHalf);
			return new Vector3((fNdcX + 1f) * 0.5f, (fNdcY + 1f) * 0.5f, local.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 v = WorldToViewportPoint(position);
			return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
		}

		/// <summary>The world point at the viewport position, position.z in front of the camera.</summary>
		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			float fTanHalf = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			Vector3 local = new Vector3((position.x * 2f - 1f) * fTanHalf * aspect * position.z, (position.y * 2f - 1f) * fTanHalf * position.z, position.z);
			return transform.position + transform.rotation * local;
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			return ViewportToWorldPoint(new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z));
		}

		/// <summary>Ray from the near plane through the viewport position.</summary>
		public Ray ViewportPointToRay(Vector3 position)
		{
			Vector3 v3Near = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			return new Ray(v3Near, v3Near - transform.position);
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			return ViewportPointToRay(new Vector3(position.x / pixelWidth, position.y / pixelHeight, 0f));
		}
	}
}
