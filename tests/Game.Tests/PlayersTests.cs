using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

public class PlayersTests
{
	// A (below rank 3, so against a bot) plays level 3, variance 3, which leaves A's open match; B (rank 3) is handed it
	// and finishes it two seconds slower. Returns A's data folder, B and B's data folder.
	static string FinishedMatchOfA(out PlayerPackage b, out string dataB)
	{
		string dataA, idA;
		using (GameRun run = MatchTests.ReturningPlayer())
		{
			LevelController.Instance.LoadLevel(3, 3, LevelController.LevelDifficulty.Easy);
			MatchTests.StartMatch(run);
			MatchTests.PlayRound(run);
			dataA = run.DataDir;
			idA = GameState.Instance.Player.PlayerId;
		}
		using (GameRun run = MatchTests.ReturningPlayer())
		{
			GameState.Instance.Player.AddGameScorePoints(300);
			LevelController.Instance.LoadLevel(3, 3, LevelController.LevelDifficulty.Easy);
			Assert.Equal(idA, MatchTests.StartMatch(run).MatchData.PlayerCreated.PlayerId);
			LevelRoom room = MatchTests.RoundStarted(run);
			run.Wait(2f);
			MatchTests.Drag(run, 150f);
			// The last ball is B's own; the first is A's shadow ball.
			room.Hit(Object.FindObjectsOfType<Ball>().Last().gameObject);
			run.Wait(4.5f);
			b = GameState.Instance.Player;
			dataB = run.DataDir;
		}
		return dataA;
	}

	// Leaves the main menu and comes back, as a player does once logged in (the launch's main menu comes before the login).
	static void BackToMainMenu(GameRun run)
	{
		run.Tap("MainMenuScreen.OnOpenSettingsScreen");
		run.Tap("GuiController.OnBackToMainMenu");
		run.Wait(0.5f);
	}

	static string Text(Component item, string child) { return item.transform.Find(child).GetComponent<Text>().text; }

	static bool Shown(Component item, string child) { return item.transform.Find(child).gameObject.activeSelf; }

	static NotificationItemData[] Rows(GameRun run)
	{
		run.Tap("MainMenuScreen.OnOpenInvitationsScreen");
		return Object.FindObjectsOfType<NotificationItemData>();
	}

	// A sees B's finished match (badge, invitation popup, list row), its result gives A's points once and counts in the
	// head-to-head record; A's rematch from the row reaches B as a challenge that B accepts from its row and finishes.
	[Fact]
	public void TwoPlayersExchangeAMatchAndARematchThroughTheBadgePopupAndList()
	{
		PlayerPackage b;
		string dataB, idA, dataA = FinishedMatchOfA(out b, out dataB);
		using (GameRun run = new GameRun(dataA))
		{
			run.Wait(3f);
			idA = GameState.Instance.Player.PlayerId;
			BackToMainMenu(run);
			NotificationCounter counter = Object.FindObjectOfType<NotificationCounter>();
			Assert.True(Shown(counter, "notificationCounter"));
			Assert.Equal("1", Text(counter, "notificationCounterText"));
			BackToMainMenu(run);
			InvitationPopup popup = Object.FindObjectOfType<InvitationPopup>();
			Assert.True(Shown(popup, "resultButton"));
			Assert.Equal(b.PlayerName, Text(popup, "otherPlayerNameText"));
			NotificationItemData result = Rows(run).Single(r => Shown(r, "resultButton"));
			Assert.Equal(b.PlayerName, Text(result, "otherPlayerNameText"));
			long score = GameState.Instance.Player.PlayerScore;
			result.ActionSeeResult();
			run.Wait(1.5f);
			run.Tap("ReplayScreen.ActionSkipReplay");
			Assert.Equal(GameState.GameScreen.Result, GameState.Instance.CurrentGameScreen);
			Assert.True(Shown(Object.FindObjectOfType<ResultScreen>(), "leftPlayerWinState"));
			run.Wait(9f);
			Assert.Equal(score + 10, GameState.Instance.Player.PlayerScore);
			run.Tap("GuiController.OnBackToMainMenu");
			NotificationItemData[] rows = Rows(run);
			Assert.DoesNotContain(rows, r => Shown(r, "resultButton"));
			NotificationItemData rematch = rows.Single(r => Text(r, "otherPlayerNameText") == b.PlayerName);
			Assert.Equal("1", Text(rematch, "playerResultText"));
			Assert.Equal("0", Text(rematch, "otherPlayerResultText"));
			MultiplayerMatch challenge = null;
			GameController.OnRoundFinished += (match, perfect) => challenge = match;
			rematch.ActionRematch();
			Assert.Equal(GameState.GameScreen.PlayRoom, GameState.Instance.CurrentGameScreen);
			MatchTests.PlayRound(run);
			Assert.Equal(b.PlayerId, challenge.MatchData.PlayerJoined.PlayerId);
		}
		using (GameRun run = new GameRun(dataA))
		{
			run.Wait(3f);
			BackToMainMenu(run);
			BackToMainMenu(run);
			Assert.Null(Object.FindObjectOfType<InvitationPopup>());
			Assert.DoesNotContain(Rows(run), r => Shown(r, "resultButton"));
		}
		using (GameRun run = new GameRun(dataB))
		{
			run.Wait(3f);
			BackToMainMenu(run);
			BackToMainMenu(run);
			Assert.Equal("1", Text(Object.FindObjectOfType<NotificationCounter>(), "notificationCounterText"));
			Assert.True(Shown(Object.FindObjectOfType<InvitationPopup>(), "playButton"));
			MultiplayerMatch finished = null;
			GameController.OnRoundFinished += (match, perfect) => finished = match;
			Rows(run).Single(r => Shown(r, "acceptChallengeButton")).ActionAcceptChallenge();
			Assert.Equal(GameState.GameScreen.PlayRoom, GameState.Instance.CurrentGameScreen);
			MatchTests.PlayRound(run);
			Assert.Equal(idA, finished.MatchData.PlayerCreated.PlayerId);
			Assert.Equal(MultiplayerMatch.MatchStatus.Finished, finished.CurrentMatchStatus);
		}
	}

	[Fact]
	public void OnResumeTheMatchListComesPageByPageAndTheListShowsTenRowsThenTheRestOnLoadMore()
	{
		PlayerPackage x;
		using (GameRun run = new GameRun())
		{
			run.Wait(1f);
			x = GameState.Instance.Player;
		}
		using (GameRun run = MatchTests.ReturningPlayer())
		{
			for (int i = 0; i < 11; i++)
				MultiplayerMatchController.Instance.StartMatch(1, 1, LevelController.LevelDifficulty.Easy, new List<TryPackage>(), 5f, x);
			run.Wait(0.1f);
			PlayerLoop.Pause(true);
			PlayerLoop.Pause(false);
			run.Wait(0.5f);
			Assert.Equal(11, FriendsController.Instance.Matches.Count(m => m.CurrentMatchStatus == MultiplayerMatch.MatchStatus.Pending));
			Assert.Equal(10, Rows(run).Length);
			Assert.True(Shown(Object.FindObjectOfType<NotificationScreen>(), "NotificationListContent/LoadMoreNotificationItem"));
			run.Tap("LoadMoreNotificationItem.ActionLoadMore");
			Assert.Equal(12, Object.FindObjectsOfType<NotificationItemData>().Length);
			Assert.Null(Object.FindObjectOfType<LoadMoreNotificationItem>());

			// A list request that finds no server does not hold up the next one.
			string server = System.Environment.GetEnvironmentVariable("GAME_SERVER_URL");
			System.Environment.SetEnvironmentVariable("GAME_SERVER_URL", "http://127.0.0.1:1/");
			ServerCommunicationController.Instance.GetFinishedMatches();
			run.Wait(0.5f);
			System.Environment.SetEnvironmentVariable("GAME_SERVER_URL", server);
			Assert.Equal(11, MatchTests.ServerMatches(run).Count);
		}
	}

	// Fewer tries wins, and equal tries go to the shorter time, for the creator and for the joiner alike: the result
	// screen marks the player's side (left) as the winner exactly when the head-to-head record counts a win.
	[Theory]
	[InlineData(true, 1, 9f, 2, 3f, true)]
	[InlineData(true, 2, 3f, 1, 9f, false)]
	[InlineData(true, 1, 3f, 1, 4f, true)]
	[InlineData(true, 1, 5f, 1, 4f, false)]
	[InlineData(false, 1, 9f, 2, 3f, true)]
	[InlineData(false, 1, 5f, 1, 4f, false)]
	public void AFinishedMatchIsWonWithFewerTriesThenWithTheShorterTime(bool created, int tries, float time, int otherTries, float otherTime, bool won)
	{
		using (GameRun run = MatchTests.ReturningPlayer())
		{
			PlayerPackage other = new PlayerPackage("", "other", "Other", "-1", false, 0, 0);
			List<TryPackage> mine = Enumerable.Repeat(new TryPackage(), tries).ToList(), theirs = Enumerable.Repeat(new TryPackage(), otherTries).ToList();
			MatchDataPackage data = created ? new MatchDataPackage(GameState.Instance.Player, other, mine, theirs, time, otherTime)
				: new MatchDataPackage(other, GameState.Instance.Player, theirs, mine, otherTime, time);
			MultiplayerMatch match = new MultiplayerMatch("8", MultiplayerMatch.MatchStatus.Finished, data, 1, 1, LevelController.LevelDifficulty.Easy);
			FriendsController.Instance.MarkMatchResultAsSeen(match);
			int wins = 0, losses = 0;
			FriendsController.Instance.GetScore(ref wins, ref losses, other);
			Assert.Equal(won ? new[] { 1, 0 } : new[] { 0, 1 }, new[] { wins, losses });
			GuiController.Instance.OpenResultScreen(match);
			Assert.Equal(won, Shown(Object.FindObjectOfType<ResultScreen>(), "leftPlayerWinState"));
		}
	}
}
