/*
 * Checks saved settings and the side effects of the settings and main menu screens. Most tests
 * start a GameRun on a folder from LevelTests.ReturningPlayer and wait three seconds. Output
 * collects what the game prints while taps run, so server messages, audio, analytics and store
 * calls are checked by their logged lines. Save tests use two runs on the same folder: the first
 * changes state, and the second must load it back.
 */
using System;
using UnityEngine;
using Xunit;

public class SettingsTests
{
	/// <summary>
	/// Transform.Find returns null for a missing child, so a missing source fails here with a
	/// NullReferenceException.
	/// </summary>
	static AudioSource Source(string name) { return SoundController.Instance.transform.Find(name).GetComponent<AudioSource>(); }

	// What the game prints (its own lines and the stand-in server's) while the taps run.
	static string Output(GameRun run, params string[] taps)
	{
		return GameRun.Output(() => { foreach (string tap in taps) run.Tap(tap); });
	}

	[Fact]
	public void MusicAndSoundSettingsAreSavedAndLoaded()
	{
		// Both runs share this folder, so the second run loads what the first one saved.
		string dir = LevelTests.ReturningPlayer(0);
		using (GameRun run = new GameRun(dir))
		{
			run.Wait(3f);
			Assert.Equal("menu_music", Source("musicAudioSource").clip.name);
			run.Tap("MainMenuScreen.OnOpenSettingsScreen");
			run.Tap("SoundController.DisableMusic");
			run.Tap("SoundController.DisableSound");
		}
		using (GameRun run = new GameRun(dir))
		{
			run.Wait(3f);
			Assert.False(SoundController.Instance.IsMusicOn);
			Assert.False(SoundController.Instance.IsSoundOn);
			// With music off no clip is loaded; enabling music logs the clip and loads menu_music
			// again.
			Assert.Null(Source("musicAudioSource").clip);
			Assert.Contains("[Audio] musicAudioSource: menu_music", Output(run, "SoundController.EnableMusic"));
			Assert.Equal("menu_music", Source("musicAudioSource").clip.name);
		}
	}

	[Fact]
	public void PushActivationAndDeactivationReachTheServer()
	{
		using (GameRun run = new GameRun(LevelTests.ReturningPlayer(0)))
		{
			run.Wait(3f);
			string output = Output(run, "GuiController.OpenAllowNotificationScreen true", "AllowNotificationScreen.ActionOnYesClick");
			Assert.Contains("UserPushActivated", output);
			Assert.True(LocalNotificationController.EnableNotification);
			Assert.Equal(GameState.GameScreen.MainMenu, GameState.Instance.CurrentGameScreen);
			output = Output(run, "GuiController.OpenAllowNotificationScreen false", "AllowNotificationScreen.ActionOnNoClick");
			Assert.Contains("UserPushDeactivated", output);
			Assert.False(LocalNotificationController.EnableNotification);
			// Declining ends on WaitForNextMatch, not on the main menu as accepting does.
			Assert.Equal(GameState.GameScreen.WaitForNextMatch, GameState.Instance.CurrentGameScreen);
		}
	}

	[Fact]
	public void SoundsAreThrottledPerTypeAndThePoolReusesTheLeastRecentlyUsedSource()
	{
		using (GameRun run = new GameRun(LevelTests.ReturningPlayer(0)))
		{
			run.Wait(3f);
			run.Tap("SoundController.PlaySound UIButtonClick");
			run.Tap("SoundController.PlaySound UIButtonClick");
			// The second click right after the first is throttled, so no second pooled source is
			// made.
			Assert.Null(SoundController.Instance.transform.Find("SoundEffectSource_2"));
			// Seven distinct types played in a row each take up a pooled source, since the
			// throttling is per type.
			foreach (string type in new[] { "BallHitFinal", "BallHitPortal", "ActivateSwitch", "DeactivateSwitch", "UnlockCategory", "AddEnergyShort", "AddEnergyLong" })
				run.Tap("SoundController.PlaySound " + type);
			run.Tap("SoundController.PlaySound UIButtonClick");
			run.Tap("SoundController.PlaySound BallSpawn");
			// The last two sounds reuse the least recently used sources, 1 and 2, and their
			// volumes show which sound each one holds.
			Assert.Equal(0.5f, Source("SoundEffectSource_1").volume);
			Assert.Equal(0.3f, Source("SoundEffectSource_2").volume);
		}
	}

	[Fact]
	public void AStartFromAPushOrALocalNotificationIsCounted()
	{
		// Both launch sources are set for one start and are cleared in finally so that later runs
		// start normally.
		Environment.SetEnvironmentVariable("LAUNCH_PUSH_MESSAGE", "Your turn");
		Environment.SetEnvironmentVariable("LAUNCH_NOTIFICATION_ID", "3");
		try
		{
			// The run is disposed at once, so only what the start prints is checked.
			string output = GameRun.Output(() => new GameRun(LevelTests.ReturningPlayer(0)).Dispose());
			// Three parts after the split mean exactly two tracked events with that token.
			Assert.Equal(3, output.Split("trackEvent ADJUST_EVENT_TOKEN" + Environment.NewLine).Length);
			Assert.Contains("LogEvent OpenWithRemoteNotification", output);
			Assert.Contains("LogEvent OpenWithLocalNotification", output);
		}
		finally
		{
			Environment.SetEnvironmentVariable("LAUNCH_PUSH_MESSAGE", null);
			Environment.SetEnvironmentVariable("LAUNCH_NOTIFICATION_ID", null);
		}
	}

	[Fact]
	public void RatingsBelowFourMailSupportAndOthersOpenTheStorePage()
	{
		using (GameRun run = new GameRun(LevelTests.ReturningPlayer(0)))
		{
			run.Wait(3f);
			// A three-ball rating mails support and does not open the store page; a four-ball
			// rating opens it and returns to the main menu.
			string output = Output(run, "GuiController.OpenAppRatingScreen true", "AppRatingScreen.ActionOnBall3Click", "AppRatingScreen.ActionOnRatingClick");
			Assert.Contains("SendMail", output);
			Assert.DoesNotContain("OpenAppRatingPage", output);
			output = Output(run, "GuiController.OpenAppRatingScreen true", "AppRatingScreen.ActionOnBall4Click", "AppRatingScreen.ActionOnRatingClick");
			Assert.Contains("OpenAppRatingPage", output);
			Assert.Equal(GameState.GameScreen.MainMenu, GameState.Instance.CurrentGameScreen);
		}
	}

	[Fact]
	public void TheProfileShowsThePlayerAndClosesOnLeavingTheMainMenu()
	{
		using (GameRun run = new GameRun(LevelTests.ReturningPlayer(1000)))
		{
			run.Wait(3f);
			run.Tap("MainMenuScreen.ActionOnProfileClick");
			// A saved score of 1000 shows as rank 10 and as 1000 golden shots.
			Assert.Equal("10", LevelTests.Text("ProfileRank", "playerLevelText"));
			Assert.Equal("1000", LevelTests.Text("ProfileScore", "playerGoldenShotsText"));
			run.Tap("MainMenuScreen.OnOpenSettingsScreen");
			run.Wait(0.5f);
			// GameObject.Find skips inactive objects, so this holds whether the profile is hidden
			// or destroyed.
			Assert.Null(GameObject.Find("ProfileRank"));
		}
	}

	[Fact]
	public void AnalyticsSendsOneQueuedEventEveryFiveSecondsAndTheRestOnPause()
	{
		using (GameRun run = new GameRun(LevelTests.ReturningPlayer(0)))
		{
			run.Wait(3f);
			run.Tap("MainMenuScreen.OnOpenSettingsScreen");
			run.Tap("GuiController.OpenMainMenuScreen");
			// Leaving and reopening the main menu queues events. Within five seconds exactly one
			// Flurry LogEvent line may be printed, and pausing sends CancelApp.
			Assert.Single(Output(run, "wait 5").Split('\n'), line => line.StartsWith("[Flurry]") && line.Contains("LogEvent "));
			Assert.Contains("[Flurry] LogEvent CancelApp", GameRun.Output(() => PlayerLoop.Pause(true)));
		}
	}

	[Fact]
	public void APlayedGameIsSavedAndLoaded()
	{
		string dir = LevelTests.ReturningPlayer(0);
		string state, levels;
		int energy;
		using (GameRun run = new GameRun(dir))
		{
			run.Wait(3f);
			run.Tap("GuiController.OpenNameScreen true");
			run.Tap("NameOrConnectScreen.ActionOnNameInputEnd Alice");
			run.Tap("NameOrConnectScreen.ActionSkip");
			LevelTests.PlayRound(run);
			run.Tap("ResultScreen.ActionOnOkClick");
			run.Tap("SoundController.DisableSound");
			// The inviting player is kept so that the next start sends UserInviteAccept, which is
			// checked at the end.
			InviteController.Instance.SetInvitingPlayer("1");
			// Two opponents without Facebook accounts.
			FriendsController.Instance.AddNewPlayer(new PlayerPackage(string.Empty, "901", "Bea", "-1", false, 0, 0));
			FriendsController.Instance.AddNewPlayer(new PlayerPackage(string.Empty, "902", "Cal", "-1", false, 0, 0));
			// JSON snapshots taken at the end of the first run are compared as strings after
			// loading.
			state = GameState.Instance.GetJSON().ToString();
			levels = LevelController.Instance.GetJSON(LevelController.LevelDifficulty.Easy).ToString();
			energy = EnergyController.Instance.GetActiveEnergySlots();
		}
		using (GameRun run = new GameRun(dir))
		{
			// Checked after 0.1 s, right after loading; only later does the main menu send the
			// invite acceptance.
			run.Wait(0.1f);
			Assert.Equal(state, GameState.Instance.GetJSON().ToString());
			Assert.Contains("\"player_name\":\"Alice\"", state);
			// The played level's saved status is expected to be 2.
			Assert.Contains("\"level_status\":2", levels);
			Assert.Equal(levels, LevelController.Instance.GetJSON(LevelController.LevelDifficulty.Easy).ToString());
			Assert.Equal(energy, EnergyController.Instance.GetActiveEnergySlots());
			Assert.False(SoundController.Instance.IsSoundOn);
			Assert.Contains(FriendsController.Instance.Foes, foe => foe.PlayerId == "901");
			Assert.Contains(FriendsController.Instance.Foes, foe => foe.PlayerId == "902");
			run.Wait(3f);
			Assert.Contains("UserInviteAccept", Output(run, "GuiController.OpenMainMenuScreen", "wait 0.1"));
		}
	}
}
