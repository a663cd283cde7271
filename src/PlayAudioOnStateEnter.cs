/*
 * Animator state behaviour that, each time its state is entered, asks the SoundController to play
 * the chosen sound at the origin after Delay.
 */
using UnityEngine;


public class PlayAudioOnStateEnter : StateMachineBehaviour
{
	public SoundController.SoundType SoundType;
	public float Delay;

	override public void OnStateEnter (Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if (SoundController.Instance != null)
			SoundController.Instance.PlaySound (SoundType, Vector3.zero, Delay);
	}
}
