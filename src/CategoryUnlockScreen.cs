/*
 * Shows the unlock package for a newly unlocked level category and marks the unlock in
 * LevelController. Continue then preloads a level from the highest unlocked category and starts a
 * multiplayer match search with it, falling back to a random level.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This class represent the CategoryUnlockScreen.
/// </summary>
public class CategoryUnlockScreen : MonoBehaviour
{
	[SerializeField]
	private UnlockPackage[] unlockPackages;

	private bool goToMainMenu;

	public void ActionOnContinueClick()
	{
		var highestUnlockedCategory = LevelController.Instance.GetHighestUnlockedCategory();
		LevelController.Instance.PreLoadLevel(highestUnlockedCategory);
		Level level = LevelController.Instance.GetCurrentLoadedLevel();
		if (level == null) {
			level = LevelController.Instance.GetRandomLevel();
		}
		MultiplayerMatchController.Instance.SearchOpenMatch(level, true);
	}

	public void ActionOnBackClick()
	{
		GuiController.Instance.HandleOnResultBackButton();
	}

	public void InitScreen(LevelController.LevelCategory unlockCategory, bool showMainMenu)
	{
		goToMainMenu = showMainMenu;
		// unlockPackages is indexed by the LevelController.LevelCategory enum value, so its order
		// must match the enum. Only the matching entry is shown and initialised; all others are
		// hidden.
		for (int i = 0; i < unlockPackages.Length; i++) {
			if (i == (int) unlockCategory) {
				unlockPackages[i].gameObject.SetActive(true);
				unlockPackages[i].Init(showMainMenu);
			} else {
				unlockPackages[i].gameObject.SetActive(false);
			}
		}
		// Runs on every InitScreen call, after the packages are set up.
		LevelController.Instance.UnlockCategory();
	}
}
