/*
 * Lets the player enter a name before going either to the main menu or to a match search,
 * depending on what InitScreen was given. Enabling the screen records in PlayerPrefs that it was
 * shown and labels the continue button Skip; entering a name changes the label to Next.
 */
using System;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class NameOrConnectScreen : MonoBehaviour
{
    [SerializeField]
    private List<Button> buttons;
    
	[SerializeField]
    private InputField nameInputText;
    
    [SerializeField]
    private Text skipButtonText;

    private bool openMainMenu;

    private void OnEnable()
    {
        PlayerPrefs.SetInt("NameOrConnectWasShow", 1);
        PlayerPrefs.Save();

        skipButtonText.text = ScriptLocalization.Get("Button.Skip");
    }
    
    /// <summary>
    /// Picks where ActionSkip goes. If it is never called, the field keeps its default of false and
    /// a match search starts.
    /// </summary>
    public void InitScreen(bool toMainMenu)
    {
        openMainMenu = toMainMenu;
    }

	public void ActionSkip()
	{
		if (openMainMenu)
        {
            GuiController.Instance.OpenMainMenuScreen();
        }
        else
        {
            LoadNextLevel();
        }
	}

	/// <summary>
	/// An empty entry puts the current player name back into the field instead of clearing the
	/// name.
	/// </summary>
	public void ActionOnNameInputEnd(string newPlayerName)
	{
		if (String.IsNullOrEmpty(newPlayerName))
		{
			this.nameInputText.text = GameState.Instance.Player.PlayerName;
		}
		else
		{
			GameState.Instance.Player.PlayerName = newPlayerName;
		}

		this.skipButtonText.text = ScriptLocalization.Get("Button.Next");
	}

	/// <summary>
	/// Falls back to a random level when none is loaded. All listed buttons are disabled before the
	/// search so it starts only once.
	/// </summary>
	private void LoadNextLevel()
	{
		Level levelToLoad = LevelController.Instance.GetCurrentLoadedLevel();
        if (levelToLoad == null)
        {
            levelToLoad = LevelController.Instance.GetRandomLevel();
        }

        for (int index = 0; index < this.buttons.Count; index++)
        {
           this.buttons[index].interactable = false; 
        }
        
		MultiplayerMatchController.Instance.SearchOpenMatch(levelToLoad, true);
    }
}
