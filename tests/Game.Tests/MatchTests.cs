/*
 * Plays whole matches through the menus and the server: quick matches against a bot or another
 * player, cancelling, results, the next match, rematches and the server's match list.
 * ReturningPlayer restarts a new player past the tutorial on the main menu. StartMatch taps a
 * start button and waits for the play room, RoundStarted builds the level room and waits for the
 * round, and Score makes one throw and puts the ball in the win box. ServerMatches then reads the
 * player's matches from the server, so that tests can check what a round left there.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class MatchTests
{
	// A new player past the tutorial, started again: the main menu, with the first level preloaded.
	internal static GameRun ReturningPlayer()
	{
		// The 3 s wait lets the restarted game reach the main menu before the test taps anything.
		GameRun again = new GameRun(GameRun.PastTutorial());
		again.Wait(3f);
		return again;
	}

	// Taps a start of a match and waits for the play room; returns the match that opened.
	internal static MultiplayerMatch StartMatch(GameRun run, string tap = "MainMenuScreen.ActionOnPlayQuickMatch")
	{
		MultiplayerMatch opened = null;
		// If more than one match is reported, opened holds the last one.
		ServerCommunicationController.OnOpenMatchFound += match => opened = match;
		run.Tap(tap);
		Assert.Equal(GameState.GameScreen.WaitForNextMatch, GameState.Instance.CurrentGameScreen);
		// The play room is polled every 0.1 s for at most 50 steps, that is 5 s, and the loop
		// stops as soon as the play room shows.
		for (int i = 0; i < 50 && GameState.Instance.CurrentGameScreen != GameState.GameScreen.PlayRoom; i++) run.Wait(0.1f);
		Assert.Equal(GameState.GameScreen.PlayRoom, GameState.Instance.CurrentGameScreen);
		return opened;
	}

	internal static void Drag(GameRun run, float length)
	{
		// The drag starts at (100, 100) and moves straight up by length pixels, with a frame wait
		// at each step.
		Input.SetMousePosition(new Vector3(100f, 100f, 0f));
		Input.SetMouseButton(0, true);
		run.Wait(0.1f);
		Input.SetMousePosition(new Vector3(100f, 100f + length, 0f));
		run.Wait(0.1f);
		Input.SetMouseButton(0, false);
		run.Wait(0.1f);
	}

	// Builds the level room of the started round once its level has loaded, and waits for the level to start.
	internal static LevelRoom RoundStarted(GameRun run)
	{
		// The first second lets the level scene load, so the room's objects sit beside it; the
		// next 5 s cover the wait until the round starts.
		run.Wait(1f);
		LevelRoom room = new LevelRoom();
		run.Wait(5f);
		return room;
	}

	// One shot, the ball in the win box, the box animation.
	internal static void Score(GameRun run, LevelRoom room)
	{
		// A 150-pixel drag must record exactly one try before the ball is put into the win box.
		Drag(run, 150f);
		Assert.Single(GameController.Instance.CurrentTries);
		room.Hit(Object.FindObjectOfType<Ball>().gameObject);
		run.Wait(4.5f);
	}

	internal static void PlayRound(GameRun run) { Score(run, RoundStarted(run)); }

	// All of the player's matches on the server: no timestamp is sent, so a match that changed in a wall-clock second before
	// the one in which the last list request began is not left out.
	internal static List<MultiplayerMatch> ServerMatches(GameRun run)
	{
		GameState.Instance.LastTimeMatchFetchedTimestampInTicks = 0;
		List<MultiplayerMatch> listed = null;
		ServerCommunicationController.OnMatchListReceived += matches => listed = matches;
		ServerCommunicationController.Instance.GetFinishedMatches();
		// Half a second is allowed for the list reply; if none arrives, null is returned.
		run.Wait(0.5f);
		return listed;
	}

	[Fact]
	public void QuickMatchBelowRankThreeGetsABotAndSpendsOneEnergyThreeAndAHalfSecondsIn()
	{
		using (GameRun run = ReturningPlayer())
		{
			bool started = false;
			LevelController.OnStartLevel += () => started = true;
			MultiplayerMatch match = StartMatch(run);
			// Below rank three the opponent is a bot, whose match id starts with "bot_".
			Assert.StartsWith("bot_", match.MatchId);
			Assert.NotNull(Object.FindObjectOfType<PlayVersusPopup>());
			Assert.Equal("Level_001_1", Application.loadedLevelName);
			// Energy is still 3 at 3.3 s and drops to 2 by 3.6 s; the level's start event has not
			// fired by then, and fires within the next 2 s.
			run.Wait(3.3f);
			Assert.Equal(3, EnergyController.Instance.GetActiveEnergySlots());
			run.Wait(0.3f);
			Assert.Equal(2, EnergyController.Instance.GetActiveEnergySlots());
			Assert.False(started);
			run.Wait(2f);
			Assert.True(started);
		}
	}

	[Fact]
	public void CancelAsksFirstAndWithinThreeAndAHalfSecondsSpendsNoEnergy()
	{
		using (GameRun run = ReturningPlayer())
		{
			StartMatch(run);
			// The back tap asks with a popup; 2.5 s later the blur behind it is on at size 2, and
			// No closes it and keeps the play room.
			run.Tap("PlayRoomScreen.ActionOnBackClick");
			// The blur stays raised behind the question.
			run.Wait(2.5f);
			UnityStandardAssets.ImageEffects.BlurOptimized blur = Object.FindObjectOfType<UnityStandardAssets.ImageEffects.BlurOptimized>();
			Assert.True(blur.enabled);
			Assert.Equal(2f, blur.blurSize, 2);
			run.Tap("CancelGamePopup.ActionOnCancelGameNoClick");
			Assert.Null(Object.FindObjectOfType<CancelGamePopup>());
			Assert.Equal(GameState.GameScreen.PlayRoom, GameState.Instance.CurrentGameScreen);
			// Leaving through the main-menu back with Yes returns to the menu, and no energy is
			// spent even 4 s later.
			run.Tap("GuiController.OnBackToMainMenu");
			run.Tap("CancelGamePopup.ActionOnCancelGameYesClick");
			Assert.Equal(GameState.GameScreen.MainMenu, GameState.Instance.CurrentGameScreen);
			run.Wait(4f);
			Assert.Equal(3, EnergyController.Instance.GetActiveEnergySlots());
		}
	}

	[Fact]
	public void BallInTheWinBoxEndsTheRoundMarksTheLevelShowsTheResultAndLeavesAnOpenMatch()
	{
		using (GameRun run = ReturningPlayer())
		{
			StartMatch(run);
			LevelRoom room = RoundStarted(run);
			// A finger pulled past the longest drag and quickly back: the area flashes and turns white again.
			Input.SetMousePosition(new Vector3(100f, 100f, 0f));
			Input.SetMouseButton(0, true);
			run.Wait(0.02f);
			Input.SetMousePosition(new Vector3(100f, 1000f, 0f));
			run.Wait(0.02f);
			Input.SetMousePosition(new Vector3(100f, 100f, 0f));
			run.Wait(0.02f);
			Input.SetMouseButton(0, false);
			run.Wait(0.3f);
			Assert.Equal(Color.white, room.InputArea.GetComponent<MeshRenderer>().material.color);
			// A 10-pixel drag is too short to count as a throw, so it records no try and spawns no
			// ball.
			Drag(run, 10f);
			Assert.Empty(GameController.Instance.CurrentTries);
			Assert.Null(Object.FindObjectOfType<Ball>());
			Score(run, room);
			// The ball in the box marks level 1 as Perfect, unlocks level 4 and counts the
			// first-time-perfect points.
			Assert.Equal(Level.LevelStatus.Perfect, LevelController.Instance.GetLevelAtPos(1, LevelController.LevelDifficulty.Easy).CurrentLevelStatus);
			Assert.Equal(Level.LevelStatus.Unlocked, LevelController.Instance.GetLevelAtPos(4, LevelController.LevelDifficulty.Easy).CurrentLevelStatus);
			Assert.Contains(GameController.GameScoreType.FirstTimeLevelPerfect, GameController.Instance.GetAchievedScoreForRound());
			run.Wait(3.5f);
			Assert.Equal(GameState.GameScreen.Result, GameState.Instance.CurrentGameScreen);
			// The round leaves the player's own open match on the server, with the one try.
			Assert.Contains(ServerMatches(run), m => m.CurrentMatchStatus == MultiplayerMatch.MatchStatus.Open
				&& m.MatchData.PlayerCreated.PlayerId == GameState.Instance.Player.PlayerId && m.MatchData.PlayerCreatedTries.Count == 1);
		}
	}

	[Fact]
	public void ResultScreenStartsTheNextMatchAndGoesBackToTheMenu()
	{
		using (GameRun run = ReturningPlayer())
		{
			MultiplayerMatch first = StartMatch(run);
			PlayRound(run);
			run.Wait(3.5f);
			run.Tap("ResultScreen.ActionNextMatch");
			// After the result, the next match is started from the notification question's No
			// button and gets a new match id.
			Assert.NotEqual(first.MatchId, StartMatch(run, "AllowNotificationScreen.ActionOnNoClick").MatchId);
			PlayRound(run);
			run.Wait(3.5f);
			// Leaving before the points are shown gives all of this round's points, the kinds of the last round included.
			long score = GameState.Instance.Player.PlayerScore;
			long points = 0;
			// The points are the sum over every score kind achieved in the round, read before OK
			// is tapped.
			foreach (GameController.GameScoreType type in GameController.Instance.GetAchievedScoreForRound())
				points += GameController.Instance.GetPointsForGameScoreType(type);
			run.Tap("ResultScreen.ActionOnOkClick");
			Assert.Equal(GameState.GameScreen.MainMenu, GameState.Instance.CurrentGameScreen);
			Assert.Equal(score + points, GameState.Instance.Player.PlayerScore);
		}
	}

	[Fact]
	public void RematchChallengesTheSameOpponent()
	{
		using (GameRun run = ReturningPlayer())
		{
			MultiplayerMatch first = StartMatch(run);
			PlayRound(run);
			run.Wait(3.5f);
			MultiplayerMatch rematch = null;
			// The handler keeps the match of the next finished round, which is the rematch.
			GameController.OnRoundFinished += (match, perfect) => rematch = match;
			run.Tap("ResultScreen.ActionRematch");
			Assert.Equal(GameState.GameScreen.PlayRoom, GameState.Instance.CurrentGameScreen);
			PlayRound(run);
			// The rematch's joined player is the creator of the first match, and it waits for them
			// as Pending.
			Assert.Equal(first.MatchData.PlayerCreated.PlayerId, rematch.MatchData.PlayerJoined.PlayerId);
			Assert.Equal(MultiplayerMatch.MatchStatus.Pending, rematch.CurrentMatchStatus);
		}
	}

	[Fact]
	public void FromRankThreeTheServerGivesAnotherPlayersOpenMatchWhichACancelGivesBackAndTheJoinerFinishes()
	{
		using (GameRun run = ReturningPlayer())
		{
			// The first run leaves an open match on the server, created by another player, for the
			// second run to be offered.
			StartMatch(run);
			PlayRound(run);
		}
		using (GameRun run = ReturningPlayer())
		{
			// 300 points lift the player to rank three, so the server hands over the other
			// player's open match instead of a bot.
			GameState.Instance.Player.AddGameScorePoints(300);
			MultiplayerMatch joined = StartMatch(run);
			Assert.False(joined.MatchId.StartsWith("bot_"));
			Assert.NotEqual(GameState.Instance.Player.PlayerId, joined.MatchData.PlayerCreated.PlayerId);
			run.Tap("PlayRoomScreen.ActionOnBackClick");
			run.Tap("CancelGamePopup.ActionOnCancelGameYesClick");
			run.Wait(1f);
			// The cancelled match goes back to the server and is handed out again to this player.
			Assert.Equal(joined.MatchId, StartMatch(run).MatchId);
			PlayRound(run);
			List<MultiplayerMatch> matches = ServerMatches(run);
			// Playing it finishes the joined match with one joined try, and the player's own open
			// match is also listed.
			Assert.Contains(matches, m => m.MatchId == joined.MatchId && m.CurrentMatchStatus == MultiplayerMatch.MatchStatus.Finished && m.MatchData.PlayerJoinedTries.Count == 1);
			Assert.Contains(matches, m => m.MatchData.PlayerCreated.PlayerId == GameState.Instance.Player.PlayerId && m.CurrentMatchStatus == MultiplayerMatch.MatchStatus.Open);
		}
	}
}
