// Stand-in for Unity's UnityEngine.UI.Selectable, Button and InputField (hold their values; a click is a call of onClick.Invoke).
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class Selectable : MonoBehaviour
	{
		public bool interactable = true;
	}

	public class Button : Selectable
	{
		public class ButtonClickedEvent : UnityEvent
		{
		}

		public ButtonClickedEvent onClick = new ButtonClickedEvent();
	}

	public class InputField : Selectable
	{
		public string text = "";
	}
}
