using UnityEngine;

namespace UnityStandardAssets.ImageEffects 
{
	/// <summary>
	/// Owns a material built from shader; Start turns the component off where image effects or the
	/// shader are unsupported.
	/// </summary>
	[RequireComponent (typeof(Camera))]
	[AddComponentMenu ("")]
	public class ImageEffectBase : MonoBehaviour 
	{
		public Shader shader;
		private Material m_Material;
		
		// Called when start
		protected virtual void Start()
		{
			// Disable if we don't support image effects
			if (!SystemInfo.supportsImageEffects)
			{
				enabled = false;
				return;
			}
			
			// Disable the image effect if the shader can't
			// run on the users graphics card
			if (!shader || !shader.isSupported)
			{
				enabled = false;
			}
		}
		
		protected Material material 
		{
			get
			{
				// Built lazily; OnDisable destroys it, so re-enabling builds a fresh one on next
				// access.
				if (m_Material == null)
				{
					m_Material = new Material(shader);
					// Hidden and never saved, so it must be destroyed by hand, which OnDisable
					// does.
					m_Material.hideFlags = HideFlags.HideAndDontSave;
				}

				return m_Material;
			}
		}
		
		protected virtual void OnDisable()
		{
			if(m_Material)
			{
				DestroyImmediate(m_Material);
			}
		}
	}
}
