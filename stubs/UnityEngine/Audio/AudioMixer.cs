// Stand-in for Unity's UnityEngine.Audio.AudioMixer and AudioMixerGroup (hold the exposed parameters set, printing each; mix nothing).
using System.Collections.Generic;

namespace UnityEngine.Audio
{
	public class AudioMixer : Object
	{
		private readonly Dictionary<string, float> parameters = new Dictionary<string, float>();

		public bool SetFloat(string name, float value)
		{
			parameters[name] = value;
			Debug.Log("[AudioMixer] " + name + " " + value);
			return true;
		}

		public bool GetFloat(string name, out float value)
		{
			return parameters.TryGetValue(name, out value);
		}
	}

	public class AudioMixerGroup : Object
	{
	}
}
