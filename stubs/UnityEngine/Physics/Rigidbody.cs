// Stand-in for Unity's UnityEngine.Rigidbody (holds its state; a force changes the velocity at once, nothing is simulated;
// each force that acts prints one line with the game time, as a throw is all a run can show of the physics).
namespace UnityEngine
{
	public enum ForceMode
	{
		Force = 0,
		Impulse = 1,
		VelocityChange = 2,
		Acceleration = 5
	}

	public class Rigidbody : Component
	{
		public Vector3 velocity;
		public float mass = 1f;
		public bool isKinematic;
		public bool useGravity = true;

		public void AddForce(Vector3 force)
		{
			AddForce(force, ForceMode.Force);
		}

		// The velocity change the engine would apply in one physics step.
		public void AddForce(Vector3 force, ForceMode mode)
		{
			if (isKinematic)
			{
				return;
			}
			Debug.Log("[Rigidbody] " + name + ": force " + force + " at " + Time.time.ToString("F2", System.Globalization.CultureInfo.InvariantCulture) + "s");
			switch (mode)
			{
				case ForceMode.Force:
					velocity += force / mass * Time.fixedDeltaTime;
					break;
				case ForceMode.Acceleration:
					velocity += force * Time.fixedDeltaTime;
					break;
				case ForceMode.Impulse:
					velocity += force / mass;
					break;
				default:
					velocity += force;
					break;
			}
		}
	}
}
