// Stand-in for Unity's UnityEngine.AudioSource and AudioClip (hold what is set; play nothing; Play and a one-shot print "[Audio] source: clip").
namespace UnityEngine
{
	public class AudioClip : Object
	{
		// Length in seconds of game time.
		public float length;
	}

	public class AudioSource : Behaviour
	{
		private float playingUntil = -1f;

		public AudioClip clip;
		public float volume = 1f;
		public float time;
		public bool loop;
		public Audio.AudioMixerGroup outputAudioMixerGroup;

		// Playing lasts until Stop, or for a clip that does not loop until its length has passed in game time.
		public bool isPlaying
		{
			get { return playingUntil >= 0f && (playingUntil == float.MaxValue || Time.time < playingUntil); }
		}

		public void Play()
		{
			if (clip != null)
			{
				Debug.Log("[Audio] " + name + ": " + clip.name);
				playingUntil = loop ? float.MaxValue : Time.time + clip.length - time;
			}
		}

		public void PlayOneShot(AudioClip oneShot)
		{
			if (oneShot != null) Debug.Log("[Audio] " + name + ": " + oneShot.name);
			if (oneShot != null && playingUntil != float.MaxValue)
			{
				playingUntil = Mathf.Max(playingUntil, Time.time + oneShot.length);
			}
		}

		public void Stop()
		{
			playingUntil = -1f;
		}
	}
}
