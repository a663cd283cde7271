/*
 * Shows the current ball try number and moves its text and parent between the Default and Ball
 * layers. Level start and replay bring it to the Ball layer. Enabling, level reset and a cancel
 * confirmed with yes return it to Default.
 */
using UnityEngine;
using UnityEngine.UI;


public class SetBallTries : MonoBehaviour
{
	[SerializeField]
	private Text ballTries;

	/// <summary>
	/// Holds the number the next spawned ball will show.
	/// </summary>
	private int tries = 1;

	void OnEnable ()
	{
		BallController.OnSpawnNewBall += HandleOnSpawnNewBall;
		LevelController.OnStartLevel += HandleOnStartLevel;
		CancelGamePopup.OnCancelPopUp += HandleOnCancelPopUp;
		LevelController.OnResetLoadedLevel += HandleOnResetLoadedLevel;
		ReplayController.OnReplayStarted += HandleOnReplayStarted;

		SetLayer (false);
	}

	void OnDisable ()
	{
		BallController.OnSpawnNewBall -= HandleOnSpawnNewBall;
		LevelController.OnStartLevel -= HandleOnStartLevel;
		CancelGamePopup.OnCancelPopUp -= HandleOnCancelPopUp;
		LevelController.OnResetLoadedLevel -= HandleOnResetLoadedLevel;
		ReplayController.OnReplayStarted -= HandleOnReplayStarted;
	}

	void HandleOnReplayStarted ()
	{
		SetLayer (true);
	}

	void HandleOnResetLoadedLevel ()
	{
		tries = 1;		
		ballTries.text = tries.ToString ();
		
		SetLayer (false);
	}
	
	void HandleOnStartLevel ()
	{
		tries = 1;
		ballTries.text = tries.ToString ();
		
		SetLayer (true);
	}

	void HandleOnSpawnNewBall (Vector3 forceDirection, Vector3 startPosition, Vector3 endPosition, Color32 ballColor, Vector3 force, Vector3 worldPosition)
	{
		// Shows the number first, then increments it, so the first spawn shows 1 and the second
		// shows 2.
		ballTries.text = tries.ToString ();
		tries++;
	}

	void HandleOnCancelPopUp (bool isShown, bool yesButtonPressed)
	{
		if (yesButtonPressed) {
			SetLayer (false);
		}
	}

	/// <summary>
	/// The parent and this object always end up on the same layer.
	/// </summary>
	void SetLayer (bool setInFrontOfBlur)
	{
		if (!setInFrontOfBlur) {
			gameObject.transform.parent.gameObject.layer = LayerMask.NameToLayer ("Default");
			gameObject.layer = LayerMask.NameToLayer ("Default");
		} else {
			gameObject.transform.parent.gameObject.layer = LayerMask.NameToLayer ("Ball");
			gameObject.layer = LayerMask.NameToLayer ("Ball");
		}
	}
}
