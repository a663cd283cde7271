// Stand-in for Unity's UnityEngine.Random (seedable pseudo-random numbers with Unity's ranges).
namespace UnityEngine
{
	public static class Random
	{
		private static System.Random generator = new System.Random(0);

		// Restarts the sequence; the same seed gives the same numbers.
		public static void InitState(int seed)
		{
			generator = new System.Random(seed);
		}

		// A float in [0, 1], both ends included.
		public static float value
		{
			get { return (float)(generator.Next(0, 16777217) / 16777216.0); }
		}

		// A float in [min, max], both ends included.
		public static float Range(float min, float max)
		{
			return min + (max - min) * value;
		}

		// An int in [min, max): max is excluded (if max <= min, min is returned).
		public static int Range(int min, int max)
		{
			if (max <= min)
			{
				return min;
			}
			return (int)(min + (long)(generator.NextDouble() * ((long)max - min)));
		}
	}
}
