/*
 * Holds one player's profile and running score, and converts it to and from JSON. GetJSON writes
 * the full profile, while GetSimpleJSON writes only the id, the Facebook id and golden shots.
 * ParseJSON reads fields back into the same instance, and DeserializeJSON and ToString wrap these
 * over UTF-8 bytes. Score changes go through AddGameScorePoints, which raises the static
 * OnGameScoreChanged event.
 */
using UnityEngine;
using System;

[Serializable]
public class PlayerPackage {

	public string PlayerAvatarUrl;
	public string PlayerId;
	public string PlayerName;
	public string FacebookUserId;
	public LevelController.LevelDifficulty PlayerLevel;
	public int GoldenShotsCount;

	/// <summary>
	/// The accumulated score of all games the player played.
	/// </summary>
	public long PlayerScore;

	public string Gender;
	public string Age;

	/// <summary>
	/// indicates whether the player was invited by someone else
	/// </summary>
	public bool IsInvited;

	/// <summary>
	/// indicates whether the player is the challenged player in a challenge session
	/// </summary>
	public bool IsChallengedInSession;

	#region Delegates

	public delegate void OnGameScoreChangedHandler(long score);

	#endregion

	#region Events

	/// <summary>
	/// Because the event is static, one subscription hears score changes from every PlayerPackage
	/// instance, each with that instance's new total.
	/// </summary>
	public static event OnGameScoreChangedHandler OnGameScoreChanged;

	#endregion

	public PlayerPackage() {
		Reset();
	}

	/// <summary>
	/// Unlike the parameterless constructor, this one skips Reset, so PlayerLevel, Gender and Age
	/// keep their type defaults; the name is URL-unescaped here.
	/// </summary>
	public PlayerPackage(string avatarUrl,
	                     string playerId,
	                     string playerName,
	                     string facebookUserId,
	                     bool isInvited,
	                     int goldenShotsCount,
	                     int playerScore) {
		PlayerAvatarUrl = avatarUrl;
		PlayerId = playerId;
		PlayerName = WWW.UnEscapeURL(playerName);
		FacebookUserId = facebookUserId;
		IsInvited = isInvited;
		GoldenShotsCount = goldenShotsCount;
		PlayerScore = playerScore;
	}

	public void AddGameScorePoints(GameController.GameScoreType gameScoreType) {
		AddGameScorePoints(GameController.Instance.GetPointsForGameScoreType(gameScoreType));
	}

	/// <summary>
	/// Clamps at long.MaxValue instead of wrapping. Example: with PlayerScore at long.MaxValue - 5
	/// and points 10, long.MaxValue - 10 is not greater than the score, so the score becomes
	/// long.MaxValue.
	/// </summary>
	public void AddGameScorePoints(long points) {
		if (long.MaxValue - points > PlayerScore) {
			PlayerScore += points;
		} else {
			PlayerScore = long.MaxValue;
		}
		if (OnGameScoreChanged != null) {
			OnGameScoreChanged(PlayerScore);
		}
	}

	#region JSON

	public JSONObject GetJSON() {
		var jsonPlayer = new JSONObject();
		jsonPlayer.AddField("player_avatar_url", PlayerAvatarUrl);
		jsonPlayer.AddField("player_id", PlayerId);
		jsonPlayer.AddField("player_name", PlayerName);
		jsonPlayer.AddField("facebook_user_id", FacebookUserId);
		jsonPlayer.AddField("is_invited", IsInvited);
		jsonPlayer.AddField("player_level", (int)PlayerLevel);
		jsonPlayer.AddField("golden_shots", GoldenShotsCount);
		// The score is written as a decimal string, and ParseJSON accepts both the string and the
		// number form.
		jsonPlayer.AddField("player_score", PlayerScore.ToString("D"));

		return jsonPlayer;
	}

	public JSONObject GetSimpleJSON() {
		var jsonPlayer = new JSONObject();
		jsonPlayer.AddField("player_id", PlayerId);
		jsonPlayer.AddField("facebook_user_id", FacebookUserId);
		jsonPlayer.AddField("golden_shots", GoldenShotsCount);

		return jsonPlayer;
	}

	public void ParseJSON(JSONObject jsonData) {
		jsonData.GetField(ref PlayerAvatarUrl, "player_avatar_url");
		// Removes every backslash, so an escaped "a\/b" becomes "a/b".
		PlayerAvatarUrl = PlayerAvatarUrl.Replace("\\", string.Empty);
		jsonData.GetField(ref PlayerId, "player_id");
		jsonData.GetField(ref PlayerName, "player_name");
		PlayerName = WWW.UnEscapeURL(PlayerName);
		PlayerName = Helpers.UnicodeEscapeToStringDecoder(PlayerName);
		jsonData.GetField(ref FacebookUserId, "facebook_user_id");
		jsonData.GetField(ref IsInvited, "is_invited");
		int goldenShots = 0;
		jsonData.GetField(ref goldenShots, "golden_shots", 0);
		// With a local count of 5, a server value of 3 leaves 5 and a value of 8 sets 8; a fresh
		// package starts at 0 and takes any positive value.
		if (GoldenShotsCount < goldenShots) {
			// only update golden shots if the server value is higher
			GoldenShotsCount = goldenShots;
		}

		JSONObject jsonScore = jsonData.GetField("player_score");
		if (jsonScore != null) {
			if (jsonScore.IsNumber) {
				// The cast truncates any fraction, so 12.9 becomes 12; a string value is read with
				// long.Parse, which throws FormatException if the text is not an integer.
				PlayerScore = (long)jsonScore.n;
			}
			if (jsonScore.IsString) {
				PlayerScore = long.Parse(jsonScore.str);
			}
		}

		JSONObject jsonLevel = jsonData.GetField("player_level");
		if (jsonLevel != null) {
			// The integer is cast without a range check, so any number is stored as a
			// LevelDifficulty value.
			PlayerLevel = (LevelController.LevelDifficulty)(int)jsonLevel.n;
		}
	}

	public byte[] SerializeJSON() {
		return System.Text.Encoding.UTF8.GetBytes(GetJSON().ToString());
	}

	public PlayerPackage DeserializeJSON(byte[] data) {
		var json = new JSONObject(System.Text.Encoding.UTF8.GetString(data), false);
		if (json == null) {
			return null;
		}

		ParseJSON(json);

		return this;
	}

	public override string ToString() {
		// Returns the same text as GetJSON().ToString(), by way of a UTF-8 byte round trip.
		return System.Text.Encoding.UTF8.GetString(SerializeJSON());
	}

	#endregion // JSON

	private void Reset() {
		PlayerAvatarUrl = string.Empty;
		PlayerId = "-1";
		PlayerName = string.Empty;
		FacebookUserId = "-1";
		IsInvited = false;
		GoldenShotsCount = 0;
		PlayerLevel = LevelController.LevelDifficulty.Easy;
		PlayerScore = 0;
	}
}
