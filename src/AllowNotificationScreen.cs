/*
 * Asks the player whether to allow notifications and applies the answer to local and remote
 * notification settings. It records in PlayerPrefs that the prompt was shown, then goes to the
 * main menu or starts matchmaking, as chosen by InitScreen.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class AllowNotificationScreen : MonoBehaviour
{
    [SerializeField]
    private List<Button> buttons;

    private bool openMainMenu;

    public void ActionOnYesClick()
    {
        SetNotification(true);
    }

    public void ActionOnNoClick()
    {
        SetNotification(false);
    }

    /// <summary>
    /// Must be called before a button is pressed; otherwise openMainMenu stays false and the screen
    /// goes on to matchmaking.
    /// </summary>
    public void InitScreen(bool toMainMenu)
    {
        openMainMenu = toMainMenu;
    }

    private void SetNotification(bool allow)
    {
        LocalNotificationController.EnableNotification = allow;
        RemoteNotificationController.Instance.ChangedNotificationSettings(allow);

        PlayerPrefs.SetInt("IsAllowNotificationWasShown", 1);
        PlayerPrefs.Save();

        if (openMainMenu)
        {
            GuiController.Instance.OpenMainMenuScreen();
        }
        else
        {
            LoadNextLevel();
        }
    }

    private void LoadNextLevel()
    {
        // Falls back to a random level when no level is loaded.
        var nextLevel = LevelController.Instance.GetCurrentLoadedLevel();
        if (nextLevel == null)
        {
            nextLevel = LevelController.Instance.GetRandomLevel();
        }

        // The buttons are disabled so further taps on them do nothing once the match search
        // starts.
        for (int i = 0; i < buttons.Count; i++)
        {
            buttons[i].interactable = false;
        }

        MultiplayerMatchController.Instance.SearchOpenMatch(nextLevel, true);
    }
}
