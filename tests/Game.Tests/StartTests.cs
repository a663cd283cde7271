using Xunit;

public class StartTests
{
	[Fact]
	public void NewPlayerRegistersAndGetsTheTutorialThenReturnsAndLogsIn()
	{
		string playerId;
		string dataDir;
		using (GameRun run = new GameRun())
		{
			run.Wait(3f);
			playerId = GameState.Instance.Player.PlayerId;
			dataDir = run.DataDir;
			Assert.False(string.IsNullOrEmpty(playerId));
			Assert.Equal(GameState.GameScreen.Tutorial, GameState.Instance.CurrentGameScreen);
			run.Tap("TutorialController.ActionSkipTutorialStep");
			run.Wait(2f);
			run.Tap("TutorialController.ActionSkipTutorialStep");
			run.Wait(2f);
		}
		using (GameRun run = new GameRun(dataDir))
		{
			run.Wait(3f);
			Assert.Equal(playerId, GameState.Instance.Player.PlayerId);
			Assert.True(ServerCommunicationController.Instance.IsLoggedIn);
			Assert.Equal(GameState.GameScreen.MainMenu, GameState.Instance.CurrentGameScreen);
			run.Tap("MainMenuScreen.OnOpenSettingsScreen");
			Assert.Equal(GameState.GameScreen.Settings, GameState.Instance.CurrentGameScreen);
		}
	}
}
