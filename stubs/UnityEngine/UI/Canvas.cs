// Stand-in for Unity's UnityEngine.Canvas and CanvasGroup (hold their values; draw nothing).
namespace UnityEngine
{
	public class Canvas : Behaviour
	{
	}

	public class CanvasGroup : Behaviour
	{
		public float alpha = 1f;
	}
}
