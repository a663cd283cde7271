// Stand-in for Unity's UnityEngine.SystemInfo (plain values of the phone the game runs as).
namespace UnityEngine
{
	public static class SystemInfo
	{
		public static string deviceModel = "Google Pixel 4";
		public static string operatingSystem = "Android OS 10 / API-29";
		public static bool supportsImageEffects = true;
	}
}
