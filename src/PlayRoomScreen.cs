using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// In-game panel of the play room: shows the shots of the running round and raises OnFinishRound
/// when the player leaves the round through its back button.
/// </summary>
public class PlayRoomScreen : MonoBehaviour
{
	public delegate void OnFinishRoundHandler();
	public static event OnFinishRoundHandler OnFinishRound;

	public enum WinLossState
	{
		Win,
		Loss
	}

	[SerializeField]
	private Text attemptText;

	/// <summary>
	/// Listeners decide what leaving means; GameController turns it into the back-button path,
	/// which asks before cancelling the match.
	/// </summary>
	public void ActionOnBackClick()
	{
		if (OnFinishRound != null) {
			OnFinishRound();
		}
	}

	void OnEnable()
	{
		GameController.OnAttemptChanged += HandleOnAttemptChanged;
		LevelController.OnStartLevel += HandleOnStartLevel;
	}

	void OnDisable()
	{
		GameController.OnAttemptChanged -= HandleOnAttemptChanged;
		LevelController.OnStartLevel -= HandleOnStartLevel;
	}

	void HandleOnStartLevel()
	{
		attemptText.text = "0";
	}

	void HandleOnAttemptChanged(int attempt)
	{
		attemptText.text = attempt.ToString();
	}
}
