/*
 * Replays a finished multiplayer match by respawning both players' recorded throws as balls in the
 * level. A start-replay event loads the two players' tries into queues, and after a one-second
 * Invoke StartReplay sets isReplayStarted. From then on FixedUpdate dequeues tries, by frame count
 * or by elapsed time, and raises OnSpawnReplayBall. Its handler here instantiates, colours, places
 * and then throws each ball. Two box hits, or ten seconds after both queues empty, raise
 * OnReplayFinished. The result screen opens in HandleOnReplayFinished, which SkipReplay or the box
 * animation finishing reaches. Leaving the PlayRoom screen stops pending work and destroys the
 * balls.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ReplayController : MonoBehaviour {

	[SerializeField] private GameObject ballPrefab = null;

	#region events

	public delegate void OnReplayFinishedHandler();
	public static event OnReplayFinishedHandler OnReplayFinished;

	public delegate void OnReplayStartedHandler();
	public static event OnReplayStartedHandler OnReplayStarted;

	public delegate void OnSpawnReplayBallHandler(TryPackage currentTry, bool isOtherPlayer);
	public static event OnSpawnReplayBallHandler OnSpawnReplayBall;

	public delegate void OnReplaySkippedHandler();
	public static event OnReplaySkippedHandler OnReplaySkipped;

	#endregion

	#region private vars

	private PlayerPackage otherPlayer;
	private ReplayMode currentReplayMode = ReplayMode.FrameBased;
	private GameObject ballGO;
	private Ball ballScript;
	/// <summary>
	/// Holds the last transform tagged "Level"; if none is found, the previous one is reused.
	/// </summary>
	private Transform ballParent;
	private bool isReplayStarted;
	private bool isReplayFinished;
	private float secondsPassed = 0f;
	private float secondsPassedReplayFinished = 0f;
	private int frameCnt = 0;
	private List<TryPackage> playerTries = new List<TryPackage>();
	private List<TryPackage> otherPlayerTries = new List<TryPackage>();
	private List<GameObject> otherPlayerBalls = new List<GameObject>();
	private List<GameObject> playerBalls = new List<GameObject>();
	private MultiplayerMatch currentMatch;
	private int boxHitCnt;
	private bool isSendReplayFinished;

	#endregion

	#region public vars

	public enum ReplayMode { TimeBased, FrameBased };
	[SerializeField] private int maxDragLength = 240;
	[SerializeField] private float maxForceFactor = 10f;

	#endregion

	#region singleton

	public static ReplayController Instance;

	#endregion

	#region public interface

	/// <summary>
	/// When no replay is running, only the skip event fires, since HandleOnReplayFinished returns
	/// early.
	/// </summary>
	public void SkipReplay(){
		if (OnReplaySkipped != null) {
			OnReplaySkipped ();
		}
		HandleOnReplayFinished ();
	}

	#endregion

	#region unity interface

	void Awake(){
		Instance = this;
	}

	/// <summary>
	/// The lists are rebuilt on each enable. Spawning is routed through this class's own public
	/// event, so other listeners see every replay ball.
	/// </summary>
	void OnEnable(){
		otherPlayerBalls = new List<GameObject> ();
		playerBalls = new List<GameObject> ();
		playerTries = new List<TryPackage> ();
		otherPlayerTries = new List<TryPackage> ();
		OnSpawnReplayBall += HandleOnSpawnReplayBall;
		NotificationItemData.OnStartReplay += HandleOnStartReplay;
		InvitationPopup.OnStartReplay += HandleOnStartReplay;
		GameState.OnGameScreenChanged += HandleOnGameScreenChanged;
		WinBoxTrigger.OnReplayBallHitBoxTrigger += HandleOnReplayBallHitBoxTrigger;
		BoxPlayAnimation.OnBoxAnimationFinished += HandleOnReplayFinished;
	}

	void OnDisable(){
		OnSpawnReplayBall -= HandleOnSpawnReplayBall;
		NotificationItemData.OnStartReplay -= HandleOnStartReplay;
		InvitationPopup.OnStartReplay -= HandleOnStartReplay;
		GameState.OnGameScreenChanged -= HandleOnGameScreenChanged;
		WinBoxTrigger.OnReplayBallHitBoxTrigger -= HandleOnReplayBallHitBoxTrigger;
		BoxPlayAnimation.OnBoxAnimationFinished -= HandleOnReplayFinished;
	}

	#endregion

	#region event handler

	private void HandleOnReplayFinished(){
		if (!isReplayStarted) {
			return;
		}
		// Restores normal game speed before the result screen opens.
		Time.timeScale = 1;
		GuiController.Instance.OpenResultScreen (currentMatch);
		// Clearing these flags stops FixedUpdate from spawning balls or sending the finish event
		// again.
		isSendReplayFinished = false;
		isReplayFinished = false;
		isReplayStarted = false;
	}

	private void HandleOnReplayBallHitBoxTrigger(GameObject ball){
		if (!isReplayStarted) {
			return;
		}
		// Marks the ball destroyed and fades it out instead of destroying it at once.
		Ball ballScript = ball.GetComponent<Ball> ();
		if (ballScript != null) {
			ballScript.IsDestroyed = true;
		}
		ball.AddComponent<FadeOutBall> ();
		boxHitCnt = boxHitCnt + 1;
		// Two hits end the replay; each later hit raises the event again.
		if (boxHitCnt >= 2 && OnReplayFinished != null) {
			OnReplayFinished ();
		}
	}

	private void HandleOnGameScreenChanged(GameState.GameScreen gameScreen){
		if (gameScreen != GameState.GameScreen.PlayRoom) {
			// Drops a pending StartReplay Invoke and any ThrowBall coroutines still waiting.
			// Emptying the queues means FixedUpdate spawns nothing more.
			CancelInvoke ();
			StopAllCoroutines ();
			otherPlayerTries = new List<TryPackage> ();
			playerTries = new List<TryPackage> ();
			// The replay balls of both players are destroyed here.
			for (int i = 0; i < otherPlayerBalls.Count; i++) {
				Destroy(otherPlayerBalls[i]);
			}
			for (int i = 0; i < playerBalls.Count; i++) {
				Destroy(playerBalls[i]);
			}
		}
	}

	private void InitMatchData(MultiplayerMatch match){
		currentMatch = match;
		otherPlayerTries = new List<TryPackage> ();
		playerTries = new List<TryPackage> ();

		// The side whose creator is not the local player counts as the other player, and the local
		// player's tries come from the opposite side.
		if (match.MatchData.PlayerCreated.PlayerId != GameState.Instance.Player.PlayerId) {
			otherPlayerTries.AddRange (match.MatchData.PlayerCreatedTries);
			otherPlayer = match.MatchData.PlayerCreated;
			playerTries.AddRange (match.MatchData.PlayerJoinedTries);
		} else {
			otherPlayerTries.AddRange (match.MatchData.PlayerJoinedTries);
			otherPlayer = match.MatchData.PlayerJoined;
			playerTries.AddRange (match.MatchData.PlayerCreatedTries);
		}
		// check to use the time for replaying instead the frame counter (old version)
		currentReplayMode = ReplayMode.FrameBased;
		// A first try with Frame -1 on either side switches the whole replay to time-based timing.
		if (otherPlayerTries.Count > 0 && otherPlayerTries [0].Frame == -1) {
			currentReplayMode = ReplayMode.TimeBased;
		}
		if (playerTries.Count > 0 && playerTries [0].Frame == -1) {
			currentReplayMode = ReplayMode.TimeBased;
		}
		DebugController.Log ("Use " + currentReplayMode + " ReplayMode");
	}

	void FixedUpdate(){
		if (!isReplayStarted) {
			return;
		}
		// used to create new shadow ball for other player because he is already offline
		frameCnt++;
		if (currentReplayMode == ReplayMode.FrameBased) {
			// Each ball spawns 60 steps before its recorded frame, because ThrowBall waits 60
			// fixed steps. For example, Frame 200 spawns when frameCnt reaches 141. At most one
			// try per side is dequeued per step.
			if (otherPlayerTries.Count > 0 && frameCnt > otherPlayerTries [0].Frame - 60) {
				if (OnSpawnReplayBall != null) {
					OnSpawnReplayBall (otherPlayerTries [0], true);
				}
				otherPlayerTries.RemoveAt (0);
			}
			if (playerTries.Count > 0 && frameCnt > playerTries [0].Frame - 60) {
				if (OnSpawnReplayBall != null) {
					OnSpawnReplayBall (playerTries [0], false);
				}
				playerTries.RemoveAt (0);
			}
		}
		if (currentReplayMode == ReplayMode.TimeBased) {
			secondsPassed = secondsPassed + Time.fixedDeltaTime;
			// A try with Time 3.5 spawns once more than 2.5 seconds of fixed time have passed.
			if (otherPlayerTries.Count > 0 && secondsPassed > otherPlayerTries [0].Time - 1f) {
				if (OnSpawnReplayBall != null) {
					OnSpawnReplayBall (otherPlayerTries [0], true);
				}
				otherPlayerTries.RemoveAt (0);
			}
			if (playerTries.Count > 0 && secondsPassed > playerTries [0].Time - 1f) {
				if (OnSpawnReplayBall != null) {
					OnSpawnReplayBall (playerTries [0], false);
				}
				playerTries.RemoveAt (0);
			}
		}
		// Once both queues are empty a ten-second countdown runs, and isSendReplayFinished makes
		// the event fire once per replay.
		if (otherPlayerTries.Count == 0 && playerTries.Count == 0) {
			isReplayFinished = true;
		}
		if (isReplayFinished) {
			secondsPassedReplayFinished = secondsPassedReplayFinished + Time.fixedDeltaTime;
			if (secondsPassedReplayFinished > 10f && !isSendReplayFinished) {
				isSendReplayFinished = true;
				if (OnReplayFinished != null) {
					OnReplayFinished ();
				}
			}
		}
	}

	private void HandleOnSpawnReplayBall(TryPackage currentTry, bool isOtherPlayer){
		ballGO = Instantiate (ballPrefab);
		if (isOtherPlayer) {
			otherPlayerBalls.Add (ballGO);
			// Drops leading entries whose balls were already destroyed. The new ball was just
			// added, so the loop always stops before the list empties.
			while (otherPlayerBalls [0] == null) {
				otherPlayerBalls.RemoveAt (0);
			}
			// Keeps at most five balls per side; when a sixth arrives, the oldest fades out and
			// leaves the list.
			if (otherPlayerBalls.Count > 5 && otherPlayerBalls [0] != null) {
				otherPlayerBalls [0].AddComponent<FadeOutBall> ();
				otherPlayerBalls.RemoveAt (0);
			}
		} else {
			playerBalls.Add (ballGO);
			while (playerBalls [0] == null) {
				playerBalls.RemoveAt (0);
			}
			if (playerBalls.Count > 5 && playerBalls [0] != null) {
				playerBalls [0].AddComponent<FadeOutBall> ();
				playerBalls.RemoveAt (0);
			}
		}
		Ball ballScript = ballGO.GetComponentInChildren<Ball> ();

		// set ball skin
		// other player
		if (isOtherPlayer) {
			// The other player's balls are white and the local player's are gold.
			ballScript.Init (Color.white);
		}
		// player
		else {
			ballScript.Init (BallController.Instance.goldColor);
		}
		// set ball parent
		GameObject level = GameObject.FindGameObjectWithTag ("Level");
		if (level != null) {
			ballParent = level.transform;
		}
		ballGO.transform.SetParent (ballParent);
		// The position goes on the Ball component's transform, which can be a child of the
		// instantiated object.
		ballScript.transform.position = currentTry.StartPositionInWorld;

		// update avatar image
		if (isOtherPlayer && otherPlayer != null) {
			SetShadowBallAvatar setAvatar = ballGO.GetComponentInChildren<SetShadowBallAvatar> ();
			setAvatar.UpdateAvatar (otherPlayer);
		} else {
			SetShadowBallAvatar setAvatar = ballGO.GetComponentInChildren<SetShadowBallAvatar> ();
			setAvatar.UpdateAvatar (GameState.Instance.Player);
		}

		StartCoroutine (ThrowBall (ballScript, currentTry.Force));
	}

	/// <summary>
	/// Waits 60 fixed steps before throwing; the null check covers a ball destroyed during the
	/// wait.
	/// </summary>
	IEnumerator ThrowBall(Ball ballScript, Vector3 force){
		for (int i = 0; i < 60; i++) {
			yield return new WaitForFixedUpdate();
		}
		if (ballScript != null) {
			ballScript.Throw (force, false);
		}
	}

	private void HandleOnStartReplay(MultiplayerMatch match){
		InitMatchData (match);
		// Cancels a StartReplay still pending from an earlier request, so only the latest match
		// starts.
		CancelInvoke ();
		boxHitCnt = 0;
		secondsPassed = 0f;
		secondsPassedReplayFinished = 0f;
		frameCnt = 0;
		// FixedUpdate stays idle during the one-second delay before StartReplay.
		isReplayStarted = false;
		isReplayFinished = false;
		isSendReplayFinished = false;
		// The string has to match the StartReplay method name for Invoke to find it.
		Invoke ("StartReplay", 1f);
	}

	void StartReplay(){
		isReplayStarted = true;
		if (OnReplayStarted != null) {
			OnReplayStarted ();
		}
	}

	#endregion
}
