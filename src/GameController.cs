/*
 * Runs one multiplayer round of the ball game as a scene-persistent singleton. It reacts to events
 * from other controllers. A found or accepted match enters through StartNewRound, which loads the
 * level and starts a delayed coroutine that spends energy and starts play. Each spawned ball is
 * recorded into CurrentTries with elapsed time and a fixed-step counter. When the box animation
 * ends, EndMatch writes the tries and time into the match and raises OnRoundFinished.
 * currentMatch, CurrentTries, startPlayTime and roundCountPerSession are shared by these paths and
 * by the analytics helpers, so StartNewRound must run before EndMatch or CancelGame can use a
 * match.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GameController : MonoBehaviour {
 
	/// <summary>
	/// Assigned in Awake, so the most recently awakened instance wins.
	/// </summary>
	public static GameController Instance;  
 
	public delegate void OnGameStateChangedHandler(GameController.PlayState gameState);

	public static event OnGameStateChangedHandler OnGameStateChanged;

	public delegate void OnAttemptChangedHandler(int attempt);

	public static event OnAttemptChangedHandler OnAttemptChanged;

	public delegate void OnRoundFinishedHandler(MultiplayerMatch match,bool perfect);

	public static event OnRoundFinishedHandler OnRoundFinished;

	public delegate void OnInvestOneEnergyHandler();

	public static event OnInvestOneEnergyHandler OnInvestOneEnergy;

	/// <summary>
	/// The setter raises OnGameStateChanged on every assignment, even when the new value equals the
	/// old one.
	/// </summary>
	public PlayState  CurrentGameState {
		get {
		
			return currentGameState;
		}
		set {

			currentGameState = value;

			if (OnGameStateChanged != null)
				OnGameStateChanged (currentGameState);
			 
		}
	}


	public enum PlayState  {
	
		Init,Play,GameOver,BoxHit,Exit
	}

	/// <summary>
	/// HandleOnSpawnNewBall appends one entry per shot. EndMatch stores this same list reference
	/// into the match data rather than a copy.
	/// </summary>
	public  List<TryPackage> CurrentTries;

	/// <summary>
	/// Serialized so the state shows in the inspector; changes made there bypass the property and
	/// raise no event.
	/// </summary>
	[SerializeField]

	PlayState currentGameState;

	MultiplayerMatch currentMatch;

	float startPlayTime;

	bool isGameActive;

	/// <summary>
	/// Counts FixedUpdate steps while isGameActive is true and is stamped into each TryPackage.
	/// </summary>
	long frameCnt;

	/// <summary>
	/// -1 means no round started in this session. StartNewRound lifts it to 0, EndMatch adds one
	/// per finished round, and a pause resets it to -1.
	/// </summary>
	int roundCountPerSession;

	/// <summary>
	/// Lets OnApplicationQuit skip the CancelApp event when a pause has already logged it.
	/// </summary>
	private bool isInPause;

	/// <summary>
	/// Kept so CancelGame can stop a round that is still in its start delay.
	/// </summary>
	Coroutine startRoundCoroutine;
  
	public enum GameScoreType
	{
		FinishTutorial,
		FinishNewLevel,
		FirstTimeLevelPerfect,
		FinishLevelEasy,
		FinishLevelMiddle,
		FinishLevelHard,
		WonLevelEasy,
		WonLevelMiddle,
		WonLevelHard,
		PerfectLevelEasy,
		PerfectLevelMiddle,
		PerfectLevelHard,
		LevelUp,
	}

	List<GameScoreType> currentGameScores = new List<GameScoreType>();

	void Awake()
	{
		Instance = this;

		CurrentTries = new List<TryPackage> ();

		Application.targetFrameRate = 60;

		roundCountPerSession = -1;

		// Survives scene loads, so the event subscriptions made in OnEnable stay active across
		// scenes.
		DontDestroyOnLoad (this.gameObject);
	}

	void OnEnable()
	{
		// Each subscription here has a matching removal in OnDisable; keep the two lists in step,
		// or handlers will fire on a disabled object or pile up.
		BoxPlayAnimation.OnBoxAnimationFinished+= HandleOnBoxAnimationFinished;

		BallController.OnSpawnNewBall+= HandleOnSpawnNewBall;

		ServerCommunicationController.OnOpenMatchFound += StartNewRound;

		NotificationItemData.OnAcceptChallenge += HandleOnStartNewRound;

		InvitationPopup.OnAcceptChallenge+= HandleOnStartNewRound;

		PlayRoomScreen.OnFinishRound+= HandleOnFinishRound;

		LevelController.OnStartLevel+= HandleOnStartLevel;
	}

	void OnDisable()
	{
		BoxPlayAnimation.OnBoxAnimationFinished-= HandleOnBoxAnimationFinished;

		BallController.OnSpawnNewBall-= HandleOnSpawnNewBall;

		ServerCommunicationController.OnOpenMatchFound -= StartNewRound;

		NotificationItemData.OnAcceptChallenge -= HandleOnStartNewRound;

		InvitationPopup.OnAcceptChallenge -= HandleOnStartNewRound;

		PlayRoomScreen.OnFinishRound -= HandleOnFinishRound;

		LevelController.OnStartLevel -= HandleOnStartLevel;
	}

	/// <summary>
	/// Restarts the play timer and fixed-step counter and enables counting in FixedUpdate.
	/// </summary>
	void HandleOnStartLevel ()
	{
		startPlayTime = Time.time;

		frameCnt = 0;

		isGameActive = true;
	}

	public void StartNewRound(MultiplayerMatch match)
	{
		currentMatch =  match;

		// Works out which side is the opponent and raises that opponent's stored score to the last
		// known score from FriendsController when it is higher; for example, a stored 100 with a
		// known 120 becomes 120.
		if (currentMatch.MatchData.PlayerCreated.PlayerId == GameState.Instance.Player.PlayerId)
		{
			long opponentScore = FriendsController.Instance.GetLastGameScoreForOtherPlayer(
				currentMatch.MatchData.PlayerJoined.PlayerId);

			if (opponentScore > currentMatch.MatchData.PlayerJoined.PlayerScore)
			{
				match.MatchData.PlayerJoined.PlayerScore = opponentScore;

				currentMatch.MatchData.PlayerJoined.PlayerScore = opponentScore;
			}
		}
		else
		{
			long opponentScore = FriendsController.Instance.GetLastGameScoreForOtherPlayer(
				currentMatch.MatchData.PlayerCreated.PlayerId);

			if (opponentScore > currentMatch.MatchData.PlayerCreated.PlayerScore)
			{
				match.MatchData.PlayerCreated.PlayerScore = opponentScore;

				currentMatch.MatchData.PlayerCreated.PlayerScore = opponentScore;
			}
		}

		ClearScoreTypeList();

		// Only the first round moves the session counter off -1; later rounds keep counting up
		// from EndMatch.
		if (roundCountPerSession == -1)
			roundCountPerSession = 0;
		 
		GuiController.Instance.OpenPlayRoomScreen();

		// The level is loaded before the popup because the popup needs its category.
		Level level = LevelController.Instance.LoadLevel (match.Level, match.Variance, match.CurrentDifficultLevel);

		// Shows the versus popup for whichever participant is not the local player; if both ids
		// equal the local id, no popup appears.
		if (match.MatchData.PlayerCreated.PlayerId != GameState.Instance.Player.PlayerId)
			PopupController.Instance.ShowPlayVersusPopup (match.MatchData.PlayerCreated , match.Level , level.CurrentLevelCategory);
		else if (match.MatchData.PlayerJoined.PlayerId != GameState.Instance.Player.PlayerId)
			PopupController.Instance.ShowPlayVersusPopup (match.MatchData.PlayerJoined , match.Level , level.CurrentLevelCategory);
			
			
		startRoundCoroutine = StartCoroutine (RemoveEnergyAndStartRound ());
	}

	/// <summary>
	/// Waits 3.5 s, spends energy, waits 2 s more for non-pro players, starts the level, then
	/// resets startPlayTime 0.5 s later. Total delay is 4 s for pro and 6 s otherwise, and the
	/// first 0.5 s after StartLevel is left out of play time.
	/// </summary>
	IEnumerator  RemoveEnergyAndStartRound()
	{
		yield return new WaitForSeconds (3.5f);
   
		if (OnInvestOneEnergy != null)
			OnInvestOneEnergy ();

		if (!(IAPController.Instance.PlayerHasProVersion))
			yield return new WaitForSeconds (2f);

		LevelController.Instance.StartLevel ();

		yield return new WaitForSeconds (0.5f);

		startPlayTime = Time.time;
	}


	public void CancelGame()
	{

		// Stopping the coroutine first means a cancel during the delay prevents the energy spend
		// and the level start.
		if (startRoundCoroutine != null)
		{
			StopCoroutine (startRoundCoroutine);

			startRoundCoroutine = null;
		}

		if (currentMatch == null)
		{
			DebugController.LogWarning("No match to cancel");

			return;
		}

		// A joiner leaving a pending match finishes it with its tries emptied; every other case is
		// sent as a cancel.
		if (currentMatch.CurrentMatchStatus == MultiplayerMatch.MatchStatus.Pending && currentMatch.MatchData.PlayerJoined.PlayerId == GameState.Instance.Player.PlayerId)
		{
			currentMatch.MatchData.PlayerJoinedTries.Clear();

			currentMatch.CurrentMatchStatus = MultiplayerMatch.MatchStatus.Finished;

			ServerCommunicationController.Instance.FinishMatch(currentMatch,true);
		}
		else
		{
			ServerCommunicationController.Instance.CancelMatch(currentMatch);
		}

		// In the joiner branch above the status was set to Finished, so the push to the creator
		// goes out only from the cancel branch, when the status is still Pending.
		if (currentMatch.CurrentMatchStatus == MultiplayerMatch.MatchStatus.Pending)
			RemoteNotificationController.Instance.SendCancelPush(currentMatch.MatchData.PlayerCreated);
		
		LogCancelRound();
	}

	public void AddGameScore(GameScoreType gameScoreType)
	{
		if (currentGameScores == null)
			currentGameScores = new List<GameScoreType> ();
		
		currentGameScores.Add(gameScoreType);
	}

	/// <summary>
	/// Fixed point table; for example, PerfectLevelHard gives 60, and a value not listed gives 0.
	/// </summary>
	public long GetPointsForGameScoreType(GameScoreType gameScoreType)
	{
		long points = 0;
		
		switch (gameScoreType)
		{
		case GameScoreType.FinishTutorial:
			{
				points = 50;
			}
			break;
			
		case GameScoreType.FinishNewLevel :
			{
				points = 50;
			}
			break;
			
		case GameScoreType.FirstTimeLevelPerfect:
			{
				points = 100;
			}
			break;
			
		case GameScoreType.FinishLevelEasy:
			{
				points = 10;
			}
			break;
			
		case GameScoreType.FinishLevelMiddle :
			{
				points = 20;
			}
			break;
			
		case GameScoreType.FinishLevelHard :
			{
				points = 30;
			}
			break;
			
		case GameScoreType.WonLevelEasy :
			{
				points = 10;
			}
			break;
			
		case GameScoreType.WonLevelMiddle :
			{
				points = 20;
			}
			break;
			
		case GameScoreType.WonLevelHard :
			{
				points = 30;
			}
			break;
			
		case GameScoreType.PerfectLevelEasy :
			{
				points = 20;
			}
			break;
			
		case GameScoreType.PerfectLevelMiddle :
			{
				points = 40;
			}
			break;
			
		case GameScoreType.PerfectLevelHard :
			{
				points = 60;
			}
			break;
			
		case GameScoreType.LevelUp :
			{
				points = 20;
			}
			break;
			
		default :
			{
			}
			break;
		}

		return points;
	}

	/// <summary>
	/// Returns the live list, so callers see and affect later changes.
	/// </summary>
	public List<GameScoreType> GetAchievedScoreForRound()
	{
		return currentGameScores;
	}

	/// <summary>
	/// List.Remove drops only the first match, so each entry removes one occurrence; removing
	/// [LevelUp] from [LevelUp, LevelUp] leaves [LevelUp].
	/// </summary>
	public void RemoveScoreTypesFromList(List<GameScoreType> toRemoveGameScoreTypes )
	{
		if(toRemoveGameScoreTypes == null)
			return;

		for(int i =0 ;i< toRemoveGameScoreTypes.Count ;i++)
		{
			if(currentGameScores.Contains(toRemoveGameScoreTypes[i]))
				currentGameScores.Remove(toRemoveGameScoreTypes[i]);
		}

	}

	/// <summary>
	/// Clearing before replacing also empties any list a caller got earlier from
	/// GetAchievedScoreForRound.
	/// </summary>
	public void ClearScoreTypeList()
	{
		if (currentGameScores != null)
			currentGameScores.Clear ();
		
		currentGameScores = new List<GameScoreType> ();
	}

	/// <summary>
	/// Runs at the physics timestep, so frameCnt counts fixed steps, not rendered frames.
	/// </summary>
	private void FixedUpdate()
	{
		if (!isGameActive)
			return;

		frameCnt = frameCnt + 1;
	}  

	void HandleOnFinishRound ()
	{
		GuiController.Instance.OnBackToMainMenu ();
	}

	/// <summary>
	/// Only force and worldPosition are kept from the spawn data. Elapsed time is clamped to
	/// 0–10000 s, and the new try count is broadcast.
	/// </summary>
	void HandleOnSpawnNewBall(Vector3 forceDirection, Vector3 startPosition, Vector3 endPosition, Color32 ballColor, Vector3 force, Vector3 worldPosition)
	{
		CurrentTries.Add (new TryPackage (force ,worldPosition , Mathf.Clamp(Time.time - startPlayTime, 0, 10000),frameCnt) );
		
		if (OnAttemptChanged != null)
			OnAttemptChanged (CurrentTries.Count);
	}

	/// <summary>
	/// Only the play room ends a match; the tutorial screen finishes its tutorial level instead.
	/// </summary>
	void HandleOnBoxAnimationFinished ()
	{
		if (GameState.Instance.CurrentGameScreen == GameState.GameScreen.PlayRoom)
			EndMatch ();

		if (GameState.Instance.CurrentGameScreen == GameState.GameScreen.Tutorial)
			TutorialController.Instance.FinishCurrentTutorialLevel(false);
	}

	/// <summary>
	/// Without a current match there is nothing to write, and the round counter is not advanced.
	/// </summary>
	void EndMatch()
	{
		if (currentMatch == null)
			return;

		float playTime = Mathf.Clamp(Time.time - startPlayTime , 0, 10000);

		// The creator branch stores its result and sets the match to Pending so the opponent can
		// play. The joiner branch compares results and then stores its own.
		if (currentMatch.MatchData.PlayerCreated.PlayerId == GameState.Instance.Player.PlayerId)
		{
			currentMatch.MatchData.PlayerCreated = GameState.Instance.Player;

			currentMatch.MatchData.PlayerCreatedTries = CurrentTries;

			currentMatch.MatchData.PlayerCreatedTime = playTime;

			currentMatch.MatchData.PlayerJoined.IsInvited = true;

			currentMatch.CurrentMatchStatus = MultiplayerMatch.MatchStatus.Pending;
		}
		else
		{
			//check result
			if (CurrentTries.Count < currentMatch.MatchData.PlayerCreatedTries.Count)
				DebugController.Log("Player won");
			else if (CurrentTries.Count > currentMatch.MatchData.PlayerCreatedTries.Count)
				DebugController.Log("Player loss");
			else if (playTime < currentMatch.MatchData.PlayerCreatedTime)
				DebugController.Log("Player won");
			else
				DebugController.Log("Player loss");

			// IsInvited is saved first because the next line replaces PlayerJoined with the local
			// player object.
			bool invited = currentMatch.MatchData.PlayerJoined.IsInvited;

			currentMatch.MatchData.PlayerJoined = GameState.Instance.Player;

			currentMatch.MatchData.PlayerJoined.IsInvited = invited;

			currentMatch.MatchData.PlayerJoinedTries = CurrentTries;

			currentMatch.MatchData.PlayerJoinedTime = playTime;

		}
		
		roundCountPerSession = roundCountPerSession + 1;
		GuiController.Instance.LastPlayedRoundCounter++;   
		
		LogFinishRound ((int)playTime);
		
		if(OnRoundFinished != null)
			OnRoundFinished(currentMatch , CurrentTries.Count == 1);
	}

	public int GetPlayedRoundsInThisSession()
	{
		return roundCountPerSession;
	}
	
	void LogFinishRound(int playTimeInSeconds)
	{
		Level level = LevelController.Instance.GetLevelAtPos(currentMatch.Level , currentMatch.CurrentDifficultLevel);
		
		// The level number is padded to three digits; level 7, variance 2 gives "Level_007_2".
		string levelName = "Level_" + level.LevelNumber.ToString("D3") + "_" + currentMatch.Variance;
		
		AnalyticsController.Instance.LogProgression("LevelProgression" , levelName, CurrentTries.Count); 
		
		string eventName;
		
		// Buckets the shot count; 15 shots logs RoundShotsCount_10-19, and 0 tries falls into the
		// first bucket.
		if(CurrentTries.Count <= 1)
			eventName = "RoundShotsCount_1";
		else if (CurrentTries.Count <= 9)
			eventName = "RoundShotsCount_2-9";
		else if (CurrentTries.Count <= 19)
			eventName = "RoundShotsCount_10-19";
		else if (CurrentTries.Count <= 29)
			eventName = "RoundShotsCount_20-29";
		else if (CurrentTries.Count <= 49)
			eventName = "RoundShotsCount_30-49";
		else if (CurrentTries.Count <= 69)
			eventName = "RoundShotsCount_50-69";
		else
			eventName = "RoundShotsCount_70+";
		
		AnalyticsController.Instance.LogEvent(eventName, "LevelName" , levelName ,"LevelDifficulty" , currentMatch.CurrentDifficultLevel.ToString());
		
		// playTimeInSeconds was truncated by the cast in EndMatch, so 10.9 s lands in 0-10.
		if(playTimeInSeconds <= 10)
			eventName = "RoundDuration_0-10";
		else if (playTimeInSeconds <= 30)
			eventName = "RoundDuration_11-30";
		else if (playTimeInSeconds <= 60)
			eventName = "RoundDuration_31-60";
		else if (playTimeInSeconds <= 120)
			eventName = "RoundDuration_61-120";
		else 
			eventName = "RoundDuration_121+";
		
		AnalyticsController.Instance.LogEvent(eventName, "LevelName" , levelName ,"LevelDifficulty" , currentMatch.CurrentDifficultLevel.ToString());
	}

	void LogCancelRound()
	{
		Level level = LevelController.Instance.GetLevelAtPos(currentMatch.Level , currentMatch.CurrentDifficultLevel);
		
		string levelName = "Level_" + level.LevelNumber.ToString("D3") + "_" + currentMatch.Variance;
		
		AnalyticsController.Instance.LogEvent("CancelRound", "LevelName" , levelName, "LevelDifficulty" , currentMatch.CurrentDifficultLevel.ToString());
		
		string eventName;
		
		if(CurrentTries.Count <= 10)
			eventName = "CancelRoundAfterShots_0-10";
		else if (CurrentTries.Count <= 20)
			eventName = "CancelRoundAfterShots_11-20";
		else if (CurrentTries.Count <= 40)
			eventName = "CancelRoundAfterShots_21-40";
		else
			eventName = "CancelRoundAfterShots_41+";
		
		AnalyticsController.Instance.LogEvent(eventName, "LevelName" , levelName ,"LevelDifficulty" , currentMatch.CurrentDifficultLevel.ToString());
		
		// Measured from startPlayTime, so a cancel during the start delay measures from the
		// previous round's start.
		int playTime = (int)Mathf.Clamp(Time.time - startPlayTime , 0, 10000);
		
		if(playTime <= 10)
			eventName = "CancelRoundAfterSec_0-10";
		else if (playTime <= 30)
			eventName = "CancelRoundAfterSec_11-30";
		else if (playTime <= 60)
			eventName = "CancelRoundAfterSec_31-60";
		else 
			eventName = "CancelRoundAfterSec_61+";
		
		AnalyticsController.Instance.LogEvent(eventName, "LevelName" , levelName, "LevelDifficulty" , currentMatch.CurrentDifficultLevel.ToString());
	} 
  



	/// <summary>
	/// A pause ends the analytics session: it logs CancelApp with the round count and resets the
	/// counter so the resumed app counts from scratch.
	/// </summary>
	private void OnApplicationPause(bool pause)
	{
		if (pause)
		{
			if (roundCountPerSession == -1)
				AnalyticsController.Instance.LogEvent("CancelApp", "RoundsPerSession" , "NoRoundStarted" ,"FromScreen" , GameState.Instance.CurrentGameScreen.ToString());
			else
				AnalyticsController.Instance.LogEvent("CancelApp", "RoundsPerSession" , roundCountPerSession.ToString() ,"FromScreen" , GameState.Instance.CurrentGameScreen.ToString());

			roundCountPerSession = -1;
			isInPause = true;
		}
		else
		{
			isInPause = false;
		}
	}

	private void OnApplicationQuit()
	{
		// Skipped after a pause because the pause already logged CancelApp.
		if (!isInPause && AnalyticsController.Instance != null)
		{
			if (roundCountPerSession == -1)
				AnalyticsController.Instance.LogEvent("CancelApp", "RoundsPerSession" , "NoRoundStarted" ,"FromScreen" , GameState.Instance.CurrentGameScreen.ToString());
			else
				AnalyticsController.Instance.LogEvent("CancelApp", "RoundsPerSession" , roundCountPerSession.ToString() ,"FromScreen" , GameState.Instance.CurrentGameScreen.ToString());
		}
	}

	/// <summary>
	/// The notification-screen flag is ignored; both accept paths start the round the same way.
	/// </summary>
	void HandleOnStartNewRound (MultiplayerMatch match, bool isFromNotificationScreen) {
		StartNewRound (match);
	}
}
