// Stand-in for Unity's UnityEngine.Camera (its projection values and the plain math of screen rays; renders nothing).
using System;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public bool orthographic;
		public float orthographicSize = 5f;
		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;

		// The ray from the camera through a screen point (pixels, origin bottom left).
		public Ray ScreenPointToRay(Vector3 position)
		{
			float aspect = (float)Screen.width / Screen.height;
			float nx = position.x / Screen.width * 2f - 1f;
			float ny = position.y / Screen.height * 2f - 1f;
			Quaternion rotation = transform.rotation;
			Vector3 right = rotation * Vector3.right;
			Vector3 up = rotation * Vector3.up;
			Vector3 forward = rotation * Vector3.forward;
			if (orthographic)
			{
				Vector3 origin = transform.position + right * (nx * orthographicSize * aspect) + up * (ny * orthographicSize) + forward * nearClipPlane;
				return new Ray(origin, forward);
			}
			float halfHeight = (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2f);
			Vector3 direction = forward + right * (nx * halfHeight * aspect) + up * (ny * halfHeight);
			return new Ray(transform.position + direction * nearClipPlane, direction);
		}
	}
}
