/*
 * Plays the chosen sound at the origin whenever enabled, if a SoundController exists.
 */
using UnityEngine;


public class PlayAudio : MonoBehaviour
{
	public SoundController.SoundType SoundType;

	void OnEnable ()
	{
		if (SoundController.Instance != null)
			SoundController.Instance.PlaySound (SoundType, Vector3.zero);
	}
}
