// Stand-in for Unity's UnityEngine.Object: names, destroyed objects compare equal to null, Instantiate, Destroy and the Find* look-ups over live objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{

	public class Object
	{
		static int nextId = 1;
		readonly int instanceId = nextId++;
		internal bool destroyed;
		string objectName = "";

		public virtual string name { get { return objectName; } set { objectName = value; } }
		public HideFlags hideFlags;

		/// <summary>
		/// Gives the bare type name, as in "Enemy (Rigidbody)", while Unity's ToString shows the
		/// full type name with its namespace, as in "Enemy (UnityEngine.Rigidbody)".
		/// </summary>
		public override string ToString() { return name + " (" + GetType().Name + ")"; }
		public override bool Equals(object other) { return ReferenceEquals(this, other) || (other == null && destroyed); }
		public override int GetHashCode() { return instanceId; }

		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
		public static bool operator ==(Object a, Object b) { return ReferenceEquals(a, b) || (IsNull(a) && IsNull(b)); }
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !IsNull(o); }

		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t) { if (!IsNull(obj)) PlayerLoop.ScheduleDestroy(obj, t); }
		public static void DestroyImmediate(Object obj) { if (!IsNull(obj)) PlayerLoop.DestroyNow(obj); }
		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			// For a child object this moves its whole root tree with no message, while Unity
			// documents that DontDestroyOnLoad only works for root GameObjects or their components
			// and warns otherwise.
			if (go != null) go.transform.root.gameObject.sceneName = SceneManagement.SceneManager.DontDestroyOnLoadScene;
		}

		public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
		public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Instantiate((Object)original, parent); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Instantiate((Object)original, position, rotation); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)Instantiate((Object)original, position, rotation, parent); }
		public static Object Instantiate(Object original) { return Instantiate(original, null, false); }
		public static Object Instantiate(Object original, Transform parent) { return Instantiate(original, parent, false); }
		/// <summary>
		/// A null original fails here with a NullReferenceException from original.GetType(), where
		/// Unity throws an ArgumentException saying the object to instantiate is null.
		/// </summary>
		public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace)
		{
			GameObject source = original as GameObject ?? (original as Component)?.gameObject;
			if (source == null)
			{
				// Anything that is neither a GameObject nor a Component comes back as a new
				// default instance with no fields copied, while Unity's Instantiate copies its
				// serialized data.
				Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
				copy.name = original.name + "(Clone)";
				return copy;
			}
			GameObject clone = Cloner.Clone(source, parent, instantiateInWorldSpace);
			if (original is Component c)
				return clone.GetComponents(c.GetType()).ElementAt(Array.IndexOf(source.GetComponents(c.GetType()).ToArray(), c));
			return clone;
		}
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Instantiate(original, position, rotation, null); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
		{
			Object result = Instantiate(original, parent, false);
			Transform t = result is GameObject g ? g.transform : ((Component)result).transform;
			t.position = position;
			t.rotation = rotation;
			return result;
		}

		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
		public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }
		public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }
		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> found = new List<Object>();
			foreach (GameObject go in GameObject.Live)
			{
				if (!go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) found.Add(go);
				foreach (Component c in go.components)
					if (type.IsInstanceOfType(c) && !(c is Behaviour b && !b.enabled)) found.Add(c);
			}
			return found.ToArray();
		}
	}

	// Copies a GameObject tree as Instantiate does: serialized field values copied, references into the tree pointed at the clones.
	static class Cloner
	{
		public static GameObject Clone(GameObject source, Transform parent, bool worldSpace)
		{
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject root = CopyTree(source, map, true);
			root.name = source.name + "(Clone)";
			// The worldSpace argument goes unused, so the clone always keeps its local position
			// under the parent, whereas Unity with instantiateInWorldSpace true keeps the world
			// position.
			if (parent != null) root.transform.SetParent(parent, false);
			foreach (KeyValuePair<Object, Object> pair in map)
				if (pair.Key is Component src && !(src is Transform))
					CopyFields(src, pair.Value, src.GetType(), map);
			root.ActivateTree();
			return root;
		}

		static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map, bool isRoot)
		{
			GameObject go = GameObject.CreateDormant(source.name);
			go.tag = source.tag;
			go.layer = source.layer;
			go.activeSelfValue = source.activeSelf;
			map[source] = go;
			Transform st = source.transform;
			foreach (Component c in source.components)
			{
				Component copy = c is Transform ? go.ReplaceTransform(c.GetType()) : go.AttachDormant(c.GetType());
				if (c is Behaviour b) ((Behaviour)copy).enabledValue = b.enabled;
				map[c] = copy;
			}
			go.transform.CopyLocal(st);
			foreach (Transform child in st.children.ToArray())
				CopyTree(child.gameObject, map, false).transform.SetParent(go.transform, false);
			return go;
		}

		// As Unity makes a new component: serialized lists and arrays empty, strings empty, serializable classes made.
		internal static void FillDefaults(object target, Type type, int depth)
		{
			for (Type t = type; t != null && t.Namespace != "UnityEngine" && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (!IsSerialized(f) || f.GetValue(target) != null) continue;
					Type ft = f.FieldType;
					if (ft == typeof(string)) f.SetValue(target, "");
					else if (ft.IsArray) f.SetValue(target, Array.CreateInstance(ft.GetElementType(), 0));
					else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(target, Activator.CreateInstance(ft));
					else if (depth < 7 && ft.IsClass && ft.IsSerializable && !ft.IsAbstract && !typeof(Object).IsAssignableFrom(ft) && !typeof(Delegate).IsAssignableFrom(ft) && ft.GetConstructor(Type.EmptyTypes) != null)
					{
						object value = Activator.CreateInstance(ft);
						FillDefaults(value, ft, depth + 1);
						f.SetValue(target, value);
					}
				}
		}

		internal static bool IsSerialized(FieldInfo f)
		{
			return !f.IsStatic && !f.IsNotSerialized && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), true));
		}

		static void CopyFields(object src, object dst, Type type, Dictionary<Object, Object> map)
		{
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (IsSerialized(f) || t.Namespace == "UnityEngine" || t.Namespace == "UnityEngine.UI")
						f.SetValue(dst, CopyValue(f.GetValue(src), map));
		}

		static object CopyValue(object value, Dictionary<Object, Object> map)
		{
			if (value == null) return null;
			if (value is Object o) return map.TryGetValue(o, out Object mapped) ? mapped : o;
			Type type = value.GetType();
			if (type.IsArray)
			{
				Array src = (Array)value;
				Array dst = Array.CreateInstance(type.GetElementType(), src.Length);
				for (int i = 0; i < src.Length; i++) dst.SetValue(CopyValue(src.GetValue(i), map), i);
				return dst;
			}
			if (value is IList list && type.IsGenericType)
			{
				IList dst = (IList)Activator.CreateInstance(type);
				foreach (object item in list) dst.Add(CopyValue(item, map));
				return dst;
			}
			if (type.IsClass && type != typeof(string) && type.IsSerializable && !typeof(Delegate).IsAssignableFrom(type))
			{
				object dst = Activator.CreateInstance(type, true);
				CopyFields(value, dst, type, map);
				return dst;
			}
			return value;
		}
	}
}
