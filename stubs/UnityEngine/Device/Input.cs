// Stand-in for Unity's UnityEngine.Input. There is no device: it reports what its caller feeds it.
// Feed it with Input.SetMousePosition(position), Input.SetMouseButton(button, pressed),
// Input.SetKey(key, pressed) and Input.SetTouches(touches). A press or release shows in
// GetMouseButtonDown/Up and GetKeyDown until Input.EndFrame(), which the player loop calls at the
// end of every frame; EndFrame also drops ended touches and marks the others stationary.
using System.Collections.Generic;

namespace UnityEngine
{
	public struct Touch
	{
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}

	public static class Input
	{
		private static readonly HashSet<int> buttonsHeld = new HashSet<int>();
		private static readonly HashSet<int> buttonsDown = new HashSet<int>();
		private static readonly HashSet<int> buttonsUp = new HashSet<int>();
		private static readonly HashSet<KeyCode> keysHeld = new HashSet<KeyCode>();
		private static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
		private static readonly HashSet<KeyCode> keysUp = new HashSet<KeyCode>();
		private static readonly List<Touch> currentTouches = new List<Touch>();

		public static Vector3 mousePosition { get; private set; }

		public static void SetMousePosition(Vector3 position)
		{
			mousePosition = position;
		}

		public static void SetMouseButton(int button, bool pressed)
		{
			Press(buttonsHeld, buttonsDown, buttonsUp, button, pressed);
		}

		public static void SetKey(KeyCode key, bool pressed)
		{
			Press(keysHeld, keysDown, keysUp, key, pressed);
		}

		public static void SetTouches(params Touch[] touches)
		{
			currentTouches.Clear();
			currentTouches.AddRange(touches);
		}

		private static void Press<T>(HashSet<T> held, HashSet<T> down, HashSet<T> up, T item, bool pressed)
		{
			if (pressed && held.Add(item))
			{
				down.Add(item);
			}
			else if (!pressed && held.Remove(item))
			{
				up.Add(item);
			}
		}

		public static void EndFrame()
		{
			buttonsDown.Clear();
			buttonsUp.Clear();
			keysDown.Clear();
			keysUp.Clear();
			currentTouches.RemoveAll(t => t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled);
			for (int i = 0; i < currentTouches.Count; i++)
			{
				Touch touch = currentTouches[i];
				touch.phase = TouchPhase.Stationary;
				currentTouches[i] = touch;
			}
		}

		public static bool GetMouseButton(int button)
		{
			return buttonsHeld.Contains(button);
		}

		public static bool GetMouseButtonDown(int button)
		{
			return buttonsDown.Contains(button);
		}

		public static bool GetMouseButtonUp(int button)
		{
			return buttonsUp.Contains(button);
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return keysDown.Contains(key);
		}

		public static int touchCount
		{
			get { return currentTouches.Count; }
		}

		public static Touch GetTouch(int index)
		{
			return currentTouches[index];
		}
	}
}
