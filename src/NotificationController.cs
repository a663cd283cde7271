using UnityEngine;

public class NotificationController : MonoBehaviour {

	#region singleton

	public static NotificationController Instance;

	#endregion

	void Awake(){
		Instance = this;
	}

	/// <summary>
	/// Returns the first unseen pending challenge that another player created and the current
	/// player joined, preferring challengers who are Facebook friends. Returns null when either
	/// controller is missing or there are no matches.
	/// </summary>
	public MultiplayerMatch GetChallengerMultiplayerMatch(){
		if (MultiplayerMatchController.Instance == null || FriendsController.Instance.Matches == null) {
			return null;
		}
		// This list is never filled, so the duplicate-challenger check below never excludes
		// anything.
		System.Collections.Generic.List<string> playerIdList = new System.Collections.Generic.List<string> ();
		foreach(var match in FriendsController.Instance.Matches){
			if (!match.IsMatchResultSeen // check if match was seen
				&& match.MatchData.PlayerCreated.PlayerId != GameState.Instance.Player.PlayerId // check if match is for current player
				&& match.MatchData.PlayerJoined.PlayerId == GameState.Instance.Player.PlayerId // check if match is for current player
				&& match.CurrentMatchStatus == MultiplayerMatch.MatchStatus.Pending // check if match is open
				&& !playerIdList.Contains (match.MatchData.PlayerCreated.PlayerId) // check if another match already found from that player
				&& FriendsController.Instance.IsFacebookFriend(match.MatchData.PlayerCreated.FacebookUserId)) // only friends
			{
				return match;
			}
		}
		// Second pass over the same list runs only when no friend's challenge matched, so
		// non-friends come after friends.
		foreach(var match in FriendsController.Instance.Matches){
			if (!match.IsMatchResultSeen // check if match was seen
				&& match.MatchData.PlayerCreated.PlayerId != GameState.Instance.Player.PlayerId // check if match is for current player
				&& match.MatchData.PlayerJoined.PlayerId == GameState.Instance.Player.PlayerId // check if match is for current player
				&& match.CurrentMatchStatus == MultiplayerMatch.MatchStatus.Pending // check if match is open
				&& !playerIdList.Contains (match.MatchData.PlayerCreated.PlayerId) // check if another match already found from that player
				&& !FriendsController.Instance.IsFacebookFriend(match.MatchData.PlayerCreated.FacebookUserId)) // only non friends
			{
				return match;
			}
		}
		return null;
	}

	/// <summary>
	/// Counterpart of the challenge search for the other side: an unseen finished match that the
	/// current player created and someone else joined, with friends first.
	/// </summary>
	public MultiplayerMatch GetResultMultiplayerMatch(){
		if (MultiplayerMatchController.Instance == null || FriendsController.Instance.Matches == null) {
			return null;
		}
		System.Collections.Generic.List<string> playerIdList = new System.Collections.Generic.List<string> ();
		foreach (var match in FriendsController.Instance.Matches) {
			if (!match.IsMatchResultSeen // check if match was seen
				&& match.MatchData.PlayerCreated.PlayerId == GameState.Instance.Player.PlayerId // check if match is for current player
				&& match.MatchData.PlayerJoined.PlayerId != GameState.Instance.Player.PlayerId // check if match is for current player
				&& match.CurrentMatchStatus == MultiplayerMatch.MatchStatus.Finished // check if match is finished
				&& !playerIdList.Contains (match.MatchData.PlayerJoined.PlayerId) // check if another match already found from that player
				&& FriendsController.Instance.IsFacebookFriend(match.MatchData.PlayerJoined.FacebookUserId)) // only friends
			{
				return match;
			}
		}
		// Reached only when no friend's finished match qualified.
		foreach (var match in FriendsController.Instance.Matches) {
			if (!match.IsMatchResultSeen // check if match was seen
				&& match.MatchData.PlayerCreated.PlayerId == GameState.Instance.Player.PlayerId // check if match is for current player
				&& match.MatchData.PlayerJoined.PlayerId != GameState.Instance.Player.PlayerId // check if match is for current player
				&& match.CurrentMatchStatus == MultiplayerMatch.MatchStatus.Finished // check if match is finished
				&& !playerIdList.Contains (match.MatchData.PlayerJoined.PlayerId) // check if another match already found from that player
				&& !FriendsController.Instance.IsFacebookFriend(match.MatchData.PlayerJoined.FacebookUserId)) // only non friends
			{
				return match;
			}
		}
		return null;
	}
}
