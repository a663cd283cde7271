// Stand-in for Unity's UnityEngine.Time: advanced only by the player loop, a fixed step a frame.
namespace UnityEngine
{
	public static class Time
	{
		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float unscaledTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float realtimeSinceStartup { get { return unscaledTime; } }
		public static float fixedTime { get; private set; }
		public static float fixedDeltaTime = 0.02f;
		public static float timeScale = 1f;
		public static int frameCount { get; private set; }

		internal static void Advance(float step)
		{
			frameCount++;
			unscaledDeltaTime = step;
			unscaledTime += step;
			deltaTime = step * timeScale;
			time += deltaTime;
		}

		internal static void StepFixed() { fixedTime += fixedDeltaTime; }

		// A new start of the engine (PlayerLoop.Reset) begins at time 0, at normal speed.
		internal static void Reset()
		{
			time = deltaTime = unscaledTime = unscaledDeltaTime = fixedTime = 0f;
			timeScale = 1f;
			frameCount = 0;
		}
	}
}
