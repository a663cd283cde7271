/*
 * Checks the pro-version purchase and the server-driven shop offer. An unpaid purchase is logged
 * as initiated and failed, and it grants nothing. A paid one, from any of four entry screens, sets
 * the pro flag in memory and in PlayerPrefs, unlocks every level category and shows the thanks
 * screen once. A server config fills BalancingController and drives the offer button's prices and
 * countdown, and a theory checks UTC to Pacific conversion across the daylight saving changes.
 */
using System;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

public class ProVersionTests
{
	[Fact]
	public void AnUnpaidPurchaseReachesTheStoreAndLeavesThePlayerWithoutPro()
	{
		using (GameRun run = EnergyTests.Returning(GameRun.PastTutorial()))
		{
			// Three removals leave the player short of energy, which the last assert relies on,
			// and the energy bar then opens the game breaker with its buy button.
			for (int i = 0; i < 3; i++)
				run.Tap("EnergyController.RemoveEnergy");
			run.Tap("EnergyBar.ActionOnEnergyBarClicked");
			// GameRun.Output collects what the game prints during the tap, so the store call is
			// checked by its logged lines.
			string output = GameRun.Output(() => run.Tap("GameBreakerScreen.ActionOnInAppButtonClicked"));
			Assert.Contains("InitiatePurchase rebounce.special.3", output);
			Assert.Contains("OnPurchaseFailed", output);
			Assert.False(IAPController.Instance.PlayerHasProVersion);
			// The failed purchase must leave both the in-memory flag and the saved PlayerPrefs key
			// unset.
			Assert.Equal(0, PlayerPrefs.GetInt("hasPlayerProVersion", 0));
			// The failed in-app reward gives nothing: the game breaker stays and the slots stay empty.
			Assert.Equal(GameState.GameScreen.GameBreaker, GameState.Instance.CurrentGameScreen);
			Assert.False(EnergyController.Instance.HasEnoughEnergy());
		}
	}

	[Theory]
	[InlineData("EnergyBar.ActionOnEnergyBarClicked", "GameBreakerScreen.ActionOnInAppButtonClicked")]
	[InlineData("MainMenuScreen.ActionOnGoToLevelOverView", "LevelOverviewScreen.ActionOnInAppButtonClicked")]
	[InlineData("GuiController.OpenReBounceProTeaserScreen True", "ReBounceProTeaserScreen.ActionOnInAppButtonClicked")]
	[InlineData("PopupController.ShowLevelOverviewRebounceProTeaserPopup 2", "LevelOverviewRebounceProTeaserPopup.ActionOnInAppClicked")]
	public void APaidPurchaseMakesThePlayerProOpensEveryCategoryAndThanksOnce(string open, string buy)
	{
		using (GameRun run = EnergyTests.Returning(GameRun.PastTutorial()))
		{
			run.Tap(open);
			// Set just before the buy tap, so the store answers this purchase as paid.
			StandardPurchasingModule.TestAnswerPaidOnce = true;
			run.Tap(buy);
			Assert.True(IAPController.Instance.PlayerHasProVersion);
			Assert.Equal(1, PlayerPrefs.GetInt("hasPlayerProVersion", 0));
			// Enum.GetValues covers each declared category, so a newly added category must also
			// unlock with pro.
			foreach (LevelController.LevelCategory category in Enum.GetValues(typeof(LevelController.LevelCategory)))
				Assert.True(LevelController.Instance.IsLevelCategoryUnlocked(category));
			Assert.Equal(GameState.GameScreen.InAppPurchaseFeedback, GameState.Instance.CurrentGameScreen);
			run.Tap("InAppPurchaseFeedbackScreen.ActionOnOkClick");
			Assert.Equal(GameState.GameScreen.MainMenu, GameState.Instance.CurrentGameScreen);
			run.Tap("MainMenuScreen.ActionOnGoToLevelOverView");
			Assert.Null(UnityEngine.Object.FindObjectOfType<InAppButton>());
		}
	}

	[Fact]
	public void TheServerConfigIsReadAndTheOfferButtonShowsTheOfferAndItsCountdown()
	{
		// End time is two hours ahead in Pacific time, so the countdown check below expects 01:59
		// left.
		DateTime end = Helpers.ConvertDateTimeFromUTCToPST(DateTime.UtcNow).AddHours(2);
		string config = "{\"adsMinSessionCount\": 3, \"adsLevelCount\": {\"rounds\": [1, 5], \"repeat\": false, \"priorityList\": [\"social\", \"advert\"]},"
			+ " \"shopDiscountPackage\": {\"low\": \"RebounceSpecial2\", \"default\": \"RebounceSpecial3\", \"special_offer\": true, \"end_date\": {\"year\": " + end.Year
			+ ", \"month\": " + end.Month + ", \"day\": " + end.Day + ", \"hour\": " + end.Hour + ", \"minute\": " + end.Minute + ", \"seconds\": " + end.Second + "}},"
			+ " \"energyRecoveryTime\": 900}";
		// The shop prices of the two packages come from these variables, which are cleared in
		// finally so later tests do not see them.
		Environment.SetEnvironmentVariable("IAP_PRICE_RebounceSpecial2", "1.99 EUR");
		Environment.SetEnvironmentVariable("IAP_PRICE_RebounceSpecial3", "3.99 EUR");
		try
		{
			// The config scope wraps the run, so it is in place when the game starts and is
			// removed only after the run is disposed.
			using (new EnergyTests.ServerConfig(config))
			using (GameRun run = EnergyTests.Returning(GameRun.PastTutorial()))
			{
				BalancingController balancing = BalancingController.Instance;
				Assert.Equal(3, balancing.AdsMinSessionCount);
				Assert.Equal(new[] { 1, 5 }, balancing.AdsLevelCount);
				Assert.False(balancing.Repeat);
				Assert.Equal(new[] { InterstitialController.InterstitialType.social, InterstitialController.InterstitialType.advert }, balancing.PriorityList);
				Assert.Equal(IAPController.Package.Special2, balancing.SmallPackage);
				Assert.Equal(IAPController.Package.Special3, balancing.RegPackage);
				Assert.True(balancing.IsSpecialOffer);
				// Rebuilding the date from its parts drops the fractional seconds that end
				// carries, because the config sends only whole seconds.
				Assert.Equal(new DateTime(end.Year, end.Month, end.Day, end.Hour, end.Minute, end.Second), balancing.EndDate);
				Assert.Equal(900, balancing.RecoverEnergySlotDurationInSeconds);

				run.Tap("MainMenuScreen.ActionOnGoToLevelOverView");
				Assert.Equal("1.99 EUR", Shown("specialOfferButtonSpecialPriceText").text);
				Assert.Equal("3.99 EUR", Shown("specialOfferButtonOldPriceText").text);
				Text countdown = Shown("specialOfferButtonSpecialTimeText");
				// Two hours less the seconds since end was computed gives 01:59:xx, and after two
				// more seconds the text must differ, which shows the countdown ticks.
				Assert.StartsWith("01:59:", countdown.text);
				string before = countdown.text;
				run.Wait(2f);
				Assert.NotEqual(before, countdown.text);
				// The offer button buys the low package, rebounce.special.2.
				Assert.Contains("InitiatePurchase rebounce.special.2", GameRun.Output(() => run.Tap("LevelOverviewScreen.ActionOnInAppButtonClicked")));
			}
		}
		finally
		{
			Environment.SetEnvironmentVariable("IAP_PRICE_RebounceSpecial2", null);
			Environment.SetEnvironmentVariable("IAP_PRICE_RebounceSpecial3", null);
		}
	}

	/// <summary>
	/// GameObject.Find returns only active objects, so a hidden label fails here with a
	/// NullReferenceException.
	/// </summary>
	static Text Shown(string name)
	{
		return GameObject.Find(name).GetComponent<Text>();
	}

	/// <summary>
	/// Each row pairs a UTC time with the Pacific time expected for it; for example, 01:00 less
	/// eight hours is 17:00 on the day before.
	/// </summary>
	[Theory]
	[InlineData("2026-03-08 01:00", "2026-03-07 17:00")] // before the change to daylight saving time: UTC-8
	[InlineData("2026-03-08 03:00", "2026-03-07 20:00")] // after it: UTC-7
	[InlineData("2026-11-01 01:00", "2026-10-31 18:00")] // before the change back: UTC-7
	[InlineData("2026-11-01 03:00", "2026-10-31 19:00")] // after it: UTC-8
	public void UtcIsConvertedToPacificTimeOnBothSidesOfTheDaylightSavingChanges(string utc, string pst)
	{
		Assert.Equal(DateTime.Parse(pst), Helpers.ConvertDateTimeFromUTCToPST(DateTime.Parse(utc)));
	}
}
