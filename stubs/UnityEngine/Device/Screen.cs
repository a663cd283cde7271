// Stand-in for Unity's UnityEngine.Screen (a fixed landscape phone screen; callers may change the values).
namespace UnityEngine
{
	public static class Screen
	{
		public static int width = 1920;
		public static int height = 1080;
		public static float dpi = 440f;
		public static bool fullScreen = true;
	}
}
