// Stand-in for Unity's UnityEngine.Animator, AnimatorStateInfo and StateMachineBehaviour (hold the parameters set; animate nothing).
using System.Collections.Generic;

namespace UnityEngine
{
	public struct AnimatorStateInfo
	{
	}

	public class Animator : Behaviour
	{
		private readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();

		// A trigger stays set until ResetTrigger (no state machine consumes it).
		public void SetTrigger(string name)
		{
			bools[name] = true;
		}

		public void ResetTrigger(string name)
		{
			bools[name] = false;
		}

		// Reads a bool or trigger parameter.
		public bool GetBool(string name)
		{
			bool value;
			return bools.TryGetValue(name, out value) && value;
		}
	}

	public abstract class StateMachineBehaviour : Object
	{
		public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
		}
	}
}
