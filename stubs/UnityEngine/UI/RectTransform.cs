// Stand-in for Unity's UnityEngine.RectTransform (a Transform with anchors, pivot and size; the rect math is real, no layout runs).
namespace UnityEngine
{
	public class RectTransform : Transform
	{
		public enum Axis
		{
			Horizontal = 0,
			Vertical = 1
		}

		public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
		public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
		public Vector2 pivot = new Vector2(0.5f, 0.5f);
		public Vector2 sizeDelta = new Vector2(100f, 100f);

		private Rect ParentRect
		{
			get
			{
				RectTransform parentRect = parent as RectTransform;
				return parentRect != null ? parentRect.rect : new Rect();
			}
		}

		// The local point that anchoredPosition is measured from: the pivot's place between the anchors.
		private Vector2 AnchorReference
		{
			get
			{
				Rect p = ParentRect;
				return new Vector2(p.x + p.width * (anchorMin.x + (anchorMax.x - anchorMin.x) * pivot.x),
					p.y + p.height * (anchorMin.y + (anchorMax.y - anchorMin.y) * pivot.y));
			}
		}

		public Vector2 anchoredPosition
		{
			get { return (Vector2)localPosition - AnchorReference; }
			set
			{
				Vector2 reference = AnchorReference;
				localPosition = new Vector3(value.x + reference.x, value.y + reference.y, localPosition.z);
			}
		}

		// The rectangle in local space, relative to the pivot.
		public Rect rect
		{
			get
			{
				Rect p = ParentRect;
				float width = sizeDelta.x + p.width * (anchorMax.x - anchorMin.x);
				float height = sizeDelta.y + p.height * (anchorMax.y - anchorMin.y);
				return new Rect(-pivot.x * width, -pivot.y * height, width, height);
			}
		}

		public void SetSizeWithCurrentAnchors(Axis axis, float size)
		{
			Rect p = ParentRect;
			if (axis == Axis.Horizontal)
			{
				sizeDelta.x = size - p.width * (anchorMax.x - anchorMin.x);
			}
			else
			{
				sizeDelta.y = size - p.height * (anchorMax.y - anchorMin.y);
			}
		}
	}
}
