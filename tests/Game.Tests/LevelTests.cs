/*
 * Checks level progress: rank lookup from the score table, the overview and menu screens, opening
 * categories by score, loading a picked variance, and saving progress between runs. Each test
 * starts a GameRun on a data folder prepared by ReturningPlayer, which must be created before the
 * run because the run is constructed from it. PlayRound ends a round by raising the win box's
 * finished-animation event directly, without a ball reaching the box. Text and Statuses read back
 * what the screens and the level list show, for the assertions.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;
using Category = LevelController.LevelCategory;
using Status = Level.LevelStatus;

public class LevelTests
{
	// The data folder of a player who has seen the tutorial and the notification question, with this score.
	public static string ReturningPlayer(long score)
	{
		// Each call gets its own folder, named from a GUID in "N" form (32 hex digits, no dashes),
		// so that no two runs share saved state.
		string dir = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
		Environment.SetEnvironmentVariable("GAME_DATA_DIR", dir);
		PlayerLoop.Reset();
		PlayerPrefs.SetInt("IsTutorialWasShown", 1);
		PlayerPrefs.SetInt("IsAllowNotificationWasShown", 1);
		// The score is written as a JSON string; for example, a score of 990 gives
		// {"player":{"player_score":"990"}}.
		PlayerPrefs.SetString("state", "{\"player\":{\"player_score\":\"" + score + "\"}}");
		PlayerPrefs.Save();
		return dir;
	}

	// Quick match against a bot; the level's win box then reports its animation over, which ends the round.
	public static void PlayRound(GameRun run)
	{
		// The 8 s wait covers finding the match and loading the level, after which the play room
		// must be showing.
		run.Tap("MainMenuScreen.ActionOnPlayQuickMatch");
		run.Wait(8f);
		Assert.Equal(GameState.GameScreen.PlayRoom, GameState.Instance.CurrentGameScreen);
		((Delegate)typeof(BoxPlayAnimation).GetField("OnBoxAnimationFinished", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).DynamicInvoke();
		run.Wait(4f);
		Assert.Equal(GameState.GameScreen.Result, GameState.Instance.CurrentGameScreen);
	}

	// The text that the screen set on the object's own text (a name under it).
	public static string Text(string objectName, string text) { return GameObject.Find(objectName).transform.Find(text).GetComponent<Text>().text; }

	static Status[] Statuses(Category category, int count)
	{
		// Returns the statuses of the category's first count levels, in the order in which the
		// controller lists them.
		return LevelController.Instance.GetLevelListByCategory(category).Take(count).Select(l => l.CurrentLevelStatus).ToArray();
	}

	[Fact]
	public void RankComesFromTheDefaultTableOrAGivenOne()
	{
		using (GameRun run = new GameRun(ReturningPlayer(0)))
		{
			GameState state = GameState.Instance;
			// The default table gives rank 0 at 99 points, rank 1 at 100 and at 199, and rank 50
			// at 100000.
			Assert.Equal(new[] { 0, 1, 1, 50 }, new long[] { 99, 100, 199, 100000 }.Select(state.GetRankForScore));
			FieldInfo table = typeof(GameState).GetField("levelTextAsset", BindingFlags.NonPublic | BindingFlags.Instance);
			MethodInfo awake = typeof(GameState).GetMethod("Awake", BindingFlags.NonPublic | BindingFlags.Instance);
			// The new table has 50 entries, 10 to 500 in steps of 10, each written as a string;
			// running Awake again is how the test makes the state read it.
			table.SetValue(state, new TextAsset("{\"GameScore\":[" + string.Join(",", Enumerable.Range(1, 50).Select(i => "\"" + i * 10 + "\"")) + "]}"));
			awake.Invoke(state, null);
			// With 25 points the player is past the entries 10 and 20, giving rank 2; with the
			// one-entry table ["10"], the same 25 points give rank 0.
			Assert.Equal(2, state.GetRankForScore(25));
			table.SetValue(state, new TextAsset("{\"GameScore\":[\"10\"]}"));
			awake.Invoke(state, null);
			Assert.Equal(0, state.GetRankForScore(25));
		}
	}

	[Fact]
	public void OverviewAndMenuShowProgressAndACardPlaysItsCategoryOrShowsTheRankItNeeds()
	{
		using (GameRun run = new GameRun(ReturningPlayer(1000)))
		{
			run.Wait(3f);
			// One easy level is marked Done and one Perfect, which gives the New Dawn count of
			// 2/30 shown below.
			LevelController.Instance.EasyLevels[0].CurrentLevelStatus = Status.Done;
			LevelController.Instance.EasyLevels[1].CurrentLevelStatus = Status.Perfect;
			run.Tap("GuiController.OpenLevelOverViewScreen");
			Assert.Equal("2/30", Text("NewDawnPackage", "levelDoneCountText"));
			// 1000 points give rank 10, which is short of Sunset's target of 20, so playing Sunset
			// shows the teaser popup with the needed rank.
			Assert.Equal("10", Text("PlayerRank", "playerLevelText"));
			Assert.Equal("20", Text("SunsetPackage", "targetPointText"));
			GameObject.Find("SunsetPackage").GetComponent<LevelPackage>().ActionOnPlayClick();
			Assert.EndsWith(" 20!", Text("LevelOverviewRebounceProTeaserPopup", "title"));

			run.Tap("GuiController.OpenLevelMenuScreen");
			// The menu counts both marked levels out of 143 and the single perfect one, shows one
			// button per level, and leaves only the starter tab enabled.
			Assert.Equal("Levels: 2/143", Text("LevelMenuScreen", "levelProgressText"));
			Assert.Equal("Perfect: 1/143", Text("LevelMenuScreen", "levelPerfectText"));
			Assert.Equal(143, Object.FindObjectsOfType<LevelButton>().Length);
			Assert.True(GameObject.Find("StarterTab").GetComponent<Button>().interactable);
			Assert.False(GameObject.Find("LegendTab").GetComponent<Button>().interactable);

			run.Tap("GuiController.OpenLevelOverViewScreen");
			// Rank 10 is enough for Endless Paths, so its play button loads a level of that
			// category.
			GameObject.Find("EndlessPathsPackage").GetComponent<LevelPackage>().ActionOnPlayClick();
			run.Wait(8f);
			Assert.Equal(Category.EndlessPaths, LevelController.Instance.GetCurrentLoadedLevel().CurrentLevelCategory);
		}
	}

	[Fact]
	public void ARoundsPointsPastTheThresholdOpenTheCategoryAndItsUnlockScreenFollowsTheResult()
	{
		using (GameRun run = new GameRun(ReturningPlayer(990)))
		{
			run.Wait(3f);
			// At 990 points the category is still closed; the round's points, once accepted with
			// OK, open it with its first three levels unlocked.
			Assert.False(LevelController.Instance.IsLevelCategoryUnlocked(Category.EndlessPaths));
			PlayRound(run);
			run.Tap("ResultScreen.ActionOnOkClick");
			Assert.True(LevelController.Instance.IsLevelCategoryUnlocked(Category.EndlessPaths));
			Assert.Equal(new[] { Status.Unlocked, Status.Unlocked, Status.Unlocked, Status.Locked }, Statuses(Category.EndlessPaths, 4));
			// The unlock screen follows the result screen; afterwards no category is left to
			// unlock (-1), and going back leads to the main menu.
			Assert.Equal(GameState.GameScreen.CategoryUnlock, GameState.Instance.CurrentGameScreen);
			Assert.Equal(-1, LevelController.Instance.GetCategoryIndexToUnlock());
			run.Tap("CategoryUnlockScreen.ActionOnBackClick");
			Assert.Equal(GameState.GameScreen.MainMenu, GameState.Instance.CurrentGameScreen);
		}
	}

	[Fact]
	public void OneCategoryOpensPerScoreChangeWithItsFirstThreeLockedLevels()
	{
		using (GameRun run = new GameRun(ReturningPlayer(0)))
		{
			run.Wait(3f);
			// The first Endless Paths level is solved before the category opens, so it keeps Done
			// while the next three become Unlocked and the fifth stays Locked.
			LevelController.Instance.GetLevelListByCategory(Category.EndlessPaths)[0].CurrentLevelStatus = Status.Done;
			GameState.Instance.Player.AddGameScorePoints(3000);
			Assert.True(LevelController.Instance.IsLevelCategoryUnlocked(Category.EndlessPaths));
			Assert.False(LevelController.Instance.IsLevelCategoryUnlocked(Category.Sunset));
			Assert.Equal(new[] { Status.Done, Status.Unlocked, Status.Unlocked, Status.Unlocked, Status.Locked }, Statuses(Category.EndlessPaths, 5));
			// A single score change of 3000 opens only Endless Paths and saves a user level of 30.
			Assert.Equal(30, PlayerPrefs.GetInt("CurrentUserLevel"));
			// A further score change, even of zero points, opens the next category, Sunset, but
			// still not The Ancient Cube.
			GameState.Instance.Player.AddGameScorePoints(0L);
			Assert.True(LevelController.Instance.IsLevelCategoryUnlocked(Category.Sunset));
			Assert.False(LevelController.Instance.IsLevelCategoryUnlocked(Category.TheAncientCube));
		}
	}

	// A picker that hands back the loaded level with another variance (it writes it on the shared level) gets that variance
	// loaded; a category with two solved levels and fewer other candidates than its fixed pick falls back to a pick from all.
	[Fact]
	public void ThePickedVarianceIsLoadedAndAShortCategoryListFallsBackToAPickFromAll()
	{
		using (GameRun run = new GameRun(ReturningPlayer(0)))
		{
			run.Wait(3f);
			Level loaded = LevelController.Instance.GetCurrentLoadedLevel();
			Assert.Equal("Level_001_1", Application.loadedLevelName);
			// The variance is written on the shared level object before the load, and the scene
			// loaded is named after the level position and the variance.
			loaded.CurrentVariance = 2;
			LevelController.Instance.LoadLevel(loaded.LevelPosition, 2, loaded.CurrentDifficultLevel);
			run.Wait(1f);
			Assert.Equal("Level_001_2", Application.loadedLevelName);

			Level[] newDawn = LevelController.Instance.GetLevelListByCategory(Category.NewDawn).ToArray();
			// Every New Dawn level is locked, then the first two are solved in variance 1 and the
			// third is unlocked and loaded, leaving the preload no other unlocked candidate.
			foreach (Level level in newDawn) level.CurrentLevelStatus = Status.Locked;
			newDawn[0].CurrentLevelStatus = newDawn[1].CurrentLevelStatus = Status.Done;
			newDawn[0].SetLevelAsSolved(1);
			newDawn[1].SetLevelAsSolved(1);
			newDawn[2].CurrentLevelStatus = Status.Unlocked;
			LevelController.Instance.LoadLevel(newDawn[2].LevelPosition, 1, newDawn[2].CurrentDifficultLevel);
			LevelController.Instance.PreLoadLevel(Category.NewDawn);
			run.Wait(1f);
			Assert.Equal(Category.NewDawn, LevelController.Instance.GetCurrentLoadedLevel().CurrentLevelCategory);
		}
	}

	[Fact]
	public void LevelProgressIsConvertedOnceThenSavedAndLoaded()
	{
		// The folder is kept so the second run reads what the first run saved.
		string dir = ReturningPlayer(1000);
		using (GameRun run = new GameRun(dir))
		{
			run.Wait(3f);
			// The first start records that the conversion of the level data has been done, and
			// with 1000 points it opens Endless Paths with three unlocked levels.
			Assert.Equal(1, PlayerPrefs.GetInt("IsLevelConvertionDone"));
			Assert.Equal(new[] { Status.Unlocked, Status.Unlocked, Status.Unlocked, Status.Locked }, Statuses(Category.EndlessPaths, 4));
			LevelController.Instance.EasyLevels[0].CurrentLevelStatus = Status.Perfect;
			LevelController.Instance.EasyLevels[0].SetLevelAsSolved(2);
			// The progress count below includes both the perfect easy level and this hard one,
			// giving 2/143.
			LevelController.Instance.HardLevels[0].CurrentLevelStatus = Status.Done;
		}
		using (GameRun run = new GameRun(dir))
		{
			run.Wait(3f);
			Assert.Equal(Status.Perfect, LevelController.Instance.EasyLevels[0].CurrentLevelStatus);
			// Only the variance marked as solved, 2, comes back after the restart.
			Assert.Equal(new[] { 2 }, LevelController.Instance.EasyLevels[0].SolvedVariances);
			Assert.Equal("2/143", LevelController.Instance.GetLevelProgress());
			Assert.Equal(new[] { Status.Unlocked, Status.Unlocked, Status.Unlocked, Status.Locked }, Statuses(Category.EndlessPaths, 4));
			Assert.True(LevelController.Instance.IsLevelCategoryUnlocked(Category.EndlessPaths));
		}
	}
}
