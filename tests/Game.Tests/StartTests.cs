/*
 * A first start registers a new player and enters the tutorial. A second start on the same data
 * folder must log in with the token the server returned, keep the same player id and open the main
 * menu.
 */
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

public class StartTests
{
	[Fact]
	public void NewPlayerRegistersAndGetsTheTutorialThenReturnsAndLogsIn()
	{
		string playerId;
		string dataDir;
		string token;
		using (GameRun run = new GameRun())
		{
			// The token is the first regex group of the registration reply printed during the
			// first three seconds.
			token = Regex.Match(GameRun.Output(() => run.Wait(3f)), "\"token\":\"(\\w+)\"").Groups[1].Value;
			playerId = GameState.Instance.Player.PlayerId;
			dataDir = run.DataDir;
			Assert.False(string.IsNullOrEmpty(playerId));
			Assert.Equal(GameState.GameScreen.Tutorial, GameState.Instance.CurrentGameScreen);
			// Two skips, each followed by a wait, pass the tutorial steps before the run ends.
			run.Tap("TutorialController.ActionSkipTutorialStep");
			run.Wait(2f);
			run.Tap("TutorialController.ActionSkipTutorialStep");
			run.Wait(2f);
		}
		// The token that the server gave at the registration, kept as a guest registration keeps it: the next start logs in
		// with it.
		File.AppendAllText(Path.Combine(dataDir, "PlayerPrefs.txt"), "s\tLoginToken\t" + token + "\n");
		using (GameRun run = new GameRun(dataDir))
		{
			Assert.Contains("Token is valid", GameRun.Output(() => run.Wait(3f)));
			Assert.Equal(playerId, GameState.Instance.Player.PlayerId);
			Assert.True(ServerCommunicationController.Instance.IsLoggedIn);
			Assert.Equal(GameState.GameScreen.MainMenu, GameState.Instance.CurrentGameScreen);
			run.Tap("MainMenuScreen.OnOpenSettingsScreen");
			Assert.Equal(GameState.GameScreen.Settings, GameState.Instance.CurrentGameScreen);
		}
	}
}
