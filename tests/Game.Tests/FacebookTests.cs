using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class FacebookTests
{
	// A new install of a player past the tutorial (its flag in the data folder), with the local Facebook account of the settings.
	internal static GameRun MenuRun(string facebookId, string friends = "", string prefs = "")
	{
		// These variables are process-wide and stay set after the run, so a later GameRun in the
		// same test sees the same account unless one is changed.
		Environment.SetEnvironmentVariable("FB_USER_ID", facebookId);
		Environment.SetEnvironmentVariable("FB_USER_NAME", "Ann Smith");
		Environment.SetEnvironmentVariable("FB_FRIENDS", friends);
		string dir = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		// Each line holds a letter, the key and the value separated by tabs. Extra prefs from a
		// caller must take that form and end with a newline.
		File.WriteAllText(Path.Combine(dir, "PlayerPrefs.txt"), "i\tIsTutorialWasShown\t1\n" + prefs);
		GameRun run = new GameRun(dir);
		run.Wait(3f);
		return run;
	}

	static void Login(GameRun run)
	{
		run.Tap("show MainMenuScreen/AgainstFriendsScreen");
		run.Tap("AgainstFriendsScreen.ActionFacebookConnectClick");
		// The one-second wait lets the login answer be handled before the caller reads the player.
		run.Wait(1f);
	}

	[Fact]
	public void LoginFillsThePlayerListsTheFriendsAndGivesTheFirstLoginRewardOnce()
	{
		using (GameRun run = MenuRun("5551", "5552:Bob Jones,5553:Cid"))
		{
			Login(run);
			PlayerPackage player = GameState.Instance.Player;
			// The account's name "Ann Smith" becomes "Ann", as "Bob Jones" becomes "Bob" in the
			// friend list.
			Assert.Equal("Ann", player.PlayerName);
			Assert.Equal("5551", player.FacebookUserId);
			// The login asks for no age, so the user data has no age_range and the age stays unset.
			Assert.Null(player.Age);
			Assert.Contains("5551", player.PlayerAvatarUrl);
			// The login raises both the maximum and the active count from three to four.
			Assert.Equal(4, EnergyController.Instance.GetMaxEnergySlots());
			Assert.Equal(4, EnergyController.Instance.GetActiveEnergySlots());
			Assert.DoesNotContain(LevelController.Instance.EasyLevels, level => level.CurrentLevelStatus == Level.LevelStatus.Facebook);
			Assert.Equal(new[] { "Bob", "Cid" }, FriendsController.Instance.Friends.Select(friend => friend.PlayerName));
			Assert.Equal(2, UnityEngine.Object.FindObjectsOfType<FriendsListItem>().Length);
			// Opened again, the screen lists the friends that the SDK answers with at once.
			GameObject screen = UnityEngine.Object.FindObjectOfType<AgainstFriendsScreen>().gameObject;
			screen.SetActive(false);
			run.Wait(0.1f);
			// Deactivating and reactivating the screen runs its enabling again. The count must
			// stay 2, so the list is not filled twice.
			screen.SetActive(true);
			run.Wait(0.1f);
			Assert.Equal(2, UnityEngine.Object.FindObjectsOfType<FriendsListItem>().Length);

			EnergyController.Instance.RemoveEnergy();
			FacebookController.Instance.Logout();
			run.Tap("AgainstFriendsScreen.ActionFacebookConnectClick");
			run.Wait(1f);
			// From 4, one removal leaves 3, and a second login keeps it at 3: the first-login
			// reward is given once.
			Assert.Equal(3, EnergyController.Instance.GetActiveEnergySlots());
		}
	}

	[Fact]
	public void UserChangedMovesTheMatchesToThePlayerWhoHasTheFacebookId()
	{
		string ownerId;
		using (GameRun run = MenuRun("6661"))
		{
			Login(run);
			ownerId = GameState.Instance.Player.PlayerId;
		}
		using (GameRun run = MenuRun("6661"))
		{
			string oldId = GameState.Instance.Player.PlayerId;
			// The second run is a new install with the same Facebook id, so it starts under a new
			// player id.
			Assert.NotEqual(ownerId, oldId);
			PlayerPackage created = new PlayerPackage(string.Empty, oldId, "Ann", "-1", false, 0, 0);
			MultiplayerMatch match = new MultiplayerMatch("m1", MultiplayerMatch.MatchStatus.Pending, new MatchDataPackage(created, new System.Collections.Generic.List<TryPackage>(), 5f), 1, 1, LevelController.LevelDifficulty.Easy);
			FriendsController.Instance.Matches.Add(match);
			Login(run);
			Assert.Equal(ownerId, GameState.Instance.Player.PlayerId);
			Assert.Equal(ownerId, match.MatchData.PlayerCreated.PlayerId);
		}
	}

	// Plays the started round in a level room: one shot, the ball in the win box, then the result screen.
	internal static void PlayRound(GameRun run)
	{
		// It waits up to 50 × 0.1 s for the play room and then up to 100 × 0.1 s for the result
		// screen. Only the second wait is checked by the assert.
		for (int i = 0; i < 50 && GameState.Instance.CurrentGameScreen != GameState.GameScreen.PlayRoom; i++) run.Wait(0.1f);
		MatchTests.PlayRound(run);
		for (int i = 0; i < 100 && GameState.Instance.CurrentGameScreen != GameState.GameScreen.Result; i++) run.Wait(0.1f);
		Assert.Equal(GameState.GameScreen.Result, GameState.Instance.CurrentGameScreen);
	}

	[Fact]
	public void ChallengingAFriendAfterAnEarlierResultChallengesThatFriendWhoFindsTheChallenge()
	{
		string challengerId, friendDir;
		// The friend logs in once first, so its folder and account exist before it is challenged.
		using (GameRun run = MenuRun("7772"))
		{
			Login(run);
			friendDir = run.DataDir;
		}
		// The notification question is marked as shown, so it does not come between the rounds.
		using (GameRun run = MenuRun("7771", "7772:Bob", "i\tIsAllowNotificationWasShown\t1\n"))
		{
			Login(run);
			challengerId = GameState.Instance.Player.PlayerId;
			run.Tap("MainMenuScreen.ActionOnPlayQuickMatch");
			PlayRound(run);
			run.Tap("ResultScreen.ActionOnOkClick");
			run.Tap("FriendsListItem.ActionOnPlayClick");
			run.Tap("ResultScreen.ActionRematch");
			PlayRound(run);
		}
		// MenuRun left FB_USER_ID at the challenger's id, so it is set back to the friend's before
		// the friend's folder starts again.
		Environment.SetEnvironmentVariable("FB_USER_ID", "7772");
		using (GameRun run = new GameRun(friendDir))
		{
			run.Wait(3f);
			// The same trip to settings and back to the main menu is made in InviteTests before
			// its popup is read.
			run.Tap("MainMenuScreen.OnOpenSettingsScreen");
			run.Tap("GuiController.OnBackToMainMenu");
			MultiplayerMatch challenge = NotificationController.Instance.GetChallengerMultiplayerMatch();
			Assert.Equal(challengerId, challenge.MatchData.PlayerCreated.PlayerId);
		}
	}
}
