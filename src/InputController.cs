using UnityEngine;

/// <summary>
/// Turns the first touch, or the left mouse button, into shots while a round is played: a press
/// starts a drag, moving reports it, and a release throws the ball. Releasing within the cancel
/// radius of the start destroys the ball instead, and a drag is never longer than
/// BallController's maximum. Positions are screen coordinates.
/// </summary>
public class InputController : MonoBehaviour
{
	public delegate void OnDragStartHandler(Vector2 startPosition);
	public static event OnDragStartHandler OnDragStart;

	public delegate void OnDragUpdateHandler(Vector3 startPosition, Vector3 endPosition, bool isValid);
	public static event OnDragUpdateHandler OnDragUpdate;

	public delegate void OnDragFinishHandler(Vector3 startPosition, Vector3 endPosition);
	public static event OnDragFinishHandler OnDragFinish;

	public delegate void OnFingerEnteredCancelShotAreaHandler();
	public static event OnFingerEnteredCancelShotAreaHandler OnFingerEnteredCancelShotArea;

	public delegate void OnDestroyBallHandler();
	public static event OnDestroyBallHandler OnDestroyBall;

	public delegate void OnFingerOutsideAreaHandler(bool showFeedback);
	public static event OnFingerOutsideAreaHandler OnFingerOutsideArea;

	/// <summary>
	/// In the same adjusted screen units as BallController's maximum drag length.
	/// </summary>
	[SerializeField]
	private float cancelShotRadius = 20f;

	private static int lastInputAreaId;

	private bool isDragging;
	private bool isInCancelArea;
	private bool isOutsideArea;
	private bool isBeyondMaxDragLength;
	private Vector3 dragStartPosition;

	public static int GetNewInputAreaId()
	{
		lastInputAreaId++;
		return lastInputAreaId;
	}

	void Update()
	{
		bool isPressed;
		Vector3 position;

		if (Input.touchCount > 0) {
			Touch touch = Input.GetTouch(0);
			position = touch.position;
			isPressed = touch.phase != TouchPhase.Ended && touch.phase != TouchPhase.Canceled;
		} else {
			position = Input.mousePosition;
			isPressed = Input.GetMouseButton(0);
		}

		if (!isDragging) {
			if (isPressed && IsInputActive()) {
				StartDrag(position);
			}
			return;
		}

		Vector3 endPosition = ClampToMaxDragLength(position);

		if (!isPressed) {
			FinishDrag(endPosition);
			return;
		}

		UpdateDrag(endPosition);
	}

	/// <summary>
	/// Shots count only in a running round of a match or the tutorial.
	/// </summary>
	bool IsInputActive()
	{
		if (GameController.Instance == null || GameController.Instance.CurrentGameState != GameController.PlayState.Play) {
			return false;
		}

		GameState.GameScreen gameScreen = GameState.Instance.CurrentGameScreen;
		return gameScreen == GameState.GameScreen.PlayRoom || gameScreen == GameState.GameScreen.Tutorial;
	}

	void StartDrag(Vector3 position)
	{
		isDragging = true;
		isInCancelArea = true;
		isOutsideArea = false;
		dragStartPosition = position;

		if (OnDragStart != null) {
			OnDragStart(position);
		}
	}

	/// <summary>
	/// Coming back into the cancel radius warns that the shot will be cancelled; pulling past the
	/// maximum length shows the area feedback until the finger is back within it.
	/// </summary>
	void UpdateDrag(Vector3 endPosition)
	{
		bool wasInCancelArea = isInCancelArea;
		isInCancelArea = GetDragLength(endPosition) < cancelShotRadius;

		if (isInCancelArea && !wasInCancelArea && OnFingerEnteredCancelShotArea != null) {
			OnFingerEnteredCancelShotArea();
		}

		if (isOutsideArea != isBeyondMaxDragLength) {
			isOutsideArea = isBeyondMaxDragLength;
			if (OnFingerOutsideArea != null) {
				OnFingerOutsideArea(isOutsideArea);
			}
		}

		if (OnDragUpdate != null) {
			OnDragUpdate(dragStartPosition, endPosition, !isInCancelArea);
		}
	}

	void FinishDrag(Vector3 endPosition)
	{
		isDragging = false;

		if (isOutsideArea && OnFingerOutsideArea != null) {
			OnFingerOutsideArea(false);
		}

		if (GetDragLength(endPosition) < cancelShotRadius) {
			if (OnDestroyBall != null) {
				OnDestroyBall();
			}
			return;
		}

		if (OnDragFinish != null) {
			OnDragFinish(dragStartPosition, endPosition);
		}
	}

	/// <summary>
	/// The adjusted scale is linear, so shortening the screen delta by the same factor gives
	/// exactly the maximum length.
	/// </summary>
	Vector3 ClampToMaxDragLength(Vector3 position)
	{
		float dragLength = GetDragLength(position);
		int maxDragLength = BallController.Instance.GetMaxDragLength();

		isBeyondMaxDragLength = dragLength > maxDragLength;
		if (!isBeyondMaxDragLength) {
			return position;
		}

		return dragStartPosition + (position - dragStartPosition) * (maxDragLength / dragLength);
	}

	float GetDragLength(Vector3 position)
	{
		return Vector2.Distance(Helpers.AdjustPositionToScreenScale(dragStartPosition), Helpers.AdjustPositionToScreenScale(position));
	}
}
