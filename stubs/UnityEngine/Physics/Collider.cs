// Stand-in for Unity's UnityEngine.Collider, SphereCollider and BoxCollider (hold their values; nothing collides).
namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled = true;

		// The Rigidbody on this object or the nearest parent, as the engine attaches it.
		public Rigidbody attachedRigidbody
		{
			get { return GetComponentInParent<Rigidbody>(); }
		}
	}

	public class SphereCollider : Collider
	{
	}

	public class BoxCollider : Collider
	{
	}
}
