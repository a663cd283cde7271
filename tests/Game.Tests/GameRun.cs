using System;
using System.IO;
using System.Reflection;
using UnityEngine;

// Starts the game as the start does (the main scene through the example's SceneBuilder), against the stand-in game server
// run in-process on a free loopback port; a new data folder is a new install, the same one a returning player.
public sealed class GameRun : IDisposable
{
	static GameServer.Server server;

	public readonly string DataDir;

	public GameRun(string dataDir = null)
	{
		if (server == null) server = GameServer.Server.Start(0);
		Environment.SetEnvironmentVariable("GAME_SERVER_URL", server.Url);
		DataDir = dataDir ?? Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
		Environment.SetEnvironmentVariable("GAME_DATA_DIR", DataDir);
		PlayerLoop.Reset();
		// A new start of the program begins with no handlers on the game's static events (the handlers that the last run's
		// test added, or that a destroyed component left, would still answer).
		foreach (Type type in typeof(GameState).Assembly.GetTypes())
			foreach (EventInfo e in type.GetEvents(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static))
				type.GetField(e.Name, BindingFlags.NonPublic | BindingFlags.Static)?.SetValue(null, null);
		// and with the random numbers a new start of the stand-in engine begins with, and notifications not yet allowed.
		UnityEngine.Random.InitState(0);
		LocalNotificationController.EnableNotification = false;
		UnityEngine.Purchasing.StandardPurchasingModule.TestAnswerPaidOnce = false;
		SceneBuilder.Start();
		PlayerLoop.Frame();
	}

	// A new install taken through the tutorial; a GameRun on its folder is a returning player.
	public static string PastTutorial()
	{
		using (GameRun run = new GameRun())
		{
			run.Wait(3f);
			run.Tap("TutorialController.ActionSkipTutorialStep");
			run.Wait(2f);
			run.Tap("TutorialController.ActionSkipTutorialStep");
			run.Wait(2f);
			return run.DataDir;
		}
	}

	// Runs the action with the standard output (where the game and the stand-ins print) captured.
	public static string Output(Action action)
	{
		TextWriter console = Console.Out;
		StringWriter output = new StringWriter();
		Console.SetOut(output);
		try { action(); }
		finally { Console.SetOut(console); }
		return output.ToString();
	}

	public void Wait(float seconds) { PlayerLoop.Run(seconds); }

	public void Tap(string command) { Program.Run(command); }

	public void Dispose()
	{
		PlayerLoop.Quit();
		PlayerLoop.Reset();
	}
}
