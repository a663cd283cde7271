// Stand-in for Unity's UnityEngine.Material and Shader (hold the shader and the property values set on them).
using System.Collections.Generic;

namespace UnityEngine
{
	public class Shader : Object
	{
		public bool isSupported = true;
	}

	public class Material : Object
	{
		private readonly Dictionary<string, float> floats = new Dictionary<string, float>();
		private readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
		private readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

		public Shader shader;

		public Material()
			: this((Shader)null)
		{
		}

		public Material(Shader shader)
		{
			this.shader = shader;
			name = shader != null ? shader.name : "Default-Material";
			colors["_Color"] = Color.white;
		}

		// A copy with the same shader and property values.
		public Material(Material source)
		{
			shader = source.shader;
			name = source.name;
			floats = new Dictionary<string, float>(source.floats);
			colors = new Dictionary<string, Color>(source.colors);
			textures = new Dictionary<string, Texture>(source.textures);
		}

		// The main color, kept as "_Color" like Unity's standard shaders.
		public Color color
		{
			get { return GetColor("_Color"); }
			set { SetColor("_Color", value); }
		}

		public void SetFloat(string propertyName, float value)
		{
			floats[propertyName] = value;
		}

		public float GetFloat(string propertyName)
		{
			float value;
			return floats.TryGetValue(propertyName, out value) ? value : 0f;
		}

		public void SetColor(string propertyName, Color value)
		{
			colors[propertyName] = value;
		}

		public Color GetColor(string propertyName)
		{
			Color value;
			return colors.TryGetValue(propertyName, out value) ? value : Color.clear;
		}

		public void SetTexture(string propertyName, Texture value)
		{
			textures[propertyName] = value;
		}
	}
}
