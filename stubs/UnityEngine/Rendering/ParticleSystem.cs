// Stand-in for Unity's UnityEngine.ParticleSystem (holds whether it plays; emits nothing).
namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		public float duration = 5f;

		public bool isPlaying { get; private set; }

		public void Play()
		{
			isPlaying = true;
		}

		public void Stop()
		{
			isPlaying = false;
		}

		// Nothing is simulated: a system has live particles while it plays.
		public bool IsAlive(bool withChildren)
		{
			return isPlaying;
		}
	}
}
