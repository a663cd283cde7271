/*
 * Lets the player skip a replay or speed it up by cycling Time.timeScale through 1x, 2x and 4x,
 * showing the factor on a label. Normal speed is restored when the replay finishes.
 */
using UnityEngine;
using UnityEngine.UI;

public class ReplayScreen : MonoBehaviour
{
	[SerializeField] private Text speedUpLabel;
	private ReplaySpeed currentReplaySpeed;

	public void ActionSpeedUp ()
	{
		int nextSpeedIndex = (int)currentReplaySpeed + 1;

		// Wraps past the last member back to Normal; for example, Quad (2) + 1 = 3 > 2 becomes 0.
		if (nextSpeedIndex > System.Enum.GetNames (typeof(ReplaySpeed)).Length - 1) {
			nextSpeedIndex = 0;
		}

		currentReplaySpeed = (ReplaySpeed)nextSpeedIndex;

		switch (currentReplaySpeed) {
			case ReplaySpeed.Normal:
				speedUpLabel.text = "1x";
				Time.timeScale = 1;

				break;
			case ReplaySpeed.Double:
				speedUpLabel.text = "2x";
				Time.timeScale = 2;

				break;

			case ReplaySpeed.Quad:
				speedUpLabel.text = "4x";
				Time.timeScale = 4;

				break;
		}
	}

	public void ActionSkipReplay ()
	{
		ReplayController.Instance.SkipReplay ();
	}

	void OnEnable ()
	{
		// Starting at Quad makes the following ActionSpeedUp wrap to Normal, so each replay opens
		// at 1x with the label set.
		currentReplaySpeed = ReplaySpeed.Quad;
		ActionSpeedUp ();
		ReplayController.OnReplayFinished += HandleOnReplayFinished;
	}

	void OnDisable ()
	{
		ReplayController.OnReplayFinished -= HandleOnReplayFinished;
	}

	private void HandleOnReplayFinished ()
	{
		Time.timeScale = 1;
	}

	#region ENUMS

	private enum ReplaySpeed
	{
		Normal,
		Double,
		Quad
	}

	#endregion
}
