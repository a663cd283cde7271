// Stand-in for Unity's UnityEngine.SceneManagement: there are no scene files; a load records the scene by name, unloads the objects
// of the previous scenes that are not DontDestroyOnLoad and raises sceneLoaded. The start may register code that builds a scene.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single = 0, Additive = 1 }

	public struct Scene
	{
		readonly string sceneName;
		internal Scene(string name) { sceneName = name; }
		public string name { get { return sceneName; } }
		public bool isLoaded { get { return sceneName != null && SceneManager.loaded.Contains(sceneName); } }
		public bool IsValid() { return isLoaded; }
	}

	public static class SceneManager
	{
		public const string DontDestroyOnLoadScene = "DontDestroyOnLoad";
		internal static readonly List<string> loaded = new List<string>();
		static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
		internal static string CreatingScene;

		public static event Action<Scene, LoadSceneMode> sceneLoaded;
		public static event Action<Scene> sceneUnloaded;

		// Not Unity's: the start registers the code that builds a scene under its name.
		public static void RegisterSceneBuilder(string name, Action build) { builders[name] = build; }

		public static Scene GetActiveScene() { return new Scene(loaded.FirstOrDefault()); }
		public static Scene GetSceneByName(string name) { return new Scene(loaded.Contains(name) ? name : null); }

		public static void LoadScene(string name) { LoadScene(name, LoadSceneMode.Single); }
		public static void LoadScene(string name, LoadSceneMode mode) { PlayerLoop.Defer(() => LoadNow(name, mode)); }

		// Loads at once; the start uses it for the first scene, later loads happen at the next frame as in Unity.
		public static void LoadNow(string name, LoadSceneMode mode)
		{
			if (mode == LoadSceneMode.Single)
				foreach (string scene in loaded.ToArray()) Unload(scene);
			loaded.Add(name);
			Debug.Log("[Scene] loaded " + name + (mode == LoadSceneMode.Additive ? " (additive)" : ""));
			CreatingScene = name;
			try
			{
				if (builders.TryGetValue(name, out Action build)) build();
			}
			finally
			{
				CreatingScene = loaded.First();
			}
			sceneLoaded?.Invoke(new Scene(name), mode);
		}

		public static AsyncOperation UnloadSceneAsync(string name)
		{
			Unload(name);
			return new AsyncOperation();
		}

		static void Unload(string name)
		{
			if (!loaded.Remove(name)) return;
			foreach (GameObject go in GameObject.Live.ToArray())
				if (go.transform.parent == null && go.sceneName == name) PlayerLoop.DestroyNow(go);
			if (CreatingScene == name) CreatingScene = loaded.FirstOrDefault();
			sceneUnloaded?.Invoke(new Scene(name));
		}
	}
}

namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get { return true; } }
		public float progress { get { return 1f; } }
	}
}
