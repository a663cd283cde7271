// Stand-in for Unity Standard Assets' BlurOptimized image effect (holds its settings; draws nothing).
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	public class BlurOptimized : MonoBehaviour
	{
		public float blurSize = 3.0f;
	}
}
