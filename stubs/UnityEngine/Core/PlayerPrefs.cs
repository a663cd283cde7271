// Stand-in for Unity's UnityEngine.PlayerPrefs: kept in a file under Application.persistentDataPath, written on Save and at quit.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	/// <summary>
	/// Unity's PlayerPrefs also offers DeleteKey and DeleteAll, which this stub does not have.
	/// </summary>
	public static class PlayerPrefs
	{
		static Dictionary<string, object> values;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

		static Dictionary<string, object> Values
		{
			get
			{
				if (values != null) return values;
				values = new Dictionary<string, object>();
				if (!File.Exists(FilePath)) return values;
				foreach (string line in File.ReadAllLines(FilePath))
				{
					string[] parts = line.Split('\t');
					if (parts.Length != 3) continue;
					string key = Uri.UnescapeDataString(parts[1]);
					string raw = Uri.UnescapeDataString(parts[2]);
					if (parts[0] == "i") values[key] = int.Parse(raw, CultureInfo.InvariantCulture);
					else if (parts[0] == "f") values[key] = float.Parse(raw, CultureInfo.InvariantCulture);
					else values[key] = raw;
				}
				return values;
			}
		}

		// Forgets what was read, so that the next access reads the file again (a new start of the program).
		public static void Reload() { values = null; }

		public static void Save()
		{
			if (values == null) return;
			File.WriteAllLines(FilePath, values.Select(pair =>
				(pair.Value is int ? "i" : pair.Value is float ? "f" : "s") + "\t" + Uri.EscapeDataString(pair.Key) + "\t" +
				Uri.EscapeDataString(Convert.ToString(pair.Value, CultureInfo.InvariantCulture))));
		}

		public static bool HasKey(string key) { return Values.ContainsKey(key); }

		public static void SetInt(string key, int value) { Values[key] = value; }
		public static void SetFloat(string key, float value) { Values[key] = value; }
		public static void SetString(string key, string value) { Values[key] = value; }
		public static int GetInt(string key, int defaultValue = 0) { return Values.TryGetValue(key, out object v) && v is int i ? i : defaultValue; }
		public static float GetFloat(string key, float defaultValue = 0f) { return Values.TryGetValue(key, out object v) && v is float f ? f : defaultValue; }
		public static string GetString(string key, string defaultValue = "") { return Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue; }
	}
}
