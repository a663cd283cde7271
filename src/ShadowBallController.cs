/*
 * During a live challenge, plays back the opponent's recorded throws as white shadow balls next to
 * the player's own. Open-match and accept-challenge events fill otherPlayerTries. Level start runs
 * StartTimer, which counts whole seconds and raises OnSpawnShadowBall once each try's recorded
 * time minus one second has passed. The spawn handler replaces any shadow ball under the
 * "ShadowBallParent" object and throws the new one after a second. If the opponent's first try has
 * force and position at (-1,-1,-1), auto play instead replays jittered copies of the player's own
 * submitted throws, and the timer starts on the player's first throw.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ShadowBallController : MonoBehaviour {

	[SerializeField] private GameObject ballPrefab = null;

	#region events

	public delegate void OnSpawnShadowBallHandler(TryPackage currentTry);
	public static event OnSpawnShadowBallHandler OnSpawnShadowBall;

	#endregion

	#region private vars

	private PlayerPackage otherPlayer;
	private GameObject ballGO;
	private Ball ballScript;
	/// <summary>
	/// Set by InputController drag events; while it is true, StartTimer keeps counting seconds
	/// without spawning.
	/// </summary>
	private bool isDragActive;
	private bool isTryDummy;
	/// <summary>
	/// Cleared when the player's ball hits the win box; StartTimer ends at its next check of it.
	/// </summary>
	private bool spawnNewShadowBall;
	private List<TryPackage> otherPlayerTries = new List<TryPackage> ();
	private List<TryPackage> playerSubmittedTries = new List<TryPackage> ();
	private List<GameObject> balls = new List<GameObject>();

	#endregion

	#region public vars

	[SerializeField] private int maxDragLength = 240;
	[SerializeField] private float maxForceFactor = 10f;

	#endregion

	#region unity interface

	void OnEnable(){
		balls = new List<GameObject> ();
		playerSubmittedTries = new List<TryPackage> ();
		otherPlayerTries = new List<TryPackage> ();
		LevelController.OnStartLevel += HandleOnStartLevel;
		ServerCommunicationController.OnOpenMatchFound += InitMatchData;
		NotificationItemData.OnAcceptChallenge += HandleOnInitMatchData;
		InvitationPopup.OnAcceptChallenge += HandleOnInitMatchData;
		BallController.OnSpawnNewBall += HandleOnSpawnNewBall;
		GameController.OnGameStateChanged += HandleOnGameStateChanged;
		WinBoxTrigger.OnBallHitBoxTrigger += HandleOnBallHitBoxTrigger;
		OnSpawnShadowBall += HandleOnSpawnShadowBall;
		InputController.OnDragStart += HandleOnDragStart;
		InputController.OnDragFinish += HandleOnDragFinish;
		GameState.OnGameScreenChanged += HandleOnGameScreenChanged;
	}

	void OnDisable(){
		LevelController.OnStartLevel -= HandleOnStartLevel;
		ServerCommunicationController.OnOpenMatchFound -= InitMatchData;
		NotificationItemData.OnAcceptChallenge -= HandleOnInitMatchData;
		InvitationPopup.OnAcceptChallenge -= HandleOnInitMatchData;
		BallController.OnSpawnNewBall -= HandleOnSpawnNewBall;
		GameController.OnGameStateChanged -= HandleOnGameStateChanged;
		WinBoxTrigger.OnBallHitBoxTrigger -= HandleOnBallHitBoxTrigger;
		OnSpawnShadowBall -= HandleOnSpawnShadowBall;
		InputController.OnDragStart -= HandleOnDragStart;
		InputController.OnDragFinish -= HandleOnDragFinish;
		GameState.OnGameScreenChanged -= HandleOnGameScreenChanged;
	}

	#endregion

	#region event handler

	private void HandleOnGameScreenChanged(GameState.GameScreen gameScreen){
		if (gameScreen != GameState.GameScreen.PlayRoom) {
			StopAllCoroutines ();
			otherPlayerTries = new List<TryPackage> ();
			playerSubmittedTries = new List<TryPackage> ();
			isTryDummy = false;
			for (int i = 0; i < balls.Count; i++) {
				Destroy(balls[i]);
			}
		}
	}

	private void HandleOnDragFinish(Vector3 startPosition, Vector3 endPosition){
		isDragActive = false;
	}

	private void HandleOnDragStart(Vector2 startPosition){
		isDragActive = true;
	}

	private void HandleOnGameStateChanged(GameController.PlayState gameState){
		// Any play state other than Play destroys the spawned shadow balls.
		if (gameState != GameController.PlayState.Play) {
			for (int i = 0; i < balls.Count; i++) {
				Destroy(balls[i]);
			}
		}
	}

	private void HandleOnSpawnNewBall(Vector3 forceDirection, Vector3 startPosition, Vector3 endPosition, Color32 ballColor, Vector3 force, Vector3 worldPosition){
		// Records each of the player's throws by force and world position; auto play draws its
		// copies from this list.
		playerSubmittedTries.Add (new TryPackage(force, worldPosition, 0f, -1));

		// check for auto play
		if (playerSubmittedTries.Count == 1 && isTryDummy) {
			StopAllCoroutines ();
			StartCoroutine (StartTimer ());
		}
	}

	private void HandleOnBallHitBoxTrigger(GameObject ball){
		StopCoroutine (StartTimer ());
		// Stops StartTimer at its next check, so no further shadow balls spawn after the player
		// scores.
		spawnNewShadowBall = false;
	}

	private void HandleOnInitMatchData(MultiplayerMatch match, bool isFromNotificationScreen){
		InitMatchData (match);
	}

	private void InitMatchData(MultiplayerMatch match){
		otherPlayerTries = new List<TryPackage> ();

		if (match.MatchData.PlayerCreated.PlayerId != GameState.Instance.Player.PlayerId) {
			otherPlayerTries.AddRange (match.MatchData.PlayerCreatedTries);
			otherPlayer = match.MatchData.PlayerCreated;
		} else {
			otherPlayerTries.AddRange (match.MatchData.PlayerJoinedTries);
			otherPlayer = match.MatchData.PlayerJoined;
		}
		isTryDummy = false;
		if (otherPlayerTries.Count > 0) {
			// check for auto play
			if (Vector3.Distance (otherPlayerTries [0].StartPositionInWorld, new Vector3 (-1, -1, -1)) <= 0.01f
				&& Vector3.Distance (otherPlayerTries [0].Force, new Vector3 (-1, -1, -1)) <= 0.01f) {
				isTryDummy = true;
				// Clears earlier throws so auto play copies only the player's throws from this
				// match.
				playerSubmittedTries = new List<TryPackage> ();
			}
		}
	}

	private void HandleOnStartLevel(){
		playerSubmittedTries = new List<TryPackage> ();
		// Set for auto play too, whose timer starts with the player's first throw.
		spawnNewShadowBall = true;
		// The tutorial gets no shadow balls, and auto play waits for the player's first throw.
		if (isTryDummy || GameState.Instance.CurrentGameScreen == GameState.GameScreen.Tutorial) {
			return;
		}
		StopAllCoroutines ();
		StartCoroutine (StartTimer ());
	}

	IEnumerator StartTimer(){
		float secondsPassed = 0f;
		// Checks once per second. For example, a try with Time 2.5 spawns when secondsPassed
		// reaches 2, since 2 > 1.5. At most one try is dequeued per check, and auto play also uses
		// up one entry per spawn.
		while (otherPlayerTries.Count > 0) {
			if (!spawnNewShadowBall) {
				yield break;
			}
			yield return new WaitForSeconds (1f);
			secondsPassed += 1f;
			while (isDragActive) {
				if (!spawnNewShadowBall) {
					yield break;
				}
				yield return new WaitForSeconds (1f);
				secondsPassed += 1f;
			}
			// spawn another shadowball after the recorded time of the try
			if (secondsPassed > otherPlayerTries [0].Time - 1f) {
				// check for autoplay
				if (isTryDummy && playerSubmittedTries.Count > 0) {
					TryPackage dummyTry = new TryPackage ();
					// Copies the chosen throw through a JSON round trip, so the jitter leaves the
					// stored try unchanged.
					dummyTry.ParseJSON (playerSubmittedTries[Random.Range(0, playerSubmittedTries.Count)].GetJSON());
					// Shifts the force by up to ±250 and the start position by up to ±0.25 on x
					// and y, leaving z alone.
					dummyTry.Force = dummyTry.Force + new Vector3 (Random.Range (-250f, 250f), Random.Range (-250f, 250f), 0f);
					dummyTry.StartPositionInWorld = dummyTry.StartPositionInWorld + new Vector3 (Random.Range (-.25f, .25f), Random.Range (-.25f, .25f), 0f);
					if (OnSpawnShadowBall != null) {
						OnSpawnShadowBall (dummyTry);
					}
				}
				else {
					if (OnSpawnShadowBall != null) {
						OnSpawnShadowBall (otherPlayerTries[0]);
					}
				}
				otherPlayerTries.RemoveAt (0);
			}
		}
	}

	private void HandleOnSpawnShadowBall(TryPackage currentTry){
		// destroy old ball
		GameObject ballsParent = GameObject.FindGameObjectWithTag ("ShadowBallParent");
		// Without a tagged parent nothing spawns, but StartTimer has still dequeued the try.
		if (ballsParent == null) {
			return;
		}
		// Destroys the previous shadow balls, so only one shows at a time.
		foreach (Transform child in ballsParent.transform) {
			Destroy(child.gameObject);
		}

		ballGO = Instantiate (ballPrefab);
		balls.Add (ballGO);
		Ball ballScript = ballGO.GetComponentInChildren<Ball> ();

		// shadow ball is always white
		ballScript.Init (Color.white);
		// set ball parent
		ballGO.transform.SetParent (ballsParent.transform);
		ballScript.transform.position = currentTry.StartPositionInWorld;

		// update avatar image
		if (otherPlayer != null) {
			SetShadowBallAvatar setAvatar = ballGO.GetComponentInChildren<SetShadowBallAvatar> ();
			setAvatar.UpdateAvatar (otherPlayer);
		}
		StartCoroutine (ThrowBall(ballScript, currentTry.Force));
	}

	IEnumerator ThrowBall(Ball ballScript, Vector3 force){
		// Keeps the ball at its start position for one second before it is thrown.
		yield return new WaitForSeconds (1f);
		if (ballScript != null) {
			ballScript.Throw (force, false);
		}
	}

	#endregion
}
