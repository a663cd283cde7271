// Stand-in for I2 Localization (I2.Loc): looks terms up in Resources/I2Languages.csv.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace I2.Loc
{
	public static class ScriptLocalization
	{
		/// <summary>
		/// The term's text in the current language; an unknown term gives an empty string, as I2
		/// does. fixForRTL has no effect: no right-to-left language is loaded.
		/// </summary>
		public static string Get(string term, bool fixForRTL = false)
		{
			return LocalizationManager.Translate(term);
		}
	}

	/// <summary>
	/// Reads the CSV (header Key,Type,Desc,then one column per language) on first use.
	/// </summary>
	public static class LocalizationManager
	{
		private static List<string> languages;
		private static Dictionary<string, List<string>> terms;
		private static string currentLanguage;

		/// <summary>
		/// Starts as the first language of the file; a language the file lacks is ignored.
		/// </summary>
		public static string CurrentLanguage
		{
			get
			{
				Load();
				return currentLanguage;
			}
			set
			{
				Load();
				if (!string.IsNullOrEmpty(value) && languages.Contains(value))
				{
					currentLanguage = value;
				}
			}
		}

		internal static string Translate(string term)
		{
			Load();
			List<string> row;
			if (term == null || !terms.TryGetValue(term, out row))
			{
				return string.Empty;
			}
			int column = 3 + languages.IndexOf(currentLanguage);
			return column < row.Count ? row[column] : string.Empty;
		}

		private static void Load()
		{
			if (terms != null)
			{
				return;
			}
			languages = new List<string>();
			terms = new Dictionary<string, List<string>>();
			TextAsset asset = Resources.Load<TextAsset>("I2Languages");
			List<List<string>> rows = asset == null ? new List<List<string>>() : ReadCsv(asset.text);
			for (int i = 3; rows.Count > 0 && i < rows[0].Count; i++)
			{
				languages.Add(rows[0][i]);
			}
			for (int i = 1; i < rows.Count; i++)
			{
				if (rows[i][0].Length > 0)
				{
					terms[rows[i][0]] = rows[i];
				}
			}
			currentLanguage = languages.Count > 0 ? languages[0] : null;
		}

		/// <summary>
		/// CSV rows: fields split by commas; a quoted field may hold commas, line breaks and doubled
		/// quotes.
		/// </summary>
		private static List<List<string>> ReadCsv(string text)
		{
			List<List<string>> rows = new List<List<string>>();
			List<string> row = new List<string>();
			StringBuilder field = new StringBuilder();
			bool quoted = false;
			for (int i = 0; i < text.Length; i++)
			{
				char c = text[i];
				if (quoted)
				{
					if (c != '"')
					{
						field.Append(c);
					}
					else if (i + 1 < text.Length && text[i + 1] == '"')
					{
						field.Append('"');
						i++;
					}
					else
					{
						quoted = false;
					}
				}
				else if (c == '"')
				{
					quoted = true;
				}
				else if (c == ',')
				{
					row.Add(field.ToString());
					field.Length = 0;
				}
				else if (c == '\n')
				{
					row.Add(field.ToString());
					field.Length = 0;
					rows.Add(row);
					row = new List<string>();
				}
				else if (c != '\r')
				{
					field.Append(c);
				}
			}
			if (field.Length > 0 || row.Count > 0)
			{
				row.Add(field.ToString());
				rows.Add(row);
			}
			return rows;
		}
	}
}
