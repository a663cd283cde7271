/*
 * Handles the main menu's buttons and keeps the background height in step with the energy state.
 * Each action logs an analytics event and then hands off to GuiController, PopupController or the
 * match search. While enabled it listens for save-game loads and energy changes. Quick match
 * disables all listed buttons, and they are enabled again the next time the screen is enabled.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MainMenuScreen : MonoBehaviour
{
	[SerializeField]
	private RectTransform backgroundSprite;

    [SerializeField]
    private GameObject rebounceLogoTop;

    [SerializeField]
    private GameObject rebounceLogoCenter;

    [SerializeField]
    private List<Button> buttons; 
    
    private PlayerPackage InvitePlayer;

	
    /// <summary>
    /// Searches with the currently loaded level, then makes every listed button non-interactive so
    /// the search starts only once.
    /// </summary>
    public void ActionOnPlayQuickMatch()
	{
		AnalyticsController.Instance.LogEvent("MainMenuAction", "Action", "QuickMatch", true);

        GameState.Instance.CurrentGameLevelSelectionMode = GameState.GameLevelSelectionMode.ChangeDifficultyLevel;
        Level levelToLoad = LevelController.Instance.GetCurrentLoadedLevel();
        MultiplayerMatchController.Instance.SearchOpenMatch(levelToLoad, true);

        this.ChangeButtons(false);
	}

	public void ActionOnGoToLevelOverView()
	{
		AnalyticsController.Instance.LogEvent("MainMenuAction", "Action", "LevelOverview", true);

        GuiController.Instance.OpenLevelOverViewScreen();
    }

	public void OnOpenSettingsScreen()
	{
		AnalyticsController.Instance.LogEvent("MainMenuAction", "Action", "Settings", true);

        GuiController.Instance.OpenSettingsScreen();
	}

	public void OnOpenInvitationsScreen()
	{
		AnalyticsController.Instance.LogEvent("MainMenuAction", "Action", "InvitationScreen", true);

        GuiController.Instance.OpenNotificationsScreen();
    }
    
	public void ActionOnProfileClick()
	{
		AnalyticsController.Instance.LogEvent("MainMenuAction", "Action", "ProfilePopup", true);

		PopupController.Instance.SetProfilePopup();
	}
    
	private void OnEnable()
	{
		SaveController.OnSaveGameLoaded += HandleOnSaveGameLoaded;
        EnergyController.OnEnergySlotsChanged += HandleOnEnergySlotsChanged;
        EnergyController.OnAllEnergySlotsCompletlyRecovered += HandleOnAllEnergySlotsCompletlyRecovered;

        this.SetBackgroundSprite();
        this.ChangeButtons(true);
    }

	private void OnDisable()
	{
        SaveController.OnSaveGameLoaded -= HandleOnSaveGameLoaded;
        EnergyController.OnEnergySlotsChanged -= HandleOnEnergySlotsChanged;
        EnergyController.OnAllEnergySlotsCompletlyRecovered -= HandleOnAllEnergySlotsCompletlyRecovered;
    }

    /// <summary>
    /// After a save game loads, sends a player who has not seen the tutorial into it and otherwise
    /// reopens the main menu.
    /// </summary>
    private void HandleOnSaveGameLoaded()
    {
        if (!TutorialController.Instance.IsTutorialWasShown())
        {
            TutorialController.Instance.StartTutorial();
        }
        else
        {
            GuiController.Instance.OpenMainMenuScreen();
        }
    }
    
    private void HandleOnEnergySlotsChanged()
    {
        this.SetBackgroundSprite();
    }
    
    /// <summary>
    /// Full recovery passes false directly instead of asking EnergyController, so the timer bar
    /// space is removed at once.
    /// </summary>
    private void HandleOnAllEnergySlotsCompletlyRecovered()
    {
        this.SetBackgroundSprite(false);
    }
    
	private void SetBackgroundSprite()
	{
		this.SetBackgroundSprite(EnergyController.Instance.HasToRecoverEnergy());
    }
    
    /// <summary>
    /// Height is 90 only when a recovery timer bar must fit. Pro players always get 71, whatever
    /// their energy, as do players with no timer showing.
    /// </summary>
    private void SetBackgroundSprite(bool showTimeBar)
    {
        if (IAPController.Instance.PlayerHasProVersion)
        {
            this.backgroundSprite.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 71);
            return;
        }

        if (showTimeBar)
        {
            this.backgroundSprite.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 90);
        }
        else
        {
            this.backgroundSprite.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 71);
        }
    }

    private void ChangeButtons(bool isInteractable)
    {
        for (int i = 0; i < this.buttons.Count; i++)
        {
            this.buttons[i].interactable = isInteractable;
        }
    }
}
