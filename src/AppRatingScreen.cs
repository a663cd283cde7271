/*
 * Collects a one-to-five rating through five ball buttons. A rating below four opens a support
 * email draft, and four or five opens the store rating page; either way the screen then closes.
 * The flag set by InitScreen decides what closing does: return to the main menu, or start a
 * multiplayer match search with the loaded level or a random one. OnEnable hides the rating button
 * and clears the stars text until a ball is picked.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

/// <summary>
/// This class represent the AppRatingScreen.
/// </summary>
public class AppRatingScreen : MonoBehaviour
{
	[SerializeField]
	private GameObject ratingButton;
	[SerializeField]
	private Image[] balls;
	[SerializeField]
	private Text starsText;
	[SerializeField]
	private Sprite activateBallSprite;
	[SerializeField]
	private Sprite deactivateBallSprite;

	private bool openMainMenu;
	/// <summary>
	/// Set only by SetBallSprites. OnEnable does not reset it, but the rating button stays hidden
	/// until a new ball is clicked.
	/// </summary>
	private int currentRating;

	public void InitScreen(bool toMainMenu)
	{
		this.openMainMenu = toMainMenu;
	}

	public void ActionOnSkipClick()
	{
		this.CloseScreen();
	}

	public void ActionOnRatingClick()
	{
		// Ratings 1 to 3 take the email branch and 4 or 5 the rating page. The button only appears
		// after a ball click, so the value is normally 1 to 5 here.
		if (this.currentRating < 4) {	
			AndroidSocialGate.SendMail(ScriptLocalization.Get("AppRating.Email.Subject"), ScriptLocalization.Get("AppRating.Email.Body"), ScriptLocalization.Get("AppRating.Email.Subject"), "support@studio.example");
		} else {
			AndroidNativeUtility.OpenAppRatingPage("https://play.google.com/store/apps/details?id=com.example.game");
		}
		CloseScreen();
	}

	public void ActionOnBall1Click()
	{
		SetBallSprites(1);
	}

	public void ActionOnBall2Click()
	{
		SetBallSprites(2);
	}

	public void ActionOnBall3Click()
	{
		SetBallSprites(3);
	}

	public void ActionOnBall4Click()
	{
		SetBallSprites(4);
	}

	public void ActionOnBall5Click()
	{
		SetBallSprites(5);
	}

	private void OnEnable()
	{
		this.ratingButton.SetActive(false);
		this.starsText.text = String.Empty;
	}

	private void SetBallSprites(int ballIndex)
	{
		this.ratingButton.SetActive(true);
		this.starsText.text = ballIndex + " " + ScriptLocalization.Get("AppRating.Stars");
		this.currentRating = ballIndex;
		
		// Fills balls up to the chosen count. For ballIndex 3, indices 0, 1 and 2 get the active
		// sprite and 3 and 4 the inactive one.
		for (var i = 0; i < this.balls.Length; i++) {
			if (i < ballIndex) {
				this.balls[i].sprite = this.activateBallSprite;
			} else {
				this.balls[i].sprite = this.deactivateBallSprite;
			}
		}
	}

	private void CloseScreen()
	{
		if (this.openMainMenu) {
			GuiController.Instance.OpenMainMenuScreen();
		} else {
			this.LoadNextLevel();
		}
	}

	private void LoadNextLevel()
	{
		Level level = LevelController.Instance.GetCurrentLoadedLevel();
		// Falls back to a random level when none is loaded, so the match search is given a level.
		if (level == null) {
			level = LevelController.Instance.GetRandomLevel();
		}
		MultiplayerMatchController.Instance.SearchOpenMatch(level, true);
	}
}
