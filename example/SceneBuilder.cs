// The start's main scene: builds "PlayRoom_scene" from Resources/PlayRoom_scene.json, as Unity loads the scene file.
// One generic loader sets the fields that the scene held by name; every other serialized reference gets a blank placeholder.
// Values are given per component type; an object's own "values" (per component type) come first, field by field.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

/// <summary>
/// Builds the scene in two passes: Build first creates every object and component, and only then
/// fills serialized fields, so a reference may name any object in the scene, whatever its order in
/// the JSON.
/// </summary>
public static class SceneBuilder
{
	public const string MainScene = "PlayRoom_scene";
	/// <summary>
	/// FindType tries this assembly first, and SerializedFields stops at the first base type
	/// outside it.
	/// </summary>
	static readonly Assembly gameAssembly = typeof(GameState).Assembly;
	/// <summary>
	/// Objects made by CreateObject, in creation order; Reference searches them by name or
	/// component. Placeholders made in Reference are not added here.
	/// </summary>
	static readonly List<GameObject> sceneObjects = new List<GameObject>();
	static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
	static readonly Dictionary<GameObject, JSONObject> objectValues = new Dictionary<GameObject, JSONObject>();
	/// <summary>
	/// Nesting depth of placeholders being built in Reference; past 2 it returns null, which bounds
	/// chains of placeholders whose own fields need placeholders.
	/// </summary>
	static int depth;

	// Registers the main scene and loads it, as Unity does at launch, then sends OnApplicationPause(false) as Unity does after Awake.
	public static void Start()
	{
		SceneManager.RegisterSceneBuilder(MainScene, Build);
		SceneManager.LoadNow(MainScene, LoadSceneMode.Single);
		PlayerLoop.Pause(false);
	}

	static void Build()
	{
		JSONObject scene = new JSONObject(File.ReadAllText(Path.Combine(Resources.Folder, MainScene + ".json")));
		// A reload keeps the roots that survived it (DontDestroyOnLoad) instead of building them twice.
		List<GameObject> kept = sceneObjects.Where(g => g != null && g.transform.parent == null && g.scene.name == SceneManager.DontDestroyOnLoadScene).ToList();
		sceneObjects.Clear();
		objectValues.Clear();
		List<GameObject> roots = new List<GameObject>();
		List<bool> rootActive = new List<bool>();
		// A root whose name matches a kept object is skipped, along with all of its children.
		foreach (JSONObject item in scene.GetField("objects").list)
		{
			if (kept.Any(g => g.name == item.GetField("name").str)) continue;
			GameObject root = CreateObject(item, null);
			// A missing "active" counts as true; it is only applied at the end of Build.
			rootActive.Add(!item.HasField("active") || item.GetField("active").b);
			roots.Add(root);
		}
		JSONObject values = scene.GetField("values");
		// Transforms take no values; every other component gets its type's values, merged with the
		// object's own by Values.
		foreach (GameObject go in sceneObjects.ToArray())
			foreach (Component component in go.GetComponents<Component>())
				if (!(component is Transform)) SetFields(component, Values(values, go, component.GetType().Name));
		// Roots were created inactive, so no root turns active before every field in the scene is
		// set.
		for (int i = 0; i < roots.Count; i++) roots[i].SetActive(rootActive[i]);
	}

	/// <summary>
	/// Merges the object's own entry for a component type over the shared one. For example, shared
	/// {"speed":1,"size":2} and own {"speed":5} give {"speed":5,"size":2}. Missing keys are copied
	/// into the own object itself. Returns null when neither exists.
	/// </summary>
	static JSONObject Values(JSONObject values, GameObject go, string type)
	{
		JSONObject shared = values.GetField(type), own;
		if (!objectValues.TryGetValue(go, out own) || (own = own.GetField(type)) == null) return shared;
		if (shared != null)
			foreach (string key in shared.keys)
				if (!own.HasField(key)) own.AddField(key, shared.GetField(key));
		return own;
	}

	static GameObject CreateObject(JSONObject item, Transform parent)
	{
		GameObject go = new GameObject(item.GetField("name").str);
		sceneObjects.Add(go);
		if (parent != null) go.transform.SetParent(parent, false);
		else go.SetActive(false);
		if (item.HasField("tag")) go.tag = item.GetField("tag").str;
		if (item.HasField("values")) objectValues[go] = item.GetField("values");
		if (item.HasField("components"))
			foreach (JSONObject type in item.GetField("components").list)
				go.AddComponent(FindType(type.str));
		if (item.HasField("children"))
			foreach (JSONObject child in item.GetField("children").list)
				CreateObject(child, go.transform);
		// A child's own flag is set after its children exist; a root's flag is left to Build.
		if (item.HasField("active") && parent != null) go.SetActive(item.GetField("active").b);
		return go;
	}

	static Type FindType(string name)
	{
		if (types.TryGetValue(name, out Type found)) return found;
		// Game types are matched by full name; engine types only by simple name, taking the first
		// match.
		found = gameAssembly.GetType(name) ?? typeof(GameObject).Assembly.GetTypes().FirstOrDefault(t => t.Name == name);
		if (found == null) throw new ArgumentException("Unknown component " + name);
		return types[name] = found;
	}

	static IEnumerable<FieldInfo> SerializedFields(Type type)
	{
		// Walks from the type up through base types while they belong to the game assembly.
		// DeclaredOnly keeps each field to one visit.
		for (Type t = type; t != null && t.Assembly == gameAssembly; t = t.BaseType)
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				if (!f.IsStatic && !f.IsNotSerialized && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)))
					yield return f;
	}

	/// <summary>
	/// With null values, only reference fields that are still null get placeholders. Those
	/// placeholders are only made on components, because for plain objects owner is null.
	/// </summary>
	static void SetFields(object target, JSONObject values)
	{
		Component owner = target as Component;
		foreach (FieldInfo f in SerializedFields(target.GetType()))
		{
			JSONObject value = values != null ? values.GetField(f.Name) : null;
			if (value != null) f.SetValue(target, Convert(value, f.FieldType, f.Name, owner));
			else if (owner != null && IsReference(f.FieldType) && (f.GetValue(target) as Object) == null) f.SetValue(target, Reference(f.FieldType, f.Name, owner, null));
		}
	}

	/// <summary>
	/// A TextAsset is not resolved as a scene reference; Convert loads it from Resources by path
	/// instead.
	/// </summary>
	static bool IsReference(Type type) { return typeof(Object).IsAssignableFrom(type) && type != typeof(TextAsset); }

	static object Convert(JSONObject value, Type type, string name, Component owner)
	{
		if (type == typeof(string)) return value.str;
		if (type == typeof(bool)) return value.b;
		// An enum is read either by its name or by its number.
		if (type.IsEnum) return value.IsString ? Enum.Parse(type, value.str) : Enum.ToObject(type, (int)value.n);
		if (type.IsPrimitive) return System.Convert.ChangeType(value.n, type, CultureInfo.InvariantCulture);
		// A colour with three entries gets alpha 1. A Vector3 with two entries gets z 0.
		if (type == typeof(Color)) return new Color(value.list[0].n, value.list[1].n, value.list[2].n, value.list.Count > 3 ? value.list[3].n : 1f);
		if (type == typeof(Color32)) return new Color32((byte)value.list[0].n, (byte)value.list[1].n, (byte)value.list[2].n, (byte)value.list[3].n);
		if (type == typeof(Vector2)) return new Vector2(value.list[0].n, value.list[1].n);
		if (type == typeof(Vector3)) return new Vector3(value.list[0].n, value.list[1].n, value.list.Count > 2 ? value.list[2].n : 0f);
		if (type == typeof(TextAsset)) return Resources.Load<TextAsset>(value.str);
		if (type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)))
		{
			Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
			List<object> items = new List<object>();
			// A number stands for that many references, each named after the field plus its index.
			// For example, "slots": 3 resolves slots0, slots1 and slots2.
			if (value.IsNumber)
				for (int i = 0; i < (int)value.n; i++) items.Add(Reference(element, name + i, owner, null));
			else
				for (int i = 0; i < value.list.Count; i++) items.Add(Convert(value.list[i], element, name + i, owner));
			if (type.IsArray)
			{
				Array array = Array.CreateInstance(element, items.Count);
				for (int i = 0; i < items.Count; i++) array.SetValue(items[i], i);
				return array;
			}
			IList list = (IList)Activator.CreateInstance(type);
			foreach (object item in items) list.Add(item);
			return list;
		}
		if (IsReference(type)) return Reference(type, name, owner, value);
		// Any other type is built with its parameterless constructor, then its serialized fields
		// are set from the same JSON.
		object instance = Activator.CreateInstance(type);
		SetFields(instance, value);
		foreach (string key in value.keys)
		{
			PropertyInfo p = type.GetProperty(key);
			// A key that also names a public field was already set by SetFields, so the property
			// is skipped.
			if (p != null && p.CanWrite && type.GetField(key) == null) p.SetValue(instance, Convert(value.GetField(key), p.PropertyType, key, owner));
		}
		return instance;
	}

	// A scene object that the field names (by its name or as the one object of its type), else a blank placeholder of its own:
	// "name" a scene object, {"prefab": [components], "layer": name, "children": {name: [components]}} a prefab,
	// {"components": [...]} a placeholder holding them.
	static object Reference(Type type, string name, Component owner, JSONObject value)
	{
		// A string value names the object to look for; otherwise the field's own name is used.
		string wanted = value != null && value.IsString ? value.str : name;
		if (value != null && value.HasField("prefab"))
		{
			GameObject prefab = GameObject.CreateAsset(name);
			if (value.HasField("layer")) prefab.layer = LayerMask.NameToLayer(value.GetField("layer").str);
			foreach (JSONObject component in value.GetField("prefab").list) prefab.AddComponent(FindType(component.str));
			if (value.HasField("children"))
				foreach (string child in value.GetField("children").keys)
				{
					GameObject part = new GameObject(child);
					part.transform.SetParent(prefab.transform, false);
					foreach (JSONObject component in value.GetField("children").GetField(child).list) part.AddComponent(FindType(component.str));
				}
			// Each prefab component, children included, takes values from the entry named by its
			// type.
			foreach (Component component in prefab.GetComponentsInChildren<Component>(true))
				if (!(component is Transform)) SetFields(component, value.GetField(component.GetType().Name));
			return type == typeof(GameObject) ? prefab : (object)prefab.GetComponent(type);
		}
		// Names match case-insensitively, and the object must carry the wanted component.
		GameObject named = sceneObjects.FirstOrDefault(g => string.Equals(g.name, wanted, StringComparison.OrdinalIgnoreCase) && (type == typeof(GameObject) || g.GetComponent(type) != null));
		if (named != null) return type == typeof(GameObject) ? named : (object)named.GetComponent(type);
		if (typeof(Component).IsAssignableFrom(type))
		{
			List<GameObject> holders = sceneObjects.Where(g => g.GetComponent(type) != null).ToList();
			// Falls back to the only holder of the type, but only for game types.
			if (holders.Count == 1 && type.Assembly == gameAssembly) return holders[0].GetComponent(type);
		}
		if (!typeof(Component).IsAssignableFrom(type) && type != typeof(GameObject))
		{
			if (type.IsAbstract) return null;
			// Non-component assets are created blank, named after the field; abstract types stay
			// null.
			Object asset = (Object)Activator.CreateInstance(type, true);
			asset.name = name;
			return asset;
		}
		if (type.IsAbstract || depth > 2) return null;
		GameObject placeholder = new GameObject(name);
		// The placeholder is parented under the owner, inactive-or-active like it.
		placeholder.transform.SetParent(owner.transform, false);
		depth++;
		if (type != typeof(GameObject)) placeholder.AddComponent(type);
		if (value != null && value.HasField("components"))
			foreach (JSONObject component in value.GetField("components").list) placeholder.AddComponent(FindType(component.str));
		foreach (Component component in placeholder.GetComponents<Component>())
			if (!(component is Transform)) SetFields(component, null);
		depth--;
		return type == typeof(GameObject) ? placeholder : (object)placeholder.GetComponent(type);
	}
}
