/*
 * Shows the waiting spinner while the save game loads, then starts the tutorial if it has not been
 * shown yet, or else opens the main menu. Disabling the screen hides the spinner and removes the
 * save-loaded subscription.
 */
using UnityEngine;

public class LoadingScreen : MonoBehaviour
{
	private void OnEnable()
	{
        SaveController.OnSaveGameLoaded += HandleOnSaveGameLoaded;
    }

	private void Start()
	{
        GuiController.Instance.ShowWaitingSpinner();
	}

	private void OnDisable()
	{
		SaveController.OnSaveGameLoaded -= HandleOnSaveGameLoaded;
        GuiController.Instance.HideWaitingSpinner();
	}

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
}
