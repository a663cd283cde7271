// Stand-in for the JSONObject library (parses and prints JSON for real).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

/// <summary>
/// A JSON value: null, string, number, bool, object (keys and list in insertion order) or array
/// (list). Numbers keep the text they were written or read as, so long values print and re-read
/// exactly; n holds the same number as a float.
/// </summary>
public class JSONObject
{
	public enum Type
	{
		NULL,
		STRING,
		NUMBER,
		OBJECT,
		ARRAY,
		BOOL
	}

	public Type type = Type.NULL;
	public List<JSONObject> list = new List<JSONObject>();
	public List<string> keys = new List<string>();
	public string str;
	public float n;
	public bool b;

	private string num;

	private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

	public JSONObject()
	{
	}

	public JSONObject(Type t)
	{
		type = t;
	}

	public JSONObject(int value)
	{
		SetNumber(value.ToString(Inv));
	}

	/// <summary>
	/// Parses text as JSON. Empty text gives a NULL value; malformed text gives a NULL value and a
	/// warning. strict is accepted for the library's signature; the JSON grammar is always applied.
	/// </summary>
	public JSONObject(string text, bool strict = false)
	{
		if (string.IsNullOrWhiteSpace(text))
		{
			return;
		}
		try
		{
			int p = 0;
			JSONObject o = Read(text, ref p);
			Skip(text, ref p);
			if (p < text.Length)
			{
				throw new FormatException("text after the value at " + p);
			}
			type = o.type;
			list = o.list;
			keys = o.keys;
			str = o.str;
			n = o.n;
			b = o.b;
			num = o.num;
		}
		catch (Exception e)
		{
			UnityEngine.Debug.LogWarning("[JSONObject] Improper JSON (" + e.Message + "): " + text);
		}
	}

	public bool IsArray => type == Type.ARRAY;
	public bool IsObject => type == Type.OBJECT;
	public bool IsString => type == Type.STRING;
	public bool IsNumber => type == Type.NUMBER;
	public int Count => list.Count;

	#region Building

	/// <summary>
	/// A null argument is stored here as a NULL element, and an object stays an object with the
	/// element's index as its key; the JSONObject library instead skips a null and turns any value
	/// that is not an array into an array.
	/// </summary>
	public void Add(JSONObject value)
	{
		if (type == Type.NULL)
		{
			type = Type.ARRAY;
		}
		if (type == Type.OBJECT)
		{
			keys.Add(list.Count.ToString(Inv));
		}
		list.Add(value ?? new JSONObject());
	}

	public void Add(string value)
	{
		Add(StringValue(value));
	}

	public void Add(int value)
	{
		Add(new JSONObject(value));
	}

	public void Add(bool value)
	{
		Add(BoolValue(value));
	}

	/// <summary>
	/// A null value is stored here as a NULL field, while the JSONObject library adds nothing for a
	/// null.
	/// </summary>
	public void AddField(string name, JSONObject value)
	{
		if (type == Type.ARRAY)
		{
			for (int i = 0; i < list.Count; i++)
			{
				keys.Add(i.ToString(Inv));
			}
		}
		type = Type.OBJECT;
		keys.Add(name);
		list.Add(value ?? new JSONObject());
	}

	public void AddField(string name, string value)
	{
		AddField(name, StringValue(value));
	}

	public void AddField(string name, int value)
	{
		AddField(name, new JSONObject(value));
	}

	public void AddField(string name, float value)
	{
		JSONObject o = new JSONObject();
		o.SetNumber(FloatText(value));
		AddField(name, o);
	}

	public void AddField(string name, bool value)
	{
		AddField(name, BoolValue(value));
	}

	#endregion

	#region Reading

	/// <summary>
	/// The value of the first field of that name, or null when there is none or this is no object.
	/// </summary>
	public JSONObject GetField(string name)
	{
		if (type != Type.OBJECT)
		{
			return null;
		}
		int index = keys.IndexOf(name);
		return index >= 0 ? list[index] : null;
	}

	public bool HasField(string name)
	{
		return GetField(name) != null;
	}

	/// <summary>
	/// Sets field from a string or number field (a number gives its text); otherwise the field
	/// keeps its value and false is returned. The same holds for the other GetField overloads,
	/// each for its own kind of value; the ones with a fallback set the fallback instead.
	/// </summary>
	public bool GetField(ref string field, string name)
	{
		JSONObject o = GetField(name);
		// Only a string or a number sets the field here; the JSONObject library reads the value's
		// str whatever its type, so a number or any other value sets the field to null there and
		// still returns true.
		if (o == null || (o.type != Type.STRING && o.type != Type.NUMBER))
		{
			return false;
		}
		field = o.type == Type.STRING ? (o.str ?? string.Empty) : o.num;
		return true;
	}

	public bool GetField(ref string field, string name, string fallback)
	{
		return GetField(ref field, name) || Fallback(ref field, fallback);
	}

	public bool GetField(ref int field, string name)
	{
		JSONObject o = GetField(name);
		// The int, float and bool overloads here need a value of their own type, while the
		// JSONObject library sets the field from n or b of whatever value the name holds.
		if (o == null || o.type != Type.NUMBER)
		{
			return false;
		}
		long whole;
		field = long.TryParse(o.num, NumberStyles.Integer, Inv, out whole) ? (int)whole : (int)o.n;
		return true;
	}

	public bool GetField(ref int field, string name, int fallback)
	{
		return GetField(ref field, name) || Fallback(ref field, fallback);
	}

	public bool GetField(ref float field, string name)
	{
		JSONObject o = GetField(name);
		if (o == null || o.type != Type.NUMBER)
		{
			return false;
		}
		field = o.n;
		return true;
	}

	public bool GetField(ref float field, string name, float fallback)
	{
		return GetField(ref field, name) || Fallback(ref field, fallback);
	}

	public bool GetField(ref bool field, string name)
	{
		JSONObject o = GetField(name);
		if (o == null || o.type != Type.BOOL)
		{
			return false;
		}
		field = o.b;
		return true;
	}

	public bool GetField(ref bool field, string name, bool fallback)
	{
		return GetField(ref field, name) || Fallback(ref field, fallback);
	}

	private static bool Fallback<T>(ref T field, T fallback)
	{
		field = fallback;
		return false;
	}

	#endregion

	#region Printing

	public string print(bool pretty = false)
	{
		StringBuilder sb = new StringBuilder();
		Print(sb, pretty, 0);
		return sb.ToString();
	}

	public override string ToString()
	{
		return print();
	}

	private void Print(StringBuilder sb, bool pretty, int depth)
	{
		switch (type)
		{
			case Type.STRING:
				Quote(sb, str);
				return;
			case Type.NUMBER:
				sb.Append(num);
				return;
			case Type.BOOL:
				sb.Append(b ? "true" : "false");
				return;
			case Type.NULL:
				sb.Append("null");
				return;
		}
		bool isObject = type == Type.OBJECT;
		sb.Append(isObject ? '{' : '[');
		for (int i = 0; i < list.Count; i++)
		{
			if (i > 0)
			{
				sb.Append(',');
			}
			if (pretty)
			{
				sb.Append('\n').Append('\t', depth + 1);
			}
			if (isObject)
			{
				Quote(sb, keys[i]);
				sb.Append(pretty ? ": " : ":");
			}
			list[i].Print(sb, pretty, depth + 1);
		}
		if (pretty && list.Count > 0)
		{
			sb.Append('\n').Append('\t', depth);
		}
		sb.Append(isObject ? '}' : ']');
	}

	private static void Quote(StringBuilder sb, string s)
	{
		sb.Append('"');
		foreach (char c in s ?? string.Empty)
		{
			switch (c)
			{
				case '"': sb.Append("\\\""); break;
				case '\\': sb.Append("\\\\"); break;
				case '\n': sb.Append("\\n"); break;
				case '\r': sb.Append("\\r"); break;
				case '\t': sb.Append("\\t"); break;
				case '\b': sb.Append("\\b"); break;
				case '\f': sb.Append("\\f"); break;
				default:
					if (c < ' ')
					{
						sb.Append("\\u").Append(((int)c).ToString("x4", Inv));
					}
					else
					{
						sb.Append(c);
					}
					break;
			}
		}
		sb.Append('"');
	}

	#endregion

	#region Helpers

	private static JSONObject StringValue(string value)
	{
		JSONObject o = new JSONObject(Type.STRING);
		o.str = value;
		return o;
	}

	private static JSONObject BoolValue(bool value)
	{
		JSONObject o = new JSONObject(Type.BOOL);
		o.b = value;
		return o;
	}

	private void SetNumber(string text)
	{
		type = Type.NUMBER;
		num = text;
		n = float.Parse(text, NumberStyles.Float, Inv);
	}

	/// <summary>
	/// Whole values print without exponent or fraction; others in their shortest exact form.
	/// </summary>
	private static string FloatText(float value)
	{
		if (!float.IsNaN(value) && !float.IsInfinity(value) && value == MathF.Floor(value))
		{
			return ((double)value).ToString("F0", Inv);
		}
		return value.ToString("R", Inv);
	}

	private static char At(string s, int p)
	{
		return p < s.Length ? s[p] : '\0';
	}

	private static void Skip(string s, ref int p)
	{
		while (p < s.Length && char.IsWhiteSpace(s[p]))
		{
			p++;
		}
	}

	private static void Expect(string s, ref int p, char c)
	{
		Skip(s, ref p);
		if (At(s, p) != c)
		{
			throw new FormatException("'" + c + "' expected at " + p);
		}
		p++;
	}

	private static JSONObject Read(string s, ref int p)
	{
		Skip(s, ref p);
		char c = At(s, p);
		if (c == '{' || c == '[')
		{
			bool isObject = c == '{';
			char close = isObject ? '}' : ']';
			JSONObject o = new JSONObject(isObject ? Type.OBJECT : Type.ARRAY);
			p++;
			Skip(s, ref p);
			if (At(s, p) == close)
			{
				p++;
				return o;
			}
			while (true)
			{
				if (isObject)
				{
					Skip(s, ref p);
					o.keys.Add(ReadString(s, ref p));
					Expect(s, ref p, ':');
				}
				o.list.Add(Read(s, ref p));
				Skip(s, ref p);
				if (At(s, p) != ',')
				{
					Expect(s, ref p, close);
					return o;
				}
				p++;
			}
		}
		if (c == '"')
		{
			return StringValue(ReadString(s, ref p));
		}
		foreach (string word in new string[] { "true", "false", "null" })
		{
			if (string.CompareOrdinal(s, p, word, 0, word.Length) == 0)
			{
				p += word.Length;
				return word == "null" ? new JSONObject() : BoolValue(word == "true");
			}
		}
		int start = p;
		while (p < s.Length && "+-0123456789.eEaINnfinity".IndexOf(s[p]) >= 0)
		{
			p++;
		}
		string text = s.Substring(start, p - start);
		double d;
		if (text.Length == 0 || !double.TryParse(text, NumberStyles.Float, Inv, out d))
		{
			throw new FormatException("value expected at " + start);
		}
		JSONObject number = new JSONObject();
		number.SetNumber(text);
		return number;
	}

	private static string ReadString(string s, ref int p)
	{
		if (At(s, p) != '"')
		{
			throw new FormatException("string expected at " + p);
		}
		StringBuilder sb = new StringBuilder();
		for (p++; p < s.Length; p++)
		{
			char c = s[p];
			if (c == '"')
			{
				p++;
				return sb.ToString();
			}
			if (c != '\\')
			{
				sb.Append(c);
				continue;
			}
			c = At(s, ++p);
			switch (c)
			{
				case 'n': sb.Append('\n'); break;
				case 'r': sb.Append('\r'); break;
				case 't': sb.Append('\t'); break;
				case 'b': sb.Append('\b'); break;
				case 'f': sb.Append('\f'); break;
				case 'u':
					sb.Append((char)int.Parse(s.Substring(p + 1, 4), NumberStyles.HexNumber, Inv));
					p += 4;
					break;
				default: sb.Append(c); break;
			}
		}
		throw new FormatException("unterminated string");
	}

	#endregion
}
