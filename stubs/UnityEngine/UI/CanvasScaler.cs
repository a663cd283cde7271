// Stand-in for Unity's UnityEngine.UI.CanvasScaler and GraphicRaycaster (hold their values; scale and hit-test nothing).
namespace UnityEngine.UI
{
	public class CanvasScaler : MonoBehaviour
	{
		public Vector2 referenceResolution = new Vector2(800f, 600f);
	}

	public class GraphicRaycaster : MonoBehaviour
	{
	}
}
