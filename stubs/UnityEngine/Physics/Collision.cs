// Stand-in for Unity's UnityEngine.Collision (what OnCollisionEnter/Stay receive; a caller builds it from the other collider).
namespace UnityEngine
{
	public class Collision
	{
		public Collider collider;
		public Rigidbody rigidbody;

		public Collision(Collider collider)
		{
			this.collider = collider;
			rigidbody = collider.attachedRigidbody;
		}

		public GameObject gameObject
		{
			get { return rigidbody != null ? rigidbody.gameObject : collider.gameObject; }
		}
	}
}
