/*
 * Opens and closes the game's popups, each held as a serialized scene reference that is activated
 * with SetActive and, for most of them, then given its data through Init. Awake publishes the
 * component as the static Instance so other controllers can reach it. While enabled, it listens
 * for screen changes. On each return to the main menu after the tutorial has been shown, it
 * activates the share popup and then at most one more: a challenge invitation, a result
 * invitation, the login popup, or the game-score popup, in that priority.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupController : MonoBehaviour
{
	/// <summary>
	/// Assigned in Awake, so it is null before any instance has woken, and a later instance
	/// overwrites an earlier one.
	/// </summary>
	public static PopupController Instance;

	[SerializeField] private PlayVersusPopup playVersusPopup;
	[SerializeField] private NotificationResultPopup notificationResultPopup;
	[SerializeField] private CancelGamePopup cancelGamePopup;
	[SerializeField] private TutorialPopup tutorialPopup;
	[SerializeField] private ProfilePopup profilePopup;
	[SerializeField] private ValnenexRequestSuccessPopup valnenexRequestSuccessPopup;
	[SerializeField] private ValnenexGameScorePopup valnenexGameScorePopup;
	[SerializeField] private FacebookLoginPopup facebookLoginPopup;
	[SerializeField] private NativeSharePopup nativeSharePopup;
	[SerializeField] private InvitationPopup invitationPopup;
	[SerializeField] private GameObject noInternetConnectionPopup;
	[SerializeField] private LevelOverviewRebounceProTeaserPopup levelOverviewRebounceProTeaserPopup;

	public void ShowPlayVersusPopup (PlayerPackage otherPlayerPackage, int level, LevelController.LevelCategory levelCategory)
	{
		// Activation comes before Init, so the popup's OnEnable runs before Init hands it the
		// opponent and level.
		playVersusPopup.gameObject.SetActive (true);
		playVersusPopup.Init (otherPlayerPackage, level, levelCategory);
	}

	public void ShowNotificationResultPopup (PlayerPackage otherPlayerPackage, MultiplayerMatch match, bool hidePopupAutomatically)
	{
		notificationResultPopup.gameObject.SetActive (true);
		notificationResultPopup.Init (otherPlayerPackage, match, hidePopupAutomatically);
	}

	public void HideNotificationResultPopup ()
	{
		// Closing goes through the popup's own HidePopup rather than deactivating the object from
		// here.
		notificationResultPopup.HidePopup ();
	}

	public void ShowCancelGamePopup ()
	{
		// activeInHierarchy is also false while a parent is inactive, and in that case the popup
		// is still activated.
		if (!cancelGamePopup.gameObject.activeInHierarchy) {
			cancelGamePopup.gameObject.SetActive (true);
		}
	}

	private void ShowFacebookLoginPopup ()
	{
		facebookLoginPopup.gameObject.SetActive (true);
	}

	public void ShowTutorialPopup (TutorialController.TutorialStep tutorialStep, float timeTillHideAutomatically)
	{
		tutorialPopup.gameObject.SetActive (true);
		tutorialPopup.Init (tutorialStep, timeTillHideAutomatically);
	}

	public void HideTutorialPopUp ()
	{
		tutorialPopup.HidePopup ();
	}

	private void ShowInvitationPopup (MultiplayerMatch multiplayerMatch, bool isChallenge)
	{
		invitationPopup.gameObject.SetActive (true);
		invitationPopup.Init (multiplayerMatch, isChallenge);
	}

	public void ShowValnenexRequestSuccessPopup ()
	{
		valnenexRequestSuccessPopup.gameObject.SetActive (true);
	}

	private void ShowNativeSharePopup ()
	{
		nativeSharePopup.gameObject.SetActive (true);
	}

	public void SetProfilePopup ()
	{
		// Acts as a toggle: a visible profile popup is closed through its own HidePopup, and a
		// hidden one is activated.
		if (profilePopup.gameObject.activeInHierarchy) {
			profilePopup.HidePopup ();
		} else {
			profilePopup.gameObject.SetActive (true);
		}
	}

	private void ShowValnenexGameScorePopup ()
	{
		valnenexGameScorePopup.gameObject.SetActive (true);
	}

	public void ShowNoInternetConnectionPopup ()
	{
		noInternetConnectionPopup.SetActive (true);
	}

	public void ShowLevelOverviewRebounceProTeaserPopup (int rank)
	{
		levelOverviewRebounceProTeaserPopup.gameObject.SetActive (true);
		levelOverviewRebounceProTeaserPopup.Init(rank);
	}

	public bool IsLevelOverviewRebounceProTeaserPopupActive ()
	{
		// Returns false while any parent is inactive, even if the popup's own object is active.
		return levelOverviewRebounceProTeaserPopup.gameObject.activeInHierarchy;
	}

	void Awake ()
	{
		Instance = this;
	}

	void OnEnable ()
	{
		// Paired with OnDisable so a disabled controller neither reacts to screen changes nor
		// leaves a stale handler on the static event.
		GameState.OnGameScreenChanged += HandleOnGameScreenChanged;
	}

	void OnDisable ()
	{
		GameState.OnGameScreenChanged -= HandleOnGameScreenChanged;
	}

	private void HandleOnGameScreenChanged (GameState.GameScreen gameScreen)
	{
		if (gameScreen != GameState.GameScreen.MainMenu) {
			return;
		}

		// Until the tutorial has been shown, no popup opens on the main menu.
		if (!TutorialController.Instance.IsTutorialWasShown ()) {
			return;
		}

		// Activated on every qualifying main-menu visit, alongside whichever popup the checks
		// below choose.
		ShowNativeSharePopup ();

		// A pending challenge takes precedence over a pending result, and each return ends the
		// chain so only one popup follows.
		if (ServerCommunicationController.Instance.IsLoggedIn) {
			MultiplayerMatch multiplayerMatch = NotificationController.Instance.GetChallengerMultiplayerMatch ();

			if (multiplayerMatch != null) {
				ShowInvitationPopup (multiplayerMatch, true);

				return;
			}
		}

		if (ServerCommunicationController.Instance.IsLoggedIn) {
			MultiplayerMatch multiplayerMatch = NotificationController.Instance.GetResultMultiplayerMatch ();

			if (multiplayerMatch != null) {
				ShowInvitationPopup (multiplayerMatch, false);

				return;
			}
		}

		// The login popup needs three things: the stored flag is 0 or missing, the device has some
		// network, and the player is not yet logged in.
		if (PlayerPrefs.GetInt ("FacebookConnectReward", 0) == 0) {
			if (Application.internetReachability != NetworkReachability.NotReachable) {
				if (!FacebookController.Instance.IsLoggedInFacebook ()) {
					ShowFacebookLoginPopup ();

					return;
				}
			}
		}

		// The other controllers used here are dereferenced without a null check, so a missing
		// instance of those throws.
		if (AdjustIoController.Instance == null) {
			return;
		}

		if (!AdjustIoController.Instance.IsPlayerValnenexUser ()) {
			return;
		}

		// The game-score popup needs both a matching user and an open reward.
		if (!ServerCommunicationController.Instance.HasOpenValnenexReward ()) {
			return;
		}

		ShowValnenexGameScorePopup ();
	}
}
