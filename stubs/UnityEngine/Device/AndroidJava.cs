// Stand-in for Unity's UnityEngine.AndroidJavaObject and AndroidJavaClass (no Java VM: each call prints one line and answers a new proxy object or the default).
namespace UnityEngine
{
	public class AndroidJavaObject : System.IDisposable
	{
		public string className;

		public AndroidJavaObject(string className, params object[] args)
		{
			this.className = className;
		}

		private static T Answer<T>(string what, string member)
		{
			Debug.Log("[Android] " + what + " " + member);
			if (typeof(T) == typeof(AndroidJavaObject))
			{
				return (T)(object)new AndroidJavaObject(member);
			}
			return default(T);
		}

		public T Call<T>(string methodName, params object[] args)
		{
			return Answer<T>(className + ".Call", methodName);
		}

		public T Get<T>(string fieldName)
		{
			return Answer<T>(className + ".Get", fieldName);
		}

		public T GetStatic<T>(string fieldName)
		{
			return Answer<T>(className + ".GetStatic", fieldName);
		}

		public void Dispose()
		{
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className)
			: base(className)
		{
		}
	}
}
