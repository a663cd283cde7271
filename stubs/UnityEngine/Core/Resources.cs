// Stand-in for Unity's UnityEngine.Resources and TextAsset: text files under Resources/ beside the program load as TextAsset;
// art (sprites, textures, sounds, materials, prefabs with no logic) loads as a blank placeholder named after its path.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		readonly byte[] content;
		public TextAsset() : this("") { }
		public TextAsset(string text) { content = System.Text.Encoding.UTF8.GetBytes(text); }
		internal TextAsset(string name, byte[] bytes) { this.name = name; content = bytes; }
		public string text { get { return System.Text.Encoding.UTF8.GetString(content).TrimStart('\uFEFF'); } }
		public byte[] bytes { get { return content; } }
	}

	public static class Resources
	{
		static readonly string[] textExtensions = { ".txt", ".csv", ".json", ".xml", ".bytes", ".html", ".yaml" };
		static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

		public static string Folder { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
		// Untyped loads in src ask for sounds (Sounds/...) and prefabs.
		public static Object Load(string path) { return Load(path, path.StartsWith("Sounds/") ? typeof(AudioClip) : typeof(GameObject)); }
		public static Object Load(string path, Type type)
		{
			string file = textExtensions.Select(ext => Path.Combine(Folder, path + ext)).FirstOrDefault(File.Exists);
			string key = type.Name + ":" + path;
			if (cache.TryGetValue(key, out Object found)) return found;
			Object asset;
			if (file != null && type.IsAssignableFrom(typeof(TextAsset))) asset = new TextAsset(Path.GetFileName(path), File.ReadAllBytes(file));
			else if (type == typeof(TextAsset) || type == typeof(Object)) return null;
			else if (type == typeof(GameObject)) asset = GameObject.CreateAsset(Path.GetFileName(path));
			else
			{
				asset = (Object)Activator.CreateInstance(type, true);
				asset.name = Path.GetFileName(path);
			}
			cache[key] = asset;
			return asset;
		}

		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }
	}
}
