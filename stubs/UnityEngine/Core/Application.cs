// Stand-in for Unity's UnityEngine.Application (an Android player; data under GAME_DATA_DIR) and UnityEngine.Debug (one line each to standard output).
using System;
using System.IO;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class Application
	{
		static string dataPath;

		public static bool isEditor { get { return false; } }
		public static bool isWebPlayer { get { return false; } }
		public static bool isMobilePlatform { get { return true; } }
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static NetworkReachability internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		public static int targetFrameRate = -1;
		public static string version { get { return "1.0"; } }

		public static string persistentDataPath
		{
			get
			{
				if (dataPath == null)
				{
					dataPath = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
					if (string.IsNullOrEmpty(dataPath)) dataPath = Path.Combine(AppContext.BaseDirectory, "GameData");
					dataPath = Path.GetFullPath(dataPath);
					Directory.CreateDirectory(dataPath);
				}
				return dataPath;
			}
		}

		internal static void ResetDataPath() { dataPath = null; }

		public static string loadedLevelName { get { return SceneManager.GetActiveScene().name; } }
		public static int loadedLevel { get { return 0; } }
		public static void LoadLevel(string name) { SceneManager.LoadScene(name); }
		public static void LoadLevel(int index) { Debug.Log("[Scene] load by index " + index + " (no build list)"); }
		public static void LoadLevelAdditive(string name) { SceneManager.LoadScene(name, LoadSceneMode.Additive); }
		public static bool UnloadLevel(string name)
		{
			bool wasLoaded = SceneManager.GetSceneByName(name).IsValid();
			SceneManager.UnloadSceneAsync(name);
			return wasLoaded;
		}

		public static void CaptureScreenshot(string filename, int superSize = 0) { Debug.Log("[Screen] screenshot " + filename + " (nothing is drawn)"); }
		public static void OpenURL(string url) { Debug.Log("[Application] OpenURL " + url); }
		public static void Quit() { PlayerLoop.Quit(); }
	}

	public static class Debug
	{
		public static bool isDebugBuild { get { return false; } }

		static void Write(string prefix, object message)
		{
			string text = message == null ? "Null" : message.ToString();
			Console.WriteLine(prefix + text.Replace("\r", "").Replace('\n', ' '));
		}
		public static void Log(object message) { Write("", message); }
		public static void Log(object message, Object context) { Write("", message); }
		public static void LogWarning(object message) { Write("Warning: ", message); }
		public static void LogWarning(object message, Object context) { Write("Warning: ", message); }
		public static void LogError(object message) { Write("Error: ", message); }
		public static void LogError(object message, Object context) { Write("Error: ", message); }
		public static void LogException(Exception exception)
		{
			string frame = exception.StackTrace == null ? "" : exception.StackTrace.Split('\n')[0].Trim();
			Write("Exception: ", exception.GetType().Name + ": " + exception.Message + " " + frame);
		}
	}
}
