// Stand-in for Unity's UnityEngine.Events.UnityAction and UnityEvent (listeners are kept and called for real).
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	public class UnityEvent
	{
		private readonly List<UnityAction> listeners = new List<UnityAction>();

		public void AddListener(UnityAction call)
		{
			listeners.Add(call);
		}

		public void RemoveListener(UnityAction call)
		{
			listeners.Remove(call);
		}

		public void RemoveAllListeners()
		{
			listeners.Clear();
		}

		// Calls the listeners in the order they were added.
		public void Invoke()
		{
			foreach (UnityAction call in listeners.ToArray())
			{
				call();
			}
		}
	}
}
