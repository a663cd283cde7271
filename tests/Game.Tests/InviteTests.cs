using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class InviteTests
{
	[Fact]
	public void ShareLinkIsShortenedByEitherServiceSharedAndGivesAnEnergySlot()
	{
		using (GameRun run = FacebookTests.MenuRun("8881"))
		{
			List<string> links = new List<string>();
			// GameRun clears the handlers on the game's static events at each start, so this
			// handler does not outlive the test's runs.
			LinkShorter.OnRequestedShortUrlArrived += (url, from) => links.Add(url);
			// Dropping to 2 slots leaves room to see the share reward come back.
			EnergyController.Instance.RemoveEnergy();
			string output = GameRun.Output(() =>
			{
				run.Tap("NativeSharePopup.ActionOnNativeShareClicked");
				BalancingController.Instance.ShortenerService = UrlShortener.Bitly;
				// The first share uses whichever shortener is configured, the second uses Bitly,
				// so both services are exercised.
				run.Tap("NativeSharePopup.ActionOnNativeShareClicked");
				// The short wait lets the second link arrive before the output is read.
				run.Wait(0.1f);
			});
			Assert.Equal(2, links.Count);
			Assert.All(links, url => Assert.Contains("StartShareIntent (any app): Can you beat me? Try this level: " + url, output));
			// The short link leads to the tracker link labelled with the player's id and name.
			System.Net.Http.HttpClient web = new System.Net.Http.HttpClient(new System.Net.Http.HttpClientHandler { AllowAutoRedirect = false });
			// The client does not follow redirects, so the first answer's Location header, the
			// tracker link, is read here.
			string label = WWW.UnEscapeURL(web.GetAsync(links[1]).Result.Headers.Location.Query);
			Assert.Contains("{\"player_id\":\"" + GameState.Instance.Player.PlayerId + "\",\"player_name\":\"" + GameState.Instance.Player.PlayerName + "\"}", label);
			Assert.Equal(2, EnergyController.Instance.GetActiveEnergySlots());
			// The same 31 s wait as for a share reward in EnergyTests brings the slot back to 3.
			run.Wait(31f);
			Assert.Equal(3, EnergyController.Instance.GetActiveEnergySlots());
		}
	}

	[Fact]
	public void PartnerRewardIsReadFromTheLoginAnswerAfterTheClaimedOne()
	{
		// The prefs give the install a partner token and mark the Facebook connect reward as
		// already given.
		string prefs = "s\tValnenexToken\tpartner-1\ni\tFacebookConnectReward\t1\n";
		string dir;
		using (GameRun run = FacebookTests.MenuRun("8891", prefs: prefs))
		{
			run.Tap("ServerCommunicationController.ValnenexRewardCredits 1000");
			Assert.NotNull(UnityEngine.Object.FindObjectOfType<ValnenexRequestSuccessPopup>());
			dir = run.DataDir;
		}
		// The same folder starts again as a returning player, whose login answer carries the
		// partner values shown in the popup.
		using (GameRun run = new GameRun(dir))
		{
			run.Wait(3f);
			run.Tap("MainMenuScreen.OnOpenSettingsScreen");
			run.Tap("GuiController.OnBackToMainMenu");
			Transform popup = UnityEngine.Object.FindObjectOfType<ValnenexGameScorePopup>().transform;
			int rank = GameState.Instance.GetRankForScore(2500);
			Assert.Equal("0 / " + rank, popup.Find("scoresText").GetComponent<Text>().text);
			Assert.Equal("2 Credits", popup.Find("valnenexCreditsText").GetComponent<Text>().text);
		}
	}

	[Fact]
	public void InterstitialAdComesInTheRoundsOfTheConfigFromTheSecondSessionAndClosesIntoTheNextMatch()
	{
		// SessionCount at 1 makes this the second session. The notification and name questions are
		// marked shown so neither takes a round.
		using (GameRun run = FacebookTests.MenuRun("8901", prefs: "i\tSessionCount\t1\ni\tIsAllowNotificationWasShown\t1\ni\tNameOrConnectWasShow\t1\n"))
		{
			run.Tap("MainMenuScreen.ActionOnPlayQuickMatch");
			FacebookTests.PlayRound(run);
			run.Tap("ResultScreen.ActionNextMatch");
			Assert.Equal(GameState.GameScreen.WaitForNextMatch, GameState.Instance.CurrentGameScreen);
			FacebookTests.PlayRound(run);
			// The ad shows and closes on the next-match tap after the second round, and the player
			// still lands waiting for the next match.
			string output = GameRun.Output(() => run.Tap("ResultScreen.ActionNextMatch"));
			Assert.Contains("[Ads] ShowInterstitialAd: ad shown", output);
			Assert.Contains("[Ads] InterstitialAdDidClose", output);
			Assert.Equal(GameState.GameScreen.WaitForNextMatch, GameState.Instance.CurrentGameScreen);
		}
	}

	[Fact]
	public void SpecialInterstitialAfterTheNotificationQuestionAsksForFacebookInTheThirdRound()
	{
		// Only the name question is marked shown, so the notification question comes after the
		// first round.
		using (GameRun run = FacebookTests.MenuRun("8911", prefs: "i\tNameOrConnectWasShow\t1\n"))
		{
			run.Tap("MainMenuScreen.ActionOnPlayQuickMatch");
			FacebookTests.PlayRound(run);
			run.Tap("ResultScreen.ActionNextMatch");
			Assert.Equal(GameState.GameScreen.AllowNotification, GameState.Instance.CurrentGameScreen);
			// After "no", FacebookTests.PlayRound waits for the next play room.
			run.Tap("AllowNotificationScreen.ActionOnNoClick");
			FacebookTests.PlayRound(run);
			run.Tap("ResultScreen.ActionNextMatch");
			Assert.Equal(GameState.GameScreen.WaitForNextMatch, GameState.Instance.CurrentGameScreen);
			FacebookTests.PlayRound(run);
			run.Tap("ResultScreen.ActionOnOkClick");
			// Pressing OK after the third round brings up the Facebook request instead of the main
			// menu.
			Assert.Equal(GameState.GameScreen.FacebookConnect, GameState.Instance.CurrentGameScreen);
			run.Tap("FacebookConnectScreen.ActionSkip");
			Assert.Equal(GameState.GameScreen.MainMenu, GameState.Instance.CurrentGameScreen);
		}
	}
}
