/*
 * Checks match replays. StartReplay adds a finished match to FriendsController.Matches, opens the
 * main menu and taps the invitation popup's result button to reach the replay screen. The tests
 * then follow the speed button, the time and order of each thrown ball, and the two ways a replay
 * ends.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

public class ReplayTests
{
	// A finished match of the player's (tries at frames 100 and lastTry, if any) against another's (a try at frame 150) in the
	// level room of its level: the main menu shows its result in the invitation popup, whose result button starts the replay.
	static LevelRoom StartReplay(GameRun run, int lastTry = 0)
	{
		List<TryPackage> mine = new List<TryPackage> { new TryPackage(new Vector3(0, 100, 0), Vector3.zero, 2f, 100) };
		// The third argument is the frame divided by 50 frames a second: frame 100 is 2 s, 150 is
		// 3 s and a lastTry of 200 is 4 s.
		if (lastTry > 0) mine.Add(new TryPackage(new Vector3(0, 300, 0), Vector3.zero, lastTry / 50f, lastTry));
		List<TryPackage> theirs = new List<TryPackage> { new TryPackage(new Vector3(0, 200, 0), Vector3.zero, 3f, 150) };
		FriendsController.Instance.Matches.Add(new MultiplayerMatch("7", MultiplayerMatch.MatchStatus.Finished, new MatchDataPackage(GameState.Instance.Player,
			new PlayerPackage("", "other", "Other", "", false, 0, 0), mine, theirs, 5f, 4f), 1, 1, LevelController.LevelDifficulty.Easy));
		// Returned so that a test can call Hit on the replay's balls.
		LevelRoom room = new LevelRoom();
		GuiController.Instance.OpenMainMenuScreen();
		run.Wait(2f);
		run.Tap("InvitationPopup.ActionOnResultClick");
		Assert.Equal(GameState.GameScreen.Replay, GameState.Instance.CurrentGameScreen);
		return room;
	}

	[Fact]
	public void AFinishedMatchReplaysEachTryOnceInOrderAtItsTimeAtEachSpeedAndTheSkipEndsOnTheResultScreen()
	{
		using (GameRun run = MatchTests.ReturningPlayer())
		{
			// The player's tries at physics frames 100 and 200, the opponent's at 150 (2, 4 and 3 seconds into the round).
			StartReplay(run, 200);
			Text label = Object.FindObjectOfType<ReplayScreen>().transform.Find("speedUpLabel").GetComponent<Text>();
			Assert.Equal("1x", label.text);
			run.Tap("ReplayScreen.ActionSpeedUp");
			Assert.Equal("2x", label.text);
			run.Tap("ReplayScreen.ActionSpeedUp");
			// The speed button cycles through 1x, 2x and 4x and back to 1x, and it sets
			// Time.timeScale to match.
			Assert.Equal(new object[] { "4x", 4f }, new object[] { label.text, Time.timeScale });

			float started = 0f;
			// Throw times are measured from the replay's start, not from the test's start.
			ReplayController.OnReplayStarted += () => started = Time.time;
			List<KeyValuePair<float, float>> thrown = new List<KeyValuePair<float, float>>();
			HashSet<Ball> seen = new HashSet<Ball>();
			for (int i = 0; i < 100; i++)
			{
				run.Wait(0.02f);
				// A ball counts as thrown the first time its Rigidbody is not kinematic, and
				// HashSet.Add keeps each ball to one entry; velocity divided by fixedDeltaTime
				// gives back the try's y value.
				foreach (Ball ball in Object.FindObjectsOfType<Ball>())
					if (!ball.GetComponent<Rigidbody>().isKinematic && seen.Add(ball))
						thrown.Add(new KeyValuePair<float, float>(Time.time - started, ball.GetComponent<Rigidbody>().velocity.y / Time.fixedDeltaTime));
			}
			// The order 100, 200, 300 shows that the two players' tries are interleaved by time:
			// the player's at 2 s, the other's at 3 s, and the player's at 4 s.
			Assert.Equal(new[] { 100f, 200f, 300f }, thrown.Select(t => (float)System.Math.Round(t.Value)));
			// Each throw may trail its time by up to 0.08 s, which allows for the polling, and may
			// lead it by 0.01 s.
			Assert.All(thrown.Zip(new[] { 2f, 3f, 4f }), t => Assert.InRange(t.First.Key - t.Second, -0.01f, 0.08f));

			run.Tap("ReplayScreen.ActionSpeedUp");
			Assert.Equal(new object[] { "1x", 1f }, new object[] { label.text, Time.timeScale });
			run.Tap("ReplayScreen.ActionSpeedUp");
			// Speed is left at 2x before the skip, so the skip itself must reset Time.timeScale to
			// 1.
			run.Tap("ReplayScreen.ActionSkipReplay");
			Assert.Equal(GameState.GameScreen.Result, GameState.Instance.CurrentGameScreen);
			Assert.Equal(1f, Time.timeScale);
		}
	}

	[Fact]
	public void BothPlayersBallsInTheBoxEndTheReplayWithTheBoxAnimationAndWithoutThemItEndsTenSecondsAfterTheLastTry()
	{
		using (GameRun run = MatchTests.ReturningPlayer())
		{
			LevelRoom room = StartReplay(run);
			run.Wait(5f);
			// Both balls go in at 5 s, and the box animation keeps the replay running for between
			// 3.9 and 4.1 s more.
			foreach (Ball ball in Object.FindObjectsOfType<Ball>()) room.Hit(ball.gameObject);
			run.Wait(3.9f);
			Assert.Equal(GameState.GameScreen.Replay, GameState.Instance.CurrentGameScreen);
			run.Wait(0.2f);
			Assert.Equal(GameState.GameScreen.Result, GameState.Instance.CurrentGameScreen);
		}
		using (GameRun run = MatchTests.ReturningPlayer())
		{
			StartReplay(run);
			// Without hits, the replay ends between 16.5 and 17 s after the replay screen opens.
			run.Wait(16.5f);
			Assert.Equal(GameState.GameScreen.Replay, GameState.Instance.CurrentGameScreen);
			run.Wait(0.5f);
			Assert.Equal(GameState.GameScreen.Result, GameState.Instance.CurrentGameScreen);
		}
	}
}
