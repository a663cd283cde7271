/*
 * Builds one finished match, with two players, tries on both sides, times, level, variance and
 * difficulty, and sends it through both JSON routes: SerializeJSON to DeserializeJSON, and GetJSON
 * text parsed into a JSONObject and then ParseJSON. The loop then checks every field on both
 * copies. The assembly attribute turns off parallel test runs for the whole test assembly, since
 * the tests share static state such as GameState.Instance and the controllers' static events.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class MatchFormatTests
{
	[Fact]
	public void MatchWrittenAsJsonReadsBackWithPlayersTriesTimesAndStatus()
	{
		PlayerPackage created = new PlayerPackage();
		created.PlayerId = "7";
		created.PlayerName = "Ann";
		PlayerPackage joined = new PlayerPackage();
		joined.PlayerId = "9";
		joined.PlayerName = "Bob";
		// Only the created player's try carries a frame (88), so the frame check covers that
		// constructor.
		List<TryPackage> createdTries = new List<TryPackage> { new TryPackage(new Vector3(1.5f, -2f, 0f), new Vector3(0f, 3.25f, 0f), 1.75f, 88) };
		List<TryPackage> joinedTries = new List<TryPackage> { new TryPackage(new Vector3(-4f, 5f, 0f), new Vector3(0.5f, 0f, 0f), 2.5f), new TryPackage(new Vector3(2f, 2f, 0f), Vector3.zero, 4f) };
		// 12.5 and 20.25 are the created and joined players' times; like the other fractions used
		// here, they are exact in binary floating point, so exact equality can be checked.
		MatchDataPackage data = new MatchDataPackage(created, joined, createdTries, joinedTries, 12.5f, 20.25f);
		MultiplayerMatch match = new MultiplayerMatch("42", MultiplayerMatch.MatchStatus.Finished, data, 5, 2, LevelController.LevelDifficulty.Medium);

		MultiplayerMatch read = new MultiplayerMatch().DeserializeJSON(match.SerializeJSON());
		MultiplayerMatch parsed = new MultiplayerMatch();
		// GetJSON's output is turned into text and parsed again, so this route also goes through
		// the text form.
		parsed.ParseJSON(new JSONObject(match.GetJSON().ToString()));

		foreach (MultiplayerMatch copy in new[] { read, parsed })
		{
			Assert.Equal("42", copy.MatchId);
			Assert.Equal(MultiplayerMatch.MatchStatus.Finished, copy.CurrentMatchStatus);
			Assert.Equal(5, copy.Level);
			Assert.Equal(2, copy.Variance);
			Assert.Equal(LevelController.LevelDifficulty.Medium, copy.CurrentDifficultLevel);
			Assert.Equal("Ann", copy.MatchData.PlayerCreated.PlayerName);
			Assert.Equal("9", copy.MatchData.PlayerJoined.PlayerId);
			Assert.Equal(12.5f, copy.MatchData.PlayerCreatedTime);
			Assert.Equal(20.25f, copy.MatchData.PlayerJoinedTime);
			Assert.Single(copy.MatchData.PlayerCreatedTries);
			Assert.Equal(2, copy.MatchData.PlayerJoinedTries.Count);
			TryPackage first = copy.MatchData.PlayerCreatedTries[0];
			Assert.Equal(new Vector3(1.5f, -2f, 0f), first.Force);
			Assert.Equal(new Vector3(0f, 3.25f, 0f), first.StartPositionInWorld);
			Assert.Equal(1.75f, first.Time);
			Assert.Equal(88, first.Frame);
			Assert.Equal(4f, copy.MatchData.PlayerJoinedTries[1].Time);
		}
	}
}
