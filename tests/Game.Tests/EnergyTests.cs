/*
 * Drives the game through GameRun to check the energy slots: spending them opens the game-breaker
 * screen, they come back over time and across a restart, some rewards add slots, a paid pro player
 * is exempt, and the full-energy reminder needs notifications allowed. Most tests start with
 * Returning on a folder that GameRun.PastTutorial took through the tutorial. They then spend slots
 * by tapping EnergyController.RemoveEnergy, advance time with Wait and read the result from
 * EnergyController.Instance.
 */
using System;
using System.Linq;
using System.IO;
using System.Reflection;
using SA;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

public class EnergyTests
{
	// A returning player on the main menu, logged in and with the server config read. IAPController keeps
	// the store it set up in a static, once per app process: it is cleared so this start sets it up anew.
	internal static GameRun Returning(string dataDir)
	{
		typeof(IAPController).GetField("m_StoreController", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		GameRun run = new GameRun(dataDir);
		// The three seconds of player loop pass before the caller's first tap, so start-up has
		// already run when a test begins.
		run.Wait(3f);
		return run;
	}

	// Sets the stand-in server's config (its setting GAME_SERVER_CONFIG names a JSON file) until disposed.
	internal sealed class ServerConfig : IDisposable
	{
		/// <summary>
		/// GetTempFileName creates the empty file at once; the constructor only fills it.
		/// </summary>
		readonly string file = Path.GetTempFileName();

		public ServerConfig(string json)
		{
			File.WriteAllText(file, json);
			// The variable is process-wide, so every GameRun started inside the using block reads
			// this file, including one nested in the same using statement.
			Environment.SetEnvironmentVariable("GAME_SERVER_CONFIG", file);
		}

		public void Dispose()
		{
			// The variable is cleared before the file is deleted, so later runs never name a
			// missing file.
			Environment.SetEnvironmentVariable("GAME_SERVER_CONFIG", null);
			File.Delete(file);
		}
	}

	[Fact]
	public void SpentSlotsOpenTheGameBreakerAndComeBackOnePerConfiguredRecoveryTime()
	{
		using (new ServerConfig("{\"energyRecoveryTime\": 60}"))
		using (GameRun run = Returning(GameRun.PastTutorial()))
		{
			// A returning player starts with three slots (the winner test counts 2 left after one
			// removal), so three removals leave none.
			for (int i = 0; i < 3; i++)
				run.Tap("EnergyController.RemoveEnergy");
			// With no slot left, the quick match opens the game-breaker instead of a match.
			run.Tap("MainMenuScreen.ActionOnPlayQuickMatch");
			Assert.Equal(GameState.GameScreen.GameBreaker, GameState.Instance.CurrentGameScreen);
			Text countdown = UnityEngine.Object.FindObjectOfType<EnergyRecoverTime>().GetComponent<Text>();
			// The countdown starts at the configured 60 s recovery time rather than a default.
			Assert.Equal("01:00", countdown.text);
			run.Wait(30f);
			Assert.Equal("00:30", countdown.text);
			Assert.Equal(0, EnergyController.Instance.GetActiveEnergySlots());
			// After 30 + 31 = 61 s, the 60 s recovery time has passed once, so exactly one slot is
			// back.
			run.Wait(31f);
			Assert.Equal(1, EnergyController.Instance.GetActiveEnergySlots());
			run.Tap("GameBreakerScreen.OnCloseButtonClicked");
			Assert.Equal(GameState.GameScreen.MainMenu, GameState.Instance.CurrentGameScreen);
			// The energy bar opens the same game-breaker screen without a match being attempted.
			run.Tap("EnergyBar.ActionOnEnergyBarClicked");
			Assert.Equal(GameState.GameScreen.GameBreaker, GameState.Instance.CurrentGameScreen);
		}
	}

	[Theory]
	[InlineData(1501, 1, 1499)] // a whole 1500 s slot while away: the next one needs the rest of a slot
	[InlineData(30, 0, 70)] // no whole slot: the 100 s left at the save, less the time away
	public void SlotsComeBackAcrossARestart(int secondsAway, int slots, int secondsToNextSlot)
	{
		string dataDir = GameRun.PastTutorial();
		// The save holds 0 active slots, 100 s left on the slot being recovered, and the save time
		// set secondsAway in the past as DateTime ticks. With 1501 s away, one slot is back and
		// the next needs 1499 s. With 30 s away, none is back and 100 − 30 = 70 s remain.
		PlayerPrefs.SetString("energy_system", "{\"energy_max_slots\":3,\"energy_active_slots\":0,\"energy_last_recovered_duration\":100,\"energy_last_save_time\":\""
			+ DateTime.Now.AddSeconds(-secondsAway).Ticks + "\"}");
		// The save is written before the run starts, so the game reads it at start-up like a
		// returning player's stored energy.
		PlayerPrefs.Save();
		using (GameRun run = new GameRun(dataDir))
		{
			Assert.Equal(slots, EnergyController.Instance.GetActiveEnergySlots());
			// Up to two seconds less than the exact figure is allowed, because the clock runs on
			// between writing the save time and the game reading it.
			Assert.InRange(EnergyController.Instance.GetCurrentRecoverEnergyDurationInSeconds(), secondsToNextSlot - 2, secondsToNextSlot);
		}
	}

	/// <summary>
	/// Each case starts from zero slots. The Facebook connect ends with four and the
	/// successful-invite reward with three. The last case passes two words after the method name.
	/// </summary>
	[Theory]
	[InlineData("GameBreakerScreen.OnVideoButtonClicked", 2f, 1)]
	[InlineData("GameBreakerScreen.OnWhatsAppInviteButtonClicked", 31f, 1)]
	[InlineData("GameBreakerScreen.OnFacebookInviteButtonClicked", 31f, 1)]
	[InlineData("GameBreakerScreen.OnNativeShareButtonClicked", 31f, 1)]
	[InlineData("GameBreakerScreen.OnFacebookConnectButtonClicked", 1f, 4)]
	[InlineData("EnergyController.SetEnergyRecoverReward SuccessfulInvite True", 1f, 3)]
	public void EachRewardGivesItsEnergy(string tap, float wait, int slots)
	{
		using (GameRun run = Returning(GameRun.PastTutorial()))
		{
			for (int i = 0; i < 3; i++)
				run.Tap("EnergyController.RemoveEnergy");
			// The energy bar opens the game-breaker screen whose buttons the data's taps press.
			run.Tap("EnergyBar.ActionOnEnergyBarClicked");
			run.Tap(tap);
			run.Wait(wait);
			Assert.Equal(slots, EnergyController.Instance.GetActiveEnergySlots());
		}
	}

	[Theory]
	[InlineData(1, 2, 1)] // the player won with fewer tries: the winner's energy flies to the bar and adds a slot
	[InlineData(2, 1, 0)] // the other player won: its energy is only shown on its side
	public void TheWinnersEnergyOnTheResultScreenFliesToThePlayersBar(int playerTries, int otherTries, int slotsGained)
	{
		using (GameRun run = Returning(GameRun.PastTutorial()))
		{
			// One removal leaves 2 slots, so a win on the player's side shows as 3.
			run.Tap("EnergyController.RemoveEnergy");
			PlayerPackage other = new PlayerPackage();
			other.PlayerId = "999999";
			other.PlayerName = "Bob";
			TryPackage shot = new TryPackage(Vector3.zero, Vector3.up, 1f);
			MatchDataPackage data = new MatchDataPackage(GameState.Instance.Player, other,
				Enumerable.Repeat(shot, playerTries).ToList(), Enumerable.Repeat(shot, otherTries).ToList(), 5f, 5f);
			// The result screen is opened directly with the built match, without playing it.
			GuiController.Instance.OpenResultScreen(new MultiplayerMatch("1", MultiplayerMatch.MatchStatus.Finished, data, 1, 1, LevelController.LevelDifficulty.Easy));
			// Eight seconds let the energy's flight to the bar finish before the count is read.
			run.Wait(8f);
			Assert.Equal(2 + slotsGained, EnergyController.Instance.GetActiveEnergySlots());
		}
	}

	[Fact]
	public void AProPlayerNeverRunsOutOfEnergyAndSeesNoEnergyBar()
	{
		string dataDir = GameRun.PastTutorial();
		using (GameRun run = Returning(dataDir))
		{
			run.Tap("EnergyBar.ActionOnEnergyBarClicked");
			// GameRun clears this flag on each start, so it is set just before the in-app tap that
			// makes the purchase.
			StandardPurchasingModule.TestAnswerPaidOnce = true;
			run.Tap("GameBreakerScreen.ActionOnInAppButtonClicked");
		}
		// A second run on the same folder shows that the pro state outlives the restart.
		using (GameRun run = Returning(dataDir))
		{
			Assert.Null(UnityEngine.Object.FindObjectOfType<EnergyBar>());
			// Four removals are more than the three slots, yet the quick match still starts.
			for (int i = 0; i < 4; i++)
				run.Tap("EnergyController.RemoveEnergy");
			run.Tap("MainMenuScreen.ActionOnPlayQuickMatch");
			Assert.Equal(GameState.GameScreen.WaitForNextMatch, GameState.Instance.CurrentGameScreen);
		}
	}

	[Fact]
	public void AProPlayersRoundSpendsNoSlotAndSchedulesNoReminder()
	{
		using (GameRun run = Returning(GameRun.PastTutorial()))
		{
			// Notifications are allowed first, so an empty reminder list is due to the pro state
			// and not to notifications being off.
			run.Tap("GuiController.OpenAllowNotificationScreen True");
			run.Tap("AllowNotificationScreen.ActionOnYesClick");
			run.Tap("EnergyBar.ActionOnEnergyBarClicked");
			StandardPurchasingModule.TestAnswerPaidOnce = true;
			run.Tap("GameBreakerScreen.ActionOnInAppButtonClicked");
			run.Tap("InAppPurchaseFeedbackScreen.ActionOnOkClick");
			LevelTests.PlayRound(run);
			// All three slots are still there after a whole round.
			Assert.Equal(3, EnergyController.Instance.GetActiveEnergySlots());
			Assert.Empty(SA_Singleton<AndroidNotificationManager>.Instance.LoadPendingNotifications(false));
		}
	}

	[Fact]
	public void TheFullEnergyReminderIsScheduledOnlyWhenAllowed()
	{
		string dataDir = GameRun.PastTutorial();
		using (GameRun run = Returning(dataDir))
		{
			run.Tap("EnergyController.RemoveEnergy");
			run.Tap("EnergyController.RemoveEnergy");
			// Two slots are spent, but no reminder exists while notifications are not yet allowed.
			Assert.Empty(SA_Singleton<AndroidNotificationManager>.Instance.LoadPendingNotifications(false));
			run.Tap("GuiController.OpenAllowNotificationScreen True");
			run.Tap("AllowNotificationScreen.ActionOnYesClick");
			run.Tap("EnergyController.RemoveEnergy");
			LocalNotificationTemplate reminder = Assert.Single(SA_Singleton<AndroidNotificationManager>.Instance.LoadPendingNotifications(false));
			// All three slots are spent at this point: 3 × 1500 = 4500 s, less up to two seconds
			// that pass during the taps.
			Assert.InRange(reminder.delaySeconds, 3 * 1500 - 2, 3 * 1500);
		}
	}
}
