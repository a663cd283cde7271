// Stand-in for Stan's Assets' SA_Singleton<T>: the live component of type T, made on first use on its own object that survives scene loads.
using UnityEngine;

public abstract class SA_Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
	private static T current;

	public static T instance
	{
		get
		{
			if (current == null)
			{
				current = FindObjectOfType<T>();
			}
			if (current == null)
			{
				GameObject host = new GameObject(typeof(T).Name);
				DontDestroyOnLoad(host);
				current = host.AddComponent<T>();
			}
			return current;
		}
	}

	public static T Instance
	{
		get { return instance; }
	}
}
