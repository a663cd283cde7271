/*
 * Checks the tutorial on a first start. The first test follows the popup, skip button and finger
 * hint on the first tutorial level, then skips through both levels to the end panel with 50
 * points. It expects the first match to be a bot match on level 1, variance 1. The second test
 * wins both levels by hitting the box and expects the interstitial ad for the goldfever network
 * group.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

public class TutorialTests
{
	/// <summary>
	/// GetSceneByName gives a valid scene only while a scene of that name is loaded.
	/// </summary>
	static bool Loaded(string scene) { return SceneManager.GetSceneByName(scene).IsValid(); }

	static bool Active<T>() where T : Component { return Object.FindObjectOfType<T>() != null; }

	[Fact]
	public void FirstStartRunsTheTutorialSkippedToTheEndPanelThenTheFirstBotMatchOnPositionOne()
	{
		using (GameRun run = new GameRun())
		{
			run.Wait(1.2f);
			new LevelRoom();
			run.Wait(2.8f);
			Assert.Equal(GameState.GameScreen.Tutorial, GameState.Instance.CurrentGameScreen);
			Assert.True(Loaded("Level_Tutorial_01"));
			Assert.True(Active<TutorialPopup>());
			run.Wait(1.5f);
			Assert.True(Active<TutorialSkipButton>());
			Assert.NotNull(GameObject.Find("fingerSprite"));
			run.Wait(2f);
			Assert.False(Active<TutorialPopup>());
			// The tutorial is not marked as shown until it is skipped or finished.
			Assert.False(TutorialController.Instance.IsTutorialWasShown());

			run.Tap("TutorialSkipButton.ActionSkipTutorial");
			Assert.True(TutorialController.Instance.IsTutorialWasShown());
			// While the next level loads: the overlay is asked to fade again as it waits to fade out, and the player taps
			// the play area.
			run.Wait(0.3f);
			run.Tap("GuiController.FadeOverlayInOut");
			Input.SetMouseButton(0, true);
			run.Wait(0.1f);
			Input.SetMouseButton(0, false);
			run.Wait(1.5f);
			Assert.False(Loaded("Level_Tutorial_01"));
			Assert.True(Loaded("Level_Tutorial_02"));
			run.Wait(2f);
			Assert.False(GuiController.Instance.transform.Find("screenOverlay").gameObject.activeSelf);
			run.Tap("TutorialSkipButton.ActionSkipTutorial");
			run.Wait(3f);
			Assert.False(Loaded("Level_Tutorial_02"));
			Assert.NotNull(GameObject.Find("TutorialEndPanel"));
			// Skipping or finishing both levels gives the player 50 points.
			Assert.Equal(50, GameState.Instance.Player.PlayerScore);

			MultiplayerMatch match = null;
			// Kept in a variable so that the finally block can remove it from the static event,
			// which leaves later tests unaffected.
			ServerCommunicationController.OnOpenMatchFoundHandler found = m => match = m;
			ServerCommunicationController.OnOpenMatchFound += found;
			try
			{
				run.Tap("TutorialController.ActionPlayFirstMatch");
				Assert.Null(GameObject.Find("TutorialEndPanel"));
				Assert.Equal(GameState.GameScreen.WaitForNextMatch, GameState.Instance.CurrentGameScreen);
				run.Wait(5f);
			}
			finally
			{
				ServerCommunicationController.OnOpenMatchFound -= found;
			}
			Assert.StartsWith("bot_", match.MatchId);
			Assert.Equal(1, match.Level);
			Assert.Equal(1, match.Variance);
			Assert.Equal(GameState.GameScreen.PlayRoom, GameState.Instance.CurrentGameScreen);
		}
	}

	[Fact]
	public void WinningBothTutorialLevelsEndsItWithThePointsAndTheInterstitialForGoldfever()
	{
		using (GameRun run = new GameRun())
		{
			// Set before the tutorial levels are played, so the end of the tutorial uses this
			// network group.
			PlayerPrefs.SetString("CurrentNetworkGroup", "goldfever");
			string output = "";
			for (int level = 1; level <= 2; level++)
			{
				run.Wait(1.2f);
				LevelRoom room = new LevelRoom();
				run.Wait(2.5f);
				room.Hit(LevelPartsTests.Throw(run).gameObject);
				string waited = GameRun.Output(() => run.Wait(4.2f));
				// Only the second level's output is kept, and the three seconds after it are added
				// to it, because that is where the interstitial is expected.
				if (level == 2) output = waited;
				Assert.True(TutorialController.Instance.IsTutorialWasShown());
				// Destroying the room's root lets the next level's LevelRoom start without the old
				// objects.
				Object.Destroy(room.Root);
			}
			output += GameRun.Output(() => run.Wait(3f));
			Assert.False(Loaded("Level_Tutorial_02"));
			Assert.NotNull(GameObject.Find("TutorialEndPanel"));
			Assert.Equal(50, GameState.Instance.Player.PlayerScore);
			Assert.Contains("[Ads] ShowInterstitialAd", output);
		}
	}
}
