// Stand-in for Unity's UnityEngine.UI.Graphic, MaskableGraphic, Text and Image (hold their values; draw nothing).
// A Text prints each new text it is given, as the player would read it: "[Text] parent/object: text".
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
		private string shown = "";

		public string text
		{
			get { return shown; }
			set
			{
				if (!string.IsNullOrEmpty(value) && value != shown)
					Debug.Log("[Text] " + (transform.parent != null ? transform.parent.name + "/" : "") + name + ": " + value);
				shown = value;
			}
		}
	}

	public class Image : MaskableGraphic
	{
		public Sprite sprite;
		public float fillAmount = 1f;
	}
}
