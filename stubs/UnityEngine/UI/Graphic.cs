// Stand-in for Unity's UnityEngine.UI.Graphic, MaskableGraphic, Text and Image (hold their values; draw nothing).
namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : MonoBehaviour
	{
		public Color color = Color.white;

		public RectTransform rectTransform
		{
			get { return transform as RectTransform; }
		}
	}

	public abstract class MaskableGraphic : Graphic
	{
	}

	public class Text : MaskableGraphic
	{
		public string text = "";
	}

	public class Image : MaskableGraphic
	{
		public Sprite sprite;
		public float fillAmount = 1f;
	}
}
