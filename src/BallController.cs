/*
 * Spawns, throws and retires the player's balls in response to drag input, trigger hits and game
 * events. A drag start creates a ball where the touch ray meets the input area. The matching drag
 * finish turns the drag vector into a force and throws that same ball, so the two handlers must
 * run in that order. Recent balls are kept in a list, and the oldest starts fading once more than
 * five exist. Each throw advances to the next configured color, and spawns, cancels and
 * destructions are reported through static events.
 */
using UnityEngine;
using System.Collections.Generic;

public class BallController : MonoBehaviour {
	/// <summary>
	/// Raised after each throw. The first argument is the raw drag vector times maxForceFactor, not
	/// the normalized force that is passed separately.
	/// </summary>
	public delegate void OnSpawnNewBallHandler(Vector3 forceDirction, Vector3 startPosition, Vector3 endPosition, Color32 ballColor, Vector3 force, Vector3 worldPosition);
	public static event OnSpawnNewBallHandler OnSpawnNewBall;

	public delegate void OnNewTargetColorHandler(Color32 ballColor);
	public static event OnNewTargetColorHandler OnNewTargetColor;

	public delegate void OnBallDestoryedHandler();
	public static event OnBallDestoryedHandler OnBallDestroyed;

	public delegate void OnBallShotCancelInitializedHandler();
	public static event OnBallShotCancelInitializedHandler OnBallShotCancelInitialized;

	[SerializeField]
	int maxDragLength = 240; //in pixel

	[SerializeField]
	float maxForceFactor = 10f;

	/// <summary>
	/// Assigned in Awake, so other scripts can reach it only after this component has woken.
	/// </summary>
	public static BallController Instance;

	[SerializeField]
	public Color32[] BallColors;
	/// <summary>
	/// Index into BallColors of the color the next normal ball gets. It is reset to 0 at level
	/// start and in the Init state, and advanced after each throw.
	/// </summary>
	public int BallColorIndex;

	[SerializeField]
	GameObject ballPrefab;
	[SerializeField]
	GameObject goldBallPref;
	/// <summary>
	/// The ball created by the latest drag start. The throw, cancel and destroy handlers act only
	/// on this ball.
	/// </summary>
	GameObject ball;

	/// <summary>
	/// Parent for new balls, refreshed from the object tagged Level at each drag start; if none is
	/// found the previous parent is kept.
	/// </summary>
	Transform ballParents;

	/// <summary>
	/// Unity's overloaded bool check makes this skip both null and already destroyed objects.
	/// </summary>
	public void BallHitsBlackHolePortal (GameObject ball)
	{
		if (ball) {
			Destroy(ball);
		}
	}

	[SerializeField]
	public Color32 goldColor = new Color32(255,172,0,255);

	public int GetMaxDragLength() {
		return maxDragLength;
	}

	public float GetMaxForceFactor() {
		return maxForceFactor;
	}

	/// <summary>
	/// Subscriptions made here last for the component's whole life, whereas those in OnEnable are
	/// dropped while it is disabled.
	/// </summary>
	void Awake(){
		Instance = this;

		balls = new List<GameObject>();

		GameController.OnGameStateChanged += HandleOnGameStateChanged;
		InputController.OnDragStart += HandleOnDragStart;
		InputController.OnDragFinish += HandleOnDragFinished;
		InputController.OnFingerEnteredCancelShotArea += HandleFingerEnteredCancelShotArea;
		InputController.OnDestroyBall += HandleOnDestroyBall;

		RoomExtentTrigger.OnBallHitRoomExtentTrigger += HandleOnBallHitRoomExtentTrigger;
		WinBoxTrigger.OnBallHitBoxTrigger += HandleOnBallHitBoxTrigger;
		DeathTrigger.OnBallHitDeathTrigger += HandleOnBallHitRoomExtentTrigger;

		LevelController.OnStartLevel += HandleOnStartLevel;
	}

	void OnDestroy(){
		GameController.OnGameStateChanged -= HandleOnGameStateChanged;
		InputController.OnDragStart -= HandleOnDragStart;
		InputController.OnDragFinish -= HandleOnDragFinished;
		InputController.OnFingerEnteredCancelShotArea -= HandleFingerEnteredCancelShotArea;
		InputController.OnDestroyBall -= HandleOnDestroyBall;

		RoomExtentTrigger.OnBallHitRoomExtentTrigger -= HandleOnBallHitRoomExtentTrigger;
		WinBoxTrigger.OnBallHitBoxTrigger -= HandleOnBallHitBoxTrigger;
		DeathTrigger.OnBallHitDeathTrigger -= HandleOnBallHitRoomExtentTrigger;

		LevelController.OnStartLevel -= HandleOnStartLevel;
	}

	void OnEnable(){
		CancelGamePopup.OnCancelPopUp += HandleOnCancelPopUp;
		GameController.OnRoundFinished += HandleOnRoundFinished;
		LevelController.OnResetLoadedLevel += HandleOnResetLoadedLevel;
	}

	void OnDisable(){
		CancelGamePopup.OnCancelPopUp -= HandleOnCancelPopUp;
		GameController.OnRoundFinished -= HandleOnRoundFinished;
		LevelController.OnResetLoadedLevel -= HandleOnResetLoadedLevel;
	}

	void HandleOnStartLevel ()
	{
		balls = new List<GameObject>();
		BallColorIndex = 0;
	}

	void HandleOnResetLoadedLevel ()
	{
		DestroyBalls ();
	}

	/// <summary>
	/// Treats the end of a round like an opened cancel popup, so all tracked balls leave the Ball
	/// layer.
	/// </summary>
	void HandleOnRoundFinished (MultiplayerMatch match, bool perfect)
	{
		HandleOnCancelPopUp (true, false);
	}

	/// <summary>
	/// An open popup moves every tracked ball to the Default layer, and closing it undoes that per
	/// ball.
	/// </summary>
	void HandleOnCancelPopUp (bool isShown, bool yesButtonPressed)
	{
		if(balls == null)
			return;
		if (isShown){
			for (int i = 0; i < balls.Count; i++) {
				if(balls[i] != null)
					balls[i].layer = LayerMask.NameToLayer("Default");
			}
		}
		else {
			// Retired balls go back to their old-ball state, not to the Ball layer.
			for (int i = 0; i < balls.Count; i++) {
				if(balls[i] != null && balls[i].GetComponent<Ball>().IsBallActive())
					balls[i].layer = LayerMask.NameToLayer("Ball");
				else if(balls[i] != null)
					DeactivateBall(balls[i]);
			}
		}
	}

	/// <summary>
	/// Retires all earlier balls before creating the new one, so only the newest ball stays active.
	/// </summary>
	void HandleOnDragStart(Vector2 startPosition){

		DeactivateBalls ();

		GameObject cameraGO = GameObject.FindGameObjectWithTag("MainCamera");
		if(cameraGO == null)
			return;
		Camera mainCam = cameraGO.GetComponent<Camera>();
		Vector3 worldPosition = new Vector3();

		RaycastHit hit;

		//wheck only objects with inputArea layer mask
		if (Physics.Raycast(mainCam.ScreenPointToRay(startPosition), out hit, 100.0f, (1 << LayerMask.NameToLayer("InputArea")))) {
			if (hit.collider.tag == "InputArea") {
				worldPosition = hit.point;
			}
		}

		// With no tries recorded yet the golden ball is used. InitAndThrowBall repeats this test
		// so the spawn event reports the matching color.
		if(GameController.Instance.CurrentTries.Count < 1){
			ball = Instantiate(goldBallPref);
			ball.GetComponent<Ball>().InitGoldenBall();
		}else{
			ball = Instantiate(ballPrefab);
			ball.GetComponent<Ball>().Init(BallColors[BallColorIndex]);
		}

		balls.Add(ball);

		// Drops destroyed entries from the front. The loop always stops at the ball just added,
		// which is not null.
		while(balls[0] == null){
			balls.RemoveAt(0);
		}

		// Keeps at most five tracked balls: adding a sixth gives a Count of 6, so the oldest
		// starts fading and leaves the list.
		if (balls.Count>5 && balls[0] != null)
		{
			balls[0].AddComponent<FadeOutBall>();
			balls.RemoveAt(0);
		}

		GameObject levelObject = GameObject.FindGameObjectWithTag ("Level");
		if (levelObject != null) {
			ballParents = levelObject.transform;
		}

		ball.transform.SetParent (ballParents);
		ball.transform.position = worldPosition;
	}

	void HandleOnGameStateChanged (GameController.PlayState gameState)
	{
		switch (gameState) {
		case GameController.PlayState.Init:
			balls = new List<GameObject>();
			BallColorIndex = 0;
			break;
		case GameController.PlayState.Play:

			break;
		case GameController.PlayState.GameOver:

			break;
		case GameController.PlayState.BoxHit:

			break;
		default:
			break;
		}
	}

	/// <summary>
	/// Only plays the small effect and raises the cancel event; the ball itself is not destroyed
	/// here.
	/// </summary>
	void HandleFingerEnteredCancelShotArea ()
	{
		if(ball == null)
			return;
		Instantiate (FxController.Instance.BallDestroySmallFXResource, ball.transform.position, FxController.Instance.BallDestroySmallFXResource.transform.rotation);

		if (OnBallShotCancelInitialized != null)
			OnBallShotCancelInitialized();
	}

	/// <summary>
	/// Destroy takes effect at frame end, after which the null check above makes repeated calls
	/// return early.
	/// </summary>
	void HandleOnDestroyBall ()
	{
		if(ball == null)
			return;
		Instantiate (FxController.Instance.BallDestroyFXResource, ball.transform.position, FxController.Instance.BallDestroyFXResource.transform.rotation);
		Destroy (ball.gameObject);

		if (OnBallDestroyed != null)
			OnBallDestroyed ();

	}

	void HandleOnDragFinished (Vector3 startPosition, Vector3 endPosition)
	{
		InitAndThrowBall(startPosition, endPosition);
	}

	/// <summary>
	/// Shared by the room extent and death triggers. The FadeOutBall check keeps a ball from being
	/// handled twice.
	/// </summary>
	void HandleOnBallHitRoomExtentTrigger (GameObject ball)
	{
		if (ball && ball.GetComponent<FadeOutBall>() == null)
		{
			ball.AddComponent<FadeOutBall>().TimePassed = 2f;
			ball.GetComponent<Ball>().DestroyBall();
		}
	}

	/// <summary>
	/// Every tracked ball starts fading, the ball that hit the box is destroyed outright, and the
	/// game state moves to BoxHit.
	/// </summary>
	void HandleOnBallHitBoxTrigger (GameObject ball)
	{
		for (int i = 0; i < balls.Count; i++) {
			if(balls[i] != null)
				balls[i].AddComponent<FadeOutBall>();
		}
		Destroy (ball);

		GameController.Instance.CurrentGameState = GameController.PlayState.BoxHit;
	}

	/// <summary>
	/// The direction is start minus end, so the ball flies opposite to the drag. The force is
	/// computed before the null check, which only guards the throw.
	/// </summary>
	private void InitAndThrowBall(Vector3 startPosition, Vector3 endPosition) {
		float forceFactor = CalcForce (startPosition, endPosition);

		Vector3 distance = startPosition - endPosition;
		Vector3 force = distance.normalized * forceFactor;
		if(ball == null)
			return;
		
		ballScript = ball.GetComponent<Ball> ();

		if (ballScript == null) {
			Debug.LogWarning ("Ball is Missing Ball Script");
			return;
		}

		ballScript.Throw (force, true);

		
		if (OnSpawnNewBall != null){
			if(GameController.Instance.CurrentTries.Count < 1)
				OnSpawnNewBall (distance * maxForceFactor, startPosition, endPosition, goldColor, force, ball.transform.position);
			else
				OnSpawnNewBall (distance * maxForceFactor, startPosition, endPosition, BallColors[BallColorIndex], force, ball.transform.position);
		}

		// Increment ColorIndex
		if (BallColorIndex < (BallColors.Length - 1)) {
			// Wraps around: with three colors the index runs 0, 1, 2, 0. It also advances after a
			// golden ball.
			BallColorIndex ++;
		} else
			BallColorIndex = 0;
	}
	
	/// <summary>
	/// The distance between the two scaled points is mapped by Helpers.FXLinear from
	/// 0..maxDragLength onto 0..maxForceFactor.
	/// </summary>
	public float CalcForce(Vector3 startPosition, Vector3 endPosition) {
		Vector2 startPos = Helpers.AdjustPositionToScreenScale(startPosition);
		Vector2 endPos = Helpers.AdjustPositionToScreenScale(endPosition);
		
		float length = Vector2.Distance(startPos, endPos);

		// linear interpolation avoiding over and under shots
		return Helpers.FXLinear(length, 0f, maxDragLength, 0f, maxForceFactor);
	}
	
	/// <summary>
	/// Most recent balls, oldest first. Entries become null once Unity destroys them, hence the
	/// null checks wherever the list is walked.
	/// </summary>
	List<GameObject> balls = new List<GameObject>();
	Ball ballScript;

	void DeactivateBalls(){
		if(balls == null)
			return;
		if (balls.Count == 0)
			return;

		for (int i = 0; i < balls.Count; i++) {
			if(balls[i] != null)
				DeactivateBall(balls[i]);
		}
	}

	void DeactivateBall(GameObject ball){
		ball.GetComponent<Ball>().SwitchToOldBall();
	}

	/// <summary>
	/// Destroys every tracked ball and empties the list; called when a loaded level is reset.
	/// </summary>
	void DestroyBalls(){
		if(balls == null)
			return;
		if (balls.Count == 0)
			return;

		for (int i = 0; i < balls.Count; i++) {
			if(balls[i])
			Destroy(balls[i]);
		}

		balls.Clear ();
	}
}
