// Stand-in for Unity's UnityEngine.GameObject: name, tag, layer, active state, transform hierarchy and components, with Awake / OnEnable / OnDisable sent as Unity sends them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

	public sealed class GameObject : Object
	{
		internal static readonly List<GameObject> Live = new List<GameObject>();
		internal readonly List<Component> components = new List<Component>();
		internal bool activeSelfValue = true;
		internal bool isAsset;
		internal string sceneName;
		Transform transformValue;

		/// <summary>
		/// Any string is accepted as a tag in this stub, while Unity throws a UnityException when a
		/// tag is set that is not defined in the tag manager.
		/// </summary>
		public string tag = "Untagged";
		public int layer;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, false) { ActivateTree(); }
		public GameObject(string name, params Type[] components) : this(name, false)
		{
			foreach (Type type in components) AttachDormant(type);
			ActivateTree();
		}
		GameObject(string name, bool asset)
		{
			this.name = name;
			isAsset = asset;
			sceneName = SceneManagement.SceneManager.CreatingScene;
			transformValue = new Transform();
			transformValue.Attach(this);
			components.Add(transformValue);
			if (!asset) Live.Add(this);
		}

		// A prefab asset: holds components, is never active in a scene; Instantiate makes live copies.
		public static GameObject CreateAsset(string name) { return new GameObject(name, true); }
		internal static GameObject CreateDormant(string name) { return new GameObject(name, false); }

		public Transform transform { get { return transformValue; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return activeSelfValue; } }
		public bool activeInHierarchy
		{
			get
			{
				if (destroyed || isAsset || !activeSelfValue) return false;
				Transform parent = transformValue.parent;
				return parent == null || parent.gameObject.activeInHierarchy;
			}
		}
		public SceneManagement.Scene scene { get { return new SceneManagement.Scene(transform.root.gameObject.sceneName); } }

		public void SetActive(bool value)
		{
			if (value == activeSelfValue) return;
			bool before = activeInHierarchy;
			if (!value && before) SendActivation(this, false);
			activeSelfValue = value;
			if (value && activeInHierarchy) SendActivation(this, true);
		}

		// Called after a tree was built dormant: sends Awake / OnEnable where it is now active.
		internal void ActivateTree() { if (activeInHierarchy) SendActivation(this, true); }

		internal static void SendActivation(GameObject go, bool active)
		{
			if (!go.activeSelfValue) return;
			foreach (Component c in go.components.ToArray())
			{
				if (!(c is Behaviour b) || go.destroyed) continue;
				if (active) b.Activate();
				else b.Deactivate(true);
			}
			foreach (Transform child in go.transformValue.children.ToArray())
				SendActivation(child.gameObject, active);
		}

		internal Component AttachDormant(Type type)
		{
			Component c = (Component)Activator.CreateInstance(type, true);
			Cloner.FillDefaults(c, type, 0);
			c.Attach(this);
			components.Add(c);
			foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type needed in new[] { req.m_Type0, req.m_Type1 })
					if (needed != null && GetComponent(needed) == null)
					{
						if (typeof(Transform).IsAssignableFrom(needed)) ReplaceTransform(needed);
						else AttachDormant(needed);
					}
			return c;
		}

		internal Component ReplaceTransform(Type type)
		{
			Transform old = transformValue;
			Transform t = (Transform)Activator.CreateInstance(type, true);
			t.Attach(this);
			components[components.IndexOf(old)] = t;
			transformValue = t;
			t.CopyLocal(old);
			if (old.parent != null) t.SetParent(old.parent, false);
			foreach (Transform child in old.children.ToArray()) child.SetParent(t, false);
			old.SetParent(null, false);
			return t;
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type)
		{
			if (typeof(Transform).IsAssignableFrom(type))
				return transformValue.GetType() == type ? transformValue : ReplaceTransform(type);
			Component c = AttachDormant(type);
			if (activeInHierarchy && c is Behaviour b) b.Activate();
			return c;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent(Type type) { return components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed); }
		public Component GetComponent(string type) { return components.FirstOrDefault(c => c.GetType().Name == type && !c.destroyed); }
		public T[] GetComponents<T>() { return GetComponents(typeof(T)).Cast<T>().ToArray(); }
		public IEnumerable<Component> GetComponents(Type type) { return components.Where(c => type.IsInstanceOfType(c) && !c.destroyed).ToList(); }

		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive) { return GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }
		public Component GetComponentInChildren(Type type) { return (Component)GetComponentsInChildren(type, false).FirstOrDefault(); }
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray(); }
		internal List<object> GetComponentsInChildren(Type type, bool includeInactive)
		{
			List<object> found = new List<object>();
			if (!includeInactive && !activeInHierarchy && !isAsset) return found;
			found.AddRange(GetComponents(type));
			foreach (Transform child in transformValue.children)
				found.AddRange(child.gameObject.GetComponentsInChildren(type, includeInactive));
			return found;
		}
		/// <summary>
		/// This walks every parent, including inactive ones, whereas Unity's GetComponentInParent
		/// without includeInactive searches only active GameObjects.
		/// </summary>
		public T GetComponentInParent<T>()
		{
			for (Transform t = transformValue; t != null; t = t.parent)
			{
				T found = t.gameObject.GetComponent<T>();
				if (found != null && !found.Equals(null)) return found;
			}
			return default(T);
		}

		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			foreach (Component c in components.ToArray())
				if (c is MonoBehaviour mb && !c.destroyed)
					received |= mb.CallMessage(methodName, value);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver on " + name);
		}
		public static GameObject Find(string name)
		{
			if (name.Contains("/"))
			{
				string[] parts = name.TrimStart('/').Split('/');
				GameObject root = Live.FirstOrDefault(g => g.activeInHierarchy && g.transform.parent == null && g.name == parts[0]);
				Transform found = root == null ? null : root.transform.Find(string.Join("/", parts.Skip(1)));
				return parts.Length == 1 ? root : found?.gameObject;
			}
			return Live.FirstOrDefault(g => g.activeInHierarchy && g.name == name);
		}
		public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }
		/// <summary>
		/// A tag that is not defined gives null in this stub, unlike Unity, which throws a
		/// UnityException for an undefined tag.
		/// </summary>
		public static GameObject FindGameObjectWithTag(string tag) { return Live.FirstOrDefault(g => g.activeInHierarchy && g.tag == tag); }
	}
}
