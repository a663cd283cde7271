// Stand-in for Unity's UnityEngine.Renderer, MeshRenderer and SpriteRenderer (hold their material or sprite; draw nothing).
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public class Renderer : Component
	{
		// The material each renderer made its own; kept outside the fields so that a clone makes its own again.
		private static readonly ConditionalWeakTable<Renderer, Material> ownMaterials = new ConditionalWeakTable<Renderer, Material>();

		public bool enabled = true;
		public Material sharedMaterial;

		// As in Unity, the first read gives this renderer its own copy of the shared material.
		public Material material
		{
			get
			{
				Material own;
				if (!ownMaterials.TryGetValue(this, out own))
				{
					own = sharedMaterial != null ? new Material(sharedMaterial) : new Material();
					ownMaterials.AddOrUpdate(this, own);
					sharedMaterial = own;
				}
				return own;
			}
			set
			{
				ownMaterials.AddOrUpdate(this, value);
				sharedMaterial = value;
			}
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite;
	}
}
