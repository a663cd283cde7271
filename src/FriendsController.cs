/*
 * Keeps one scene-wide store of the player's Facebook friends, past opponents, multiplayer matches
 * and per-opponent win/loss tallies, and converts it to and from JSON. Matches come in from server
 * events and from saved JSON. Each one passes through AddMatch and AddToResult, which fold a
 * qualifying finished match into Results once and record its id in ProcessedMatchesForResults so
 * it is not counted again. Opponents met in matches are merged into Friends or Foes, with
 * duplicates found by player id or Facebook id. MatchDataPackage and MultiplayerMatch carry the
 * match payload and serialize to JSON text and UTF-8 bytes. Awake must run before any other call,
 * since it sets Instance and creates most of the lists.
 */
using UnityEngine;
using System.Collections.Generic;
using static PlayRoomScreen;
using System;

//Global class for holding FacebookFriends, Foes (players that you recently play against), Matches (still ongoing and to seen finished matches), Results (data for score table).
public class FriendsController : MonoBehaviour {

    /// <summary>
    /// Assigned in Awake, so it is null until the first instance has woken and then points to
    /// whichever instance woke last.
    /// </summary>
    public static FriendsController Instance; //static instance

    /// <summary>
    /// Created empty in Awake. ParseJSON and AddFriends add to it through AddPlayer, which skips
    /// any player already present by player id or Facebook id.
    /// </summary>
    public List<PlayerPackage> Friends;//List of your facebook friends that installed the game
    /// <summary>
    /// Grows through AddNewPlayer and ParseJSON. AddNewPlayer never appends the local player, a
    /// "-1" id or an empty id.
    /// </summary>
    public List<PlayerPackage> Foes;//List of players that you have played against
    [SerializeField]
    public List<MultiplayerMatch> Matches; //List of ongoing or completed but not seen matches
    [SerializeField]
    public List<ResultPackage> Results; //List used for the score table
    [SerializeField]
    public List<string> ProcessedMatchesForResults; //List of processed matches, so we can check if we have updated the results

    /// <summary>
    /// The same list object is handed to the coroutine started in SetCachedPlayerImages and
    /// returned by GetCachedPlayerImages. Callers therefore see whatever that coroutine has placed
    /// in it.
    /// </summary>
    private List<Sprite> cachedPlayerImages;

    #region UserData JSON Handling

    /// <summary>
    /// Builds the full saved state. Serializing is not read-only: AddToResult runs for every match
    /// first, so Results and ProcessedMatchesForResults can change during the call. Any match whose
    /// id is processed by then is left out of "completed_matches", because its outcome already
    /// lives in "results". For example, a finished and seen match created by the local player is
    /// counted here and then omitted from the output.
    /// </summary>
    public JSONObject GetJSON()
    {
        //Parse the fields of the class to JSONObject
        JSONObject jsonData = new JSONObject();

        #region Friends

        JSONObject friends = new JSONObject(JSONObject.Type.ARRAY);

        foreach (PlayerPackage p in Friends)
            friends.Add(p.GetJSON());

        jsonData.AddField("friends", friends);

        #endregion

        #region Foes

        JSONObject foes = new JSONObject(JSONObject.Type.ARRAY);

        foreach (PlayerPackage p in Foes)
            foes.Add(p.GetJSON());

        jsonData.AddField("foes", foes);

        #endregion

        #region Matches

        JSONObject matches = new JSONObject(JSONObject.Type.ARRAY);

        foreach (MultiplayerMatch m in Matches)
        {
            // This must come before the Contains check, so that a match which qualifies only now
            // is counted and then dropped from the saved list in the same pass.
            AddToResult(m);
            
            if(!ProcessedMatchesForResults.Contains(m.MatchId))
                matches.Add(m.GetJSON());
        }

        // Despite the key name, this array holds every match not yet folded into the results,
        // whatever its status.
        jsonData.AddField("completed_matches", matches);

        #endregion

        #region Results

        JSONObject results = new JSONObject(JSONObject.Type.ARRAY);

        foreach (ResultPackage r in Results)
            results.Add(r.GetJSON());

        jsonData.AddField("results", results);

        #endregion

        #region ProcessedMatchesForResults

        JSONObject processedMatchesForResults = new JSONObject(JSONObject.Type.ARRAY);

        foreach (string matchId in ProcessedMatchesForResults)
            processedMatchesForResults.Add(matchId);

        // The ids are stored as plain JSON strings, and ParseJSON reads them back through their
        // str value.
        jsonData.AddField("processed_matches_for_results", processedMatchesForResults);

        #endregion

        return jsonData; // return the jsondata
    }

    /// <summary>
    /// Restores state written by GetJSON. Friends and Foes are merged into the current lists
    /// through AddPlayer and are never cleared. Matches, Results and processed ids are replaced.
    /// Friends are parsed before Matches is cleared, so AddPlayer's Facebook-id lookup still sees
    /// the matches held before this call. A missing or non-array key leaves its list unchanged for
    /// Friends and Foes, and empty for the other three lists.
    /// </summary>
    public void ParseJSON(JSONObject jsonData)
    {
        // Parse the fields from JSONObject, to the local fields

        #region Friends

        JSONObject friends = jsonData.GetField("friends");
        if (friends != null && friends.IsArray)
        {
            foreach (JSONObject friend in friends.list)
            {
                PlayerPackage newPlayer = new PlayerPackage();
                newPlayer.ParseJSON(friend);

                //Do not add facebook friends if they are there

                AddPlayer(newPlayer, ref Friends);
            }
        }
        #endregion

        #region Foes

        JSONObject foes = jsonData.GetField("foes");
        if (foes != null && foes.IsArray)
        {
            foreach (JSONObject foe in foes.list)
            {
                PlayerPackage newPlayer = new PlayerPackage();
                newPlayer.ParseJSON(foe);

                AddPlayer(newPlayer, ref Foes);
            }
        }

        #endregion

        #region Matches

        // Matches is cleared before the array is read, so a saved state without
        // "completed_matches" leaves no matches at all.
        Matches.Clear();
        JSONObject matches = jsonData.GetField("completed_matches");
        if (matches != null && matches.IsArray)
        {
            foreach (JSONObject match in matches.list)
            {
                MultiplayerMatch newMatch = new MultiplayerMatch();
                newMatch.ParseJSON(match);
                
                Matches.Add(newMatch);

            }
        }
#endregion

        #region Results

        // Results is cleared the same way; a missing "results" key resets the score table to
        // empty.
        Results.Clear();
        JSONObject results = jsonData.GetField("results");
        if (results != null && results.IsArray)
        {
            foreach (JSONObject result in results.list)
            {
                ResultPackage newPackage = new ResultPackage();
                newPackage.ParseJSON(result);
                
                Results.Add(newPackage);

            }
        }

        #endregion

        #region ProcessedMatchesForResults

        // The processed ids must be loaded before the AddToResult replay below; otherwise matches
        // counted in an earlier session would be counted a second time.
        ProcessedMatchesForResults.Clear();
        JSONObject processedMatchesForResults = jsonData.GetField("processed_matches_for_results");

        if (processedMatchesForResults != null && processedMatchesForResults.IsArray)
        {
            foreach (JSONObject matchId in processedMatchesForResults.list)
            {
                ProcessedMatchesForResults.Add(matchId.str);

            }
        }

        #endregion

        // The replay skips ids that are already processed. It counts only those loaded matches
        // that now qualify, for example a finished, seen match whose creator is the local player.
        foreach (MultiplayerMatch item in Matches)
            AddToResult(item);

        #region  MergeMatchesAndResults
        // This makes every opponent in the score table appear in Friends or Foes. AddNewPlayer
        // skips the local player and ids that are "-1" or empty. An existing entry is refreshed
        // only when the incoming score is higher.
        foreach (ResultPackage item in Results)
            AddNewPlayer(item.OtherPlayer);

        #endregion
    }


    /// <summary>
    /// A lighter payload: only friends and foes, each in their GetSimpleJSON form, with no matches
    /// or results. ParseUserJson reads back only the golden shots count from a reply of this shape.
    /// </summary>
    public JSONObject GetUserJson()
    {
        //Parse the fields of the class to JSONObject
        JSONObject jsonData = new JSONObject();

        #region Friends

        JSONObject friends = new JSONObject(JSONObject.Type.ARRAY);

        foreach (PlayerPackage p in Friends)
            friends.Add(p.GetSimpleJSON());

        jsonData.AddField("friends", friends);

        #endregion

        #region Foes

        JSONObject foes = new JSONObject(JSONObject.Type.ARRAY);

        foreach (PlayerPackage p in Foes)
            foes.Add(p.GetSimpleJSON());

        jsonData.AddField("foes", foes);

        #endregion

        return jsonData; // return the jsondata
    }

    /// <summary>
    /// Only updates players that are already listed and never adds new ones. A missing or non-array
    /// key leaves that list untouched.
    /// </summary>
    public void ParseUserJson(JSONObject jsonData)
    {

        #region Friends

        JSONObject friends = jsonData.GetField("friends");
        if (friends != null && friends.IsArray)
        {
            SetGoldenShotsValueForUserList(ref Friends, friends);
        }

        #endregion

        #region Foes

        JSONObject foes = jsonData.GetField("foes");
        if (foes != null && foes.IsArray)
        {
            SetGoldenShotsValueForUserList(ref Foes, foes);
        }

        #endregion

    }

    /// <summary>
    /// The lookup is a substring test on PlayerId. An entry id of "123" therefore finds a stored id
    /// of "facebook_123", and only the first hit in list order is updated.
    /// </summary>
    private void SetGoldenShotsValueForUserList(ref List<PlayerPackage> userList, JSONObject json)
    {
        foreach (JSONObject entry in json.list)
        {
            JSONObject entryPlayerId = entry.GetField("player_id");
            int index = userList.FindIndex(entryInFriendsList => entryInFriendsList.PlayerId.Contains(entryPlayerId.str));

            if (index != -1)
            {
                PlayerPackage playerInList = userList[index];
                // The JSON number is cast to int, so a value such as 4.0 becomes 4.
                playerInList.GoldenShotsCount = (int)entry.GetField("golden_shots").n;
                userList[index] = playerInList;
            }
        }
    }

    #endregion

    #region Match operations

    /// <summary>
    /// Set and process a match as finished. (So we can update the result)
    /// </summary>
    /// <param name="match">finished match</param>
    public void MarkMatchAsFinished(MultiplayerMatch match)
    {
        // When the id is new, AddMatch appends the argument and evaluates it once with its current
        // status. The loop then marks the stored instance as finished. That instance is a
        // different object from the argument when the id was already known.
        AddMatch(match, ref Matches);

        for(int i = 0; i < Matches.Count; i++)
        {
            if(Matches[i].MatchId == match.MatchId)
            {
                Matches[i].CurrentMatchStatus = MultiplayerMatch.MatchStatus.Finished;
                // This counts only if AddToResult's rules hold: on the creator side the result
                // must also be seen, while on the joiner side being finished is enough.
                AddToResult(Matches[i]);
                break;
            }
        }
    }

    /// <summary>
    /// Mark all match as result seen
    /// </summary>
    public void MarkAllMatchesAsResultSeen()
    {
        // For every finished match, game score is awarded only while the result is still unseen.
        // The match is then marked seen, so a later call awards nothing more for it.
        for (int i = 0; i < Matches.Count; i++)
        {
            if (Matches[i].CurrentMatchStatus == MultiplayerMatch.MatchStatus.Finished)
            {
                if (!Matches[i].IsMatchResultSeen)
                {
                    CheckMatchForGameScore(Matches[i]);
                }

                Matches[i].IsMatchResultSeen = true;
                // The seen flag is set before this call, so a finished match created by the local
                // player qualifies for the score table here.
                AddToResult(Matches[i]);
            }
        }
    }

    /// <summary>
    /// Decides the outcome from the creator's side. Zero creator tries is a loss, zero joiner tries
    /// is a win, and otherwise fewer tries wins. For example, creator 3 tries against joiner 5
    /// gives Win. Only the creator, when that is the local player, receives points.
    /// </summary>
    private void CheckMatchForGameScore(MultiplayerMatch match)
    {
        WinLossState matchState = WinLossState.Win;

        if(match.MatchData.PlayerCreatedTries.Count == 0)
        {
            matchState = WinLossState.Loss;
        }
        else if(match.MatchData.PlayerJoinedTries.Count == 0)
        {
            matchState = WinLossState.Win;
        }
        else if(match.MatchData.PlayerCreatedTries.Count < match.MatchData.PlayerJoinedTries.Count)
        {
            matchState = WinLossState.Win;
        }
        else
        {
            matchState = WinLossState.Loss;
        }

        // The equal-count rule runs after the chain and overrides it, even when both sides have
        // zero tries. For example, with 2 tries each and times 10 against 12, the creator wins. If
        // the times are equal, it is a loss.
        if (match.MatchData.PlayerCreatedTries.Count == match.MatchData.PlayerJoinedTries.Count)
        {
            matchState = match.MatchData.PlayerCreatedTime < match.MatchData.PlayerJoinedTime ? WinLossState.Win : WinLossState.Loss;
        }

        // Points go only to the local player as creator; a joiner never receives game score from
        // this method.
        if (match.MatchData.PlayerCreated.PlayerId == GameState.Instance.Player.PlayerId)
        {
            if (matchState == WinLossState.Win)
            {
                // Any difficulty value other than these three awards nothing.
                switch (match.CurrentDifficultLevel)
                {
                    case LevelController.LevelDifficulty.Easy:
                        GameState.Instance.Player.AddGameScorePoints(GameController.GameScoreType.WonLevelEasy);
                        break;

                    case LevelController.LevelDifficulty.Medium:
                        GameState.Instance.Player.AddGameScorePoints(GameController.GameScoreType.WonLevelMiddle);
                        break;

                    case LevelController.LevelDifficulty.Hard:
                        GameState.Instance.Player.AddGameScorePoints(GameController.GameScoreType.WonLevelHard);
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Mark the match as seen
    /// </summary>
    /// <param name="match"></param>
    public void MarkMatchResultAsSeen(MultiplayerMatch match)
    {
        // Same lookup as MarkMatchAsFinished, but it only sets the seen flag and never changes the
        // status or awards game score.
        AddMatch(match, ref Matches);

        for (int i = 0; i < Matches.Count; i++)
        {
            if (Matches[i].MatchId == match.MatchId)
            {
                Matches[i].IsMatchResultSeen = true;
                AddToResult(Matches[i]);
                break;
            }
        }
    }

    /// <summary>
    /// Awards score before setting the seen flag. A second call for the same match finds it already
    /// seen and gives no further points.
    /// </summary>
    public void MarkMatchResultAsSeenAndGivePoints(MultiplayerMatch match)
    {
        AddMatch(match, ref Matches);

        for (int i = 0; i < Matches.Count; i++)
        {
            if (Matches[i].MatchId == match.MatchId)
            {
                if (!Matches[i].IsMatchResultSeen)
                {
                    CheckMatchForGameScore(Matches[i]);
                }

                Matches[i].IsMatchResultSeen = true;
                AddToResult(Matches[i]);
                break;
            }
        }
    }

    #endregion

    #region Public methods

    /// <summary>
    /// Add a player to the Foes (Player you have play against)
    /// </summary>
    /// <param name="newPlayer">new player to add</param>
    public void AddNewPlayer(PlayerPackage newPlayer)
    {
        //Dont add the player if its the current player or if it is the opponent of the last played game (PlayerId == -1) or if we do not have a PlayerId
        if (newPlayer.PlayerId == GameState.Instance.Player.PlayerId ||
            newPlayer.PlayerId == "-1" ||
            string.IsNullOrEmpty(newPlayer.PlayerId))
            return;

        //See if newPlayer already exists, then dont add
        bool isNew = true;

        // Friends are checked first. A hit by player id, or by a Facebook id other than "-1", ends
        // the search. The stored entry is overwritten only when the incoming score is strictly
        // higher: a stored 100 with an incoming 150 copies every field, while an incoming 80
        // changes nothing but still counts as found.
        for (int i = 0; i < Friends.Count; i++)
        {
            if (newPlayer.PlayerId == Friends[i].PlayerId || (newPlayer.FacebookUserId == Friends[i].FacebookUserId && !newPlayer.FacebookUserId.Equals("-1")))
            {
                if (Friends[i].PlayerScore < newPlayer.PlayerScore)
                {
                    Friends[i].PlayerId = newPlayer.PlayerId;
                    Friends[i].PlayerScore = newPlayer.PlayerScore;
                    Friends[i].FacebookUserId = newPlayer.FacebookUserId;
                    Friends[i].PlayerName = newPlayer.PlayerName;
                    Friends[i].PlayerAvatarUrl = newPlayer.PlayerAvatarUrl;
                }

                isNew = false;
                break;
            }
        }

        // This loop runs even after a hit in Friends, so a player listed in both lists has both
        // entries refreshed. Foes are matched by player id only, and their PlayerId is never
        // replaced here.
        for (int i = 0; i < Foes.Count; i++)
        {
            if (newPlayer.PlayerId == Foes[i].PlayerId)
            {
                if (Foes[i].PlayerScore < newPlayer.PlayerScore)
                {
                    Foes[i].PlayerScore = newPlayer.PlayerScore;
                    Foes[i].FacebookUserId = newPlayer.FacebookUserId;
                    Foes[i].PlayerName = newPlayer.PlayerName;
                    Foes[i].PlayerAvatarUrl = newPlayer.PlayerAvatarUrl;
                }

                isNew = false;
                break;
            }
        }

        // A player found in neither list is appended to Foes only, never to Friends.
        if (isNew && newPlayer.PlayerId != GameState.Instance.Player.PlayerId)
            Foes.Add(newPlayer);

    }

    /// <summary>
    /// Adds to the caller's counters instead of resetting them, so the caller must pass zeroes to
    /// get totals. Every matching entry is summed. For example, two entries for the same person,
    /// one with 2 wins and 1 loss and one with 1 win, give 3 wins and 1 loss.
    /// </summary>
    public void GetScore(ref int wonAgainstOtherPlayer, ref int lossAgainstOtherPlayer, PlayerPackage otherPlayer)
    {
        for (int i = 0; i < Results.Count; i++)
        {
            if (Results[i].OtherPlayer.PlayerId == otherPlayer.PlayerId || (Results[i].OtherPlayer.FacebookUserId == otherPlayer.FacebookUserId && otherPlayer.FacebookUserId != "-1" ))
            {
                wonAgainstOtherPlayer += Results[i].WonAgainstOtherPlayer;
                lossAgainstOtherPlayer += Results[i].LossAgainstOtherPlayer;
            }

        }
    }



    /// <summary>
    /// Add friends returned from facebook to our currently registered FacebookFriends
    /// </summary>
    /// <param name="friendsList">All your facebook friends returned from facebook</param>
    public bool AddFriends(List<FB_UserInfo> friendsList)
    {

        // Returns true when at least one friend was newly added.
        bool wasNewAdded = false;

        // The flag is stored in PlayerPrefs as an int, 0 or 1, and read as a bool.
        bool pushWasSend = Convert.ToBoolean(PlayerPrefs.GetInt("SendFriendRegisterPush", 0));

        // A null list returns before the flag below is written, so the flag stays unset.
        if (friendsList == null)
            return false;

        foreach (FB_UserInfo userInfo in friendsList)
        {
            if (userInfo != null)
            {
                if (!pushWasSend && SPFacebook.Instance.userInfo != null && !String.IsNullOrEmpty(SPFacebook.Instance.userInfo.FirstName))
                {
                    string locMessage = I2.Loc.ScriptLocalization.Get("Push.Register.Description");
                    locMessage = locMessage.Replace("[me]", WWW.UnEscapeURL(SPFacebook.Instance.userInfo.FirstName));
                }

                // Friends start with a provisional id of "facebook_" plus their Facebook id.
                // AddPlayer may swap it for a real player id taken from a known match.
                if (AddPlayer(new PlayerPackage(userInfo.GetProfileUrl(FB_ProfileImageSize.normal), "facebook_" + userInfo.Id, userInfo.FirstName, userInfo.Id, false, 0, 0), ref Friends))
                    wasNewAdded = true;
            }
        }

        // Written after the loop even when the list is empty, so the flag is set after the first
        // non-null call.
        PlayerPrefs.SetInt("SendFriendRegisterPush", 1);

        return wasNewAdded;


    }

    /// <summary>
    /// Change the OldPlayerId to newPlayerId in  all lists Foes, Friends, MatchesData
    /// </summary>
    /// <param name="oldPlayerId">old player id</param>
    /// <param name="newPlayerId">new player id</param>
    public void UpdatePlayerId(string oldPlayerId, string newPlayerId)
    {
        // Every occurrence is renamed, not just the first, in Foes, Friends and both sides of
        // every match. Results and the processed ids are not changed.
        for (int i = 0; i < Foes.Count; i++)
        {
            if (Foes[i].PlayerId == oldPlayerId)
            {
                Foes[i].PlayerId = newPlayerId;
            }
        }

        for (int i = 0; i < Friends.Count; i++)
        {
            if (Friends[i].PlayerId == oldPlayerId)
            {
                Friends[i].PlayerId = newPlayerId;
            }
        }

        for (int i = 0; i < Matches.Count; i++)
        {
            if (Matches[i].MatchData.PlayerJoined.PlayerId == oldPlayerId)
            {
                Matches[i].MatchData.PlayerJoined.PlayerId = newPlayerId;
            }

            if (Matches[i].MatchData.PlayerCreated.PlayerId == oldPlayerId)
            {
                Matches[i].MatchData.PlayerCreated.PlayerId = newPlayerId;
            }
        }
    }

    /// <summary>
    /// If player is one of your facebook friends
    /// </summary>
    /// <param name="facebookID">FacebookID of the player</param>
    /// <returns></returns>
    public bool IsFacebookFriend(string facebookID)
    {
        // "-1" marks a player without a Facebook account, so it never counts as a friend, even if
        // some entry stores "-1".
        if (facebookID.Equals("-1"))
            return false;

        foreach (PlayerPackage p in Friends)
        {
            if (p.FacebookUserId.Equals(facebookID))
                return true;
        }

        return false;
    }

    /// <summary>
    /// Friends are searched before Foes, and the search stops at the first hit. A player listed in
    /// both is flagged only in Friends. The flags are cleared each time a match list arrives.
    /// </summary>
    public void MarkPlayerAsChallenged(string playerID)
    {
        foreach (PlayerPackage p in Friends)
        {
            if (p.PlayerId.Equals(playerID))
            {
                p.IsChallengedInSession = true;
                return;
            }
        }

        foreach (PlayerPackage p in Foes)
        {
            if (p.PlayerId.Equals(playerID))
            {
                p.IsChallengedInSession = true;
                return;
            }
        }
    }

    /// <summary>
    /// Friends take priority over Foes. The return value is -1 when the player is in neither list.
    /// </summary>
    public long GetLastGameScoreForOtherPlayer(string playerID)
    {
        foreach (PlayerPackage p in Friends)
        {
            if (p.PlayerId.Equals(playerID))
            {
                return p.PlayerScore;
            }
        }

        foreach (PlayerPackage p in Foes)
        {
            if (p.PlayerId.Equals(playerID))
            {
                return p.PlayerScore;
            }
        }

        return -1;
    }

    /// <summary>
    /// Returns the live list, not a copy of it.
    /// </summary>
    public List<Sprite> GetCachedPlayerImages()
    {
        return cachedPlayerImages;
    }
    #endregion

    #region Unity

    /// <summary>
    /// The four lists are created fresh here, replacing any serialized contents.
    /// ProcessedMatchesForResults is left as serialized.
    /// </summary>
    private void Awake()
    {
        Instance = this;
        Friends = new List<PlayerPackage>();
        Foes = new List<PlayerPackage>();
        Results = new List<ResultPackage>();
        Matches = new List<MultiplayerMatch>();

        // StartCoroutine needs an active GameObject, so the images only start loading if this
        // object is active when it wakes.
        SetCachedPlayerImages();
    }

    /// <summary>
    /// Each handler subscribed here is removed again in OnDisable, so a disabled controller
    /// receives no server or round events.
    /// </summary>
    private void OnEnable()
    {
        ServerCommunicationController.OnPlayerNotFound += HandleOnPlayerNotFound;
        ServerCommunicationController.OnMatchListReceived += HandleOnMatchListReceived;
        GameController.OnRoundFinished += HandleOnRoundFinished;
    }

    private void OnDisable()
    {
        ServerCommunicationController.OnPlayerNotFound -= HandleOnPlayerNotFound;
        ServerCommunicationController.OnMatchListReceived -= HandleOnMatchListReceived;
        GameController.OnRoundFinished -= HandleOnRoundFinished;
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Wipes all state in memory and at once stores the empty result in the PlayerPrefs "friends"
    /// key, so the next ParseJSON of that key restores nothing.
    /// </summary>
    void HandleOnPlayerNotFound()
    {
        Friends.Clear();
        Foes.Clear();
        Matches.Clear();
        Results.Clear();
        ProcessedMatchesForResults.Clear();

        PlayerPrefs.SetString("friends", GetJSON().ToString());
        PlayerPrefs.Save();
        

    }

    /// <summary>
    /// Acts only when the local player is not the creator, which makes the local player the joiner.
    /// The creator is recorded as an opponent and the match is marked finished. For a joiner,
    /// AddToResult needs no seen flag, so the result is counted immediately.
    /// </summary>
    void HandleOnRoundFinished(MultiplayerMatch match, bool perfect)
    {
        if (match.MatchData.PlayerCreated.PlayerId != GameState.Instance.Player.PlayerId)
        {
            AddNewPlayer(match.MatchData.PlayerCreated);
            AddMatch(match, ref Matches);
            MarkMatchAsFinished(match);
        }
    }

    /// <summary>
    /// For each incoming match, both players are merged into Friends or Foes. For a known id, only
    /// the status and match data are replaced; the seen flag and other fields stay. A new id is
    /// added only if it was never processed, so matches that GetJSON dropped after counting do not
    /// return. A known match that changes here is counted on a later AddToResult call.
    /// </summary>
    void HandleOnMatchListReceived(List<MultiplayerMatch> newMatches)
    {
        // Cleared at the start of every list, so a player stays flagged as challenged only until
        // the next match list arrives.
        ResetMarkPlayerAsChallenged();
        for (int i = 0; i < newMatches.Count; i++)
        {
            AddNewPlayer(newMatches[i].MatchData.PlayerJoined);
            AddNewPlayer(newMatches[i].MatchData.PlayerCreated);

            bool isNewMatch = true;

            for (int j = 0; j < Matches.Count; j++)
            {
                if (newMatches[i].MatchId == Matches[j].MatchId)
                {
                    Matches[j].CurrentMatchStatus = newMatches[i].CurrentMatchStatus;
                    Matches[j].MatchData = newMatches[i].MatchData;
                    isNewMatch = false;
                    break;
                }
            }

            if(isNewMatch && !ProcessedMatchesForResults.Contains(newMatches[i].MatchId))
            {
                Matches.Add(newMatches[i]);
                AddToResult(newMatches[i]);
            }
        }

        // Sent once per received list, after every match in it has been merged.
        ServerCommunicationController.Instance.LoadPerfectShotsForUser();
    }

    void ResetMarkPlayerAsChallenged()
    {
        foreach (PlayerPackage p in Friends)
        {
            p.IsChallengedInSession = false;
        }

        foreach (PlayerPackage p in Foes)
        {
            p.IsChallengedInSession = false;
        }
    }

    /// <summary>
    /// The list is created before the coroutine starts, so GetCachedPlayerImages never returns null
    /// after Awake.
    /// </summary>
    private void SetCachedPlayerImages()
    {
        cachedPlayerImages = new List<Sprite>();
        StartCoroutine(Helpers.GetCachedSprites(cachedPlayerImages));
    }

    /// <summary>
    /// If match is finished add result for otherPlayer to result package.
    /// </summary>
    /// <param name="match"></param>
    private void AddToResult(MultiplayerMatch match)
    {
        if (match.MatchId == "5634ea62534b7642008b470b")
        {
            Debug.Log("asdsad");
        }

        // This early return is what guarantees a match affects Results at most once.
        if (ProcessedMatchesForResults.Contains(match.MatchId))
            return;

        // If current player created the match -> update the results
        if (match.CurrentMatchStatus == MultiplayerMatch.MatchStatus.Finished && match.MatchData.PlayerCreated.PlayerId == GameState.Instance.Player.PlayerId && match.IsMatchResultSeen)
        {
            // The creator side needs the match finished, the local player as creator, and the
            // result seen. The outcome rules are: zero joiner tries is a win; otherwise zero
            // creator tries is a loss; otherwise fewer tries wins. For example, creator 4 tries
            // against joiner 6 adds one win.
            bool isNewResult = false;

            for (int i = 0; i < Results.Count; i++)
            {
                // The opponent's entry is found by player id or by a Facebook id other than "-1",
                // and only the first matching entry is updated.
                if (Results[i].OtherPlayer.PlayerId == match.MatchData.PlayerJoined.PlayerId
                    || (Results[i].OtherPlayer.FacebookUserId == match.MatchData.PlayerJoined.FacebookUserId && match.MatchData.PlayerJoined.FacebookUserId != "-1"))
                {
                    //If other player has 0 tries -> You won
                    if(match.MatchData.PlayerJoinedTries.Count == 0)
                    {
                        Results[i].WonAgainstOtherPlayer += 1;
                    }
                    //If you have 0 tries -> you lost
                    else if(match.MatchData.PlayerCreatedTries.Count == 0)
                    {
                        Results[i].LossAgainstOtherPlayer += 1;
                    }
                    //if the other player has more tries than you -> you won
                    else if(match.MatchData.PlayerJoinedTries.Count > match.MatchData.PlayerCreatedTries.Count)
                    {
                        Results[i].WonAgainstOtherPlayer += 1;
                    }
                    //if the you have more tries that you -> you lost
                    else if (match.MatchData.PlayerJoinedTries.Count < match.MatchData.PlayerCreatedTries.Count)
                    {
                        Results[i].LossAgainstOtherPlayer += 1;
                    }
                    else if (match.MatchData.PlayerJoinedTime < match.MatchData.PlayerCreatedTime)
                    {
                        Results[i].LossAgainstOtherPlayer += 1;
                    }
                    else
                    {
                        // The counts are equal and the joiner's time is not lower, so the creator
                        // wins, including when the times are equal. With both sides at zero tries,
                        // the joiner-zero branch above decides first, giving a win.
                        Results[i].WonAgainstOtherPlayer += 1;
                    }

                    // True here means an existing entry took the result, so no new entry is made
                    // below.
                    isNewResult = true;

                    // Recording the id ends processing for this match; later calls return at the
                    // Contains check.
                    ProcessedMatchesForResults.Add(match.MatchId);

                    break;
                }
            }

            if (!isNewResult)
            {
                // A new opponent entry starts at 0 and 0, and exactly one of the branches below
                // adds 1 to it.
                ResultPackage newResult = new ResultPackage(match.MatchData.PlayerJoined, 0, 0);

                if (match.MatchData.PlayerJoinedTries.Count == 0)
                {
                    newResult.WonAgainstOtherPlayer++;
                }
                else if (match.MatchData.PlayerCreatedTries.Count == 0)
                {
                    newResult.LossAgainstOtherPlayer++;
                }
                else if (match.MatchData.PlayerJoinedTries.Count > match.MatchData.PlayerCreatedTries.Count)
                {
                    newResult.WonAgainstOtherPlayer++;
                }
                else if (match.MatchData.PlayerJoinedTries.Count < match.MatchData.PlayerCreatedTries.Count)
                {
                    newResult.LossAgainstOtherPlayer++;
                }
                else if (match.MatchData.PlayerJoinedTime < match.MatchData.PlayerCreatedTime)
                {
                    newResult.LossAgainstOtherPlayer++;
                }
                else
                {
                    newResult.WonAgainstOtherPlayer++;
                }


                Results.Add(newResult);

                ProcessedMatchesForResults.Add(match.MatchId);

            }
        }

        // If current player joined the match -> update the results
        if (match.CurrentMatchStatus == MultiplayerMatch.MatchStatus.Finished && match.MatchData.PlayerJoined.PlayerId == GameState.Instance.Player.PlayerId)
        {

            // The joiner side needs only a finished match with the local player as joiner; no seen
            // flag is required. The rules mirror the creator side from the joiner's view. Creator
            // with zero tries is checked first, so when both sides have zero tries the joiner
            // records a win as well.
            bool isNewResult = false;

            for (int i = 0; i < Results.Count; i++)
            {
                // As on the creator side, the creator is matched by player id or by a Facebook id
                // other than "-1".
                if (Results[i].OtherPlayer.PlayerId == match.MatchData.PlayerCreated.PlayerId ||
                    (Results[i].OtherPlayer.FacebookUserId == match.MatchData.PlayerCreated.FacebookUserId && match.MatchData.PlayerCreated.FacebookUserId != "-1"))
                {

                    //If other player has 0 tries -> You won
                    if (match.MatchData.PlayerCreatedTries.Count == 0)
                    {
                        Results[i].WonAgainstOtherPlayer += 1;
                    }
                    //If you have 0 tries -> you lost
                    else if (match.MatchData.PlayerJoinedTries.Count == 0)
                    {
                        Results[i].LossAgainstOtherPlayer += 1;
                    }
                    //if you have more tries than the other player -> you lost
                    else if (match.MatchData.PlayerJoinedTries.Count > match.MatchData.PlayerCreatedTries.Count)
                    {
                        Results[i].LossAgainstOtherPlayer += 1;
                    }
                    //if the other player has more tries than you -> you won
                    else if (match.MatchData.PlayerJoinedTries.Count < match.MatchData.PlayerCreatedTries.Count)
                    {
                        Results[i].WonAgainstOtherPlayer += 1;
                    }
                    else if (match.MatchData.PlayerCreatedTime < match.MatchData.PlayerJoinedTime)
                    {
                        // The counts are equal and the creator was faster, so the joiner loses.
                        // Equal times fall to the else branch and count as a win.
                        Results[i].LossAgainstOtherPlayer += 1;
                    }
                    else
                    {
                        Results[i].WonAgainstOtherPlayer += 1;
                    }

                    isNewResult = true;

                    ProcessedMatchesForResults.Add(match.MatchId);
                    break;
                }
            }

            if (!isNewResult)
            {
                // A new entry for the creator starts at 0 and 0 and receives one increment.
                ResultPackage newResult = new ResultPackage(match.MatchData.PlayerCreated, 0, 0);

                if (match.MatchData.PlayerCreatedTries.Count == 0)
                {
                    newResult.WonAgainstOtherPlayer++;
                }
                else if (match.MatchData.PlayerJoinedTries.Count == 0)
                {
                    newResult.LossAgainstOtherPlayer++;
                }
                else if (match.MatchData.PlayerJoinedTries.Count > match.MatchData.PlayerCreatedTries.Count)
                {
                    newResult.LossAgainstOtherPlayer++;
                }
                else if (match.MatchData.PlayerJoinedTries.Count < match.MatchData.PlayerCreatedTries.Count)
                {
                    newResult.WonAgainstOtherPlayer++;
                }
                else if (match.MatchData.PlayerCreatedTime < match.MatchData.PlayerJoinedTime)
                {
                    newResult.LossAgainstOtherPlayer++;
                }
                else
                {
                    newResult.WonAgainstOtherPlayer++;
                }

                Results.Add(newResult);

                ProcessedMatchesForResults.Add(match.MatchId);
            }

        }
    }

    /// <summary>
    /// Add player to the player list, if not already there
    /// </summary>
    /// <param name="newPlayer">the player that will be added, if not already in the list</param>
    /// <param name="players">the list</param>
    /// <returns></returns>
    private bool AddPlayer(PlayerPackage newPlayer, ref List<PlayerPackage> players)
    {
        // Only provisional ids containing "facebook", such as those built in AddFriends, are
        // resolved. The first match with the same Facebook id supplies the real id, joined side
        // checked before created side. For example, "facebook_42" with Facebook id 42 takes the id
        // of a match player whose Facebook id is 42. The passed-in package is changed even if it
        // is not added.
        if (newPlayer.PlayerId.Contains("facebook"))
        {
            for (int i = 0; i < Matches.Count; i++)
            {
                if (newPlayer.FacebookUserId == Matches[i].MatchData.PlayerJoined.FacebookUserId)
                {
                    newPlayer.PlayerId = Matches[i].MatchData.PlayerJoined.PlayerId;

                    break;
                }

                if (newPlayer.FacebookUserId == Matches[i].MatchData.PlayerCreated.FacebookUserId)
                {
                    newPlayer.PlayerId = Matches[i].MatchData.PlayerCreated.PlayerId;

                    break;
                }
            }
        }

        bool isNewPlayer = true;

        // Duplicate check by player id, or by Facebook id unless the new player's Facebook id is
        // "-1".
        for (int i = 0; i < players.Count; i++)
        {
            // Duplicates are found by player id or Facebook id; "-1", a player without a Facebook
            // account, matches no one by Facebook id.
            if (players[i].PlayerId == newPlayer.PlayerId || (newPlayer.FacebookUserId != "-1" && players[i].FacebookUserId == newPlayer.FacebookUserId))
            {
                isNewPlayer = false;
                break;
            }
        }

        if (isNewPlayer)
            players.Add(newPlayer);

        // True only when the player was appended.
        return isNewPlayer;
    }


    /// <summary>
    /// Add the match to the list of matches, if not already in the list
    /// </summary>
    /// <param name="newMatch">the match that will be added, if not already in the list</param>
    /// <param name="matches">the list</param>
    /// <returns></returns>
    private bool AddMatch(MultiplayerMatch newMatch, ref List<MultiplayerMatch> matches)
    {
        // "-1" is the id Reset gives a match, so an unset or empty id is never stored.
        if (newMatch.MatchId == "-1" || string.IsNullOrEmpty(newMatch.MatchId))
            return false;

        bool isNewMatch = true;

        for (int i = 0; i < matches.Count; i++)
        {
            if (matches[i].MatchId == newMatch.MatchId)
            {
                isNewMatch = false;
                break;
            }
        }

        // A known id is left exactly as stored; callers update existing matches themselves. A new
        // match is evaluated for results at once.
        if (isNewMatch)
        {
            matches.Add(newMatch);
            AddToResult(newMatch);

        }


        return isNewMatch;
    }

    #endregion

}


/// <summary>
/// Data package describing the result of a match sent between client and server
/// </summary>
[System.Serializable]
public class MatchDataPackage {

    /// <summary>
    /// Reset fills both sides with new, empty packages, so ParseJSON can fill them in place.
    /// </summary>
    public PlayerPackage PlayerCreated; // Player that created the match?
    public PlayerPackage PlayerJoined; // Player that joined the match?
    /// <summary>
    /// Only the counts of these lists decide the winner in FriendsController, and fewer tries wins.
    /// </summary>
    public List<TryPackage> PlayerCreatedTries;
    public List<TryPackage> PlayerJoinedTries;
    /// <summary>
    /// Reset sets both times to -1. They are compared only when the try counts are equal, and the
    /// lower time wins.
    /// </summary>
    public float PlayerCreatedTime;
    public float PlayerJoinedTime;


    #region Constructors

    /// <summary>
    /// Calling Reset means every field is non-null after default construction.
    /// </summary>
    public MatchDataPackage()
    {
        Reset();
    }

    /// <summary>
    /// Stores the arguments as given without calling Reset, so any null argument stays null.
    /// </summary>
    public MatchDataPackage(PlayerPackage playerCreated, PlayerPackage playerJoined, List<TryPackage> playerCreatedTries, List<TryPackage> playerJoinedTries, float playerCreatedTime, float playerJoinedTime)
    {
        this.PlayerCreated = playerCreated;
        this.PlayerJoined = playerJoined;
        this.PlayerCreatedTries = playerCreatedTries;
        this.PlayerJoinedTries = playerJoinedTries;
        this.PlayerCreatedTime = playerCreatedTime;
        this.PlayerJoinedTime = playerJoinedTime;
    }

    /// <summary>
    /// The joined side keeps Reset's values: an empty package, no tries and a time of -1.
    /// </summary>
    public MatchDataPackage(PlayerPackage playerCreated, List<TryPackage> playerCreatedTries, float playerCreatedTime)
    {
        Reset();
        PlayerCreated = playerCreated;
        PlayerCreatedTries = playerCreatedTries;
        PlayerCreatedTime = playerCreatedTime;
    }


    #endregion

    /// <summary>
    /// Get a JSONObject with the data from the match
    /// </summary>
    /// <returns></returns>
    public JSONObject GetJSON()
    {
        //Parse the fields of the class to JSONObject
        JSONObject jsonData = new JSONObject();

        #region PlayerCreated

        // Each side is written as an object with "player_data", "tries" and "time", under
        // "player_created" or "player_joined".
        JSONObject playerCreated = new JSONObject();
        playerCreated.AddField("player_data", PlayerCreated.GetJSON());
        JSONObject triesCreated = new JSONObject(JSONObject.Type.ARRAY);

        foreach (TryPackage tryPackage in PlayerCreatedTries)
        {
            triesCreated.Add(tryPackage.GetJSON());
        }

        playerCreated.AddField("tries", triesCreated);
        playerCreated.AddField("time", PlayerCreatedTime);
        jsonData.AddField("player_created", playerCreated);

        #endregion

        #region PlayerJoined

        JSONObject playerJoined = new JSONObject();
        playerJoined.AddField("player_data", PlayerJoined.GetJSON());
        JSONObject triesJoined = new JSONObject(JSONObject.Type.ARRAY);

        foreach (TryPackage tryPackage in PlayerJoinedTries)
        {
            triesJoined.Add(tryPackage.GetJSON());
        }

        playerJoined.AddField("tries", triesJoined);
        playerJoined.AddField("time", PlayerJoinedTime);
        jsonData.AddField("player_joined", playerJoined);

        #endregion

        return jsonData; // return the jsondata
    }

    /// <summary>
    /// Fills the existing objects in place, and missing keys keep their current values. Tries are
    /// appended, not replaced: parsing the same 3 tries twice without a Reset leaves 6.
    /// DeserializeJSON calls Reset first for this reason.
    /// </summary>
    public void ParseJSON(JSONObject jsonData)
    {

        JSONObject playerCreated = jsonData.GetField("player_created");
        if (playerCreated != null)
        {
            JSONObject playerDataCreated = playerCreated.GetField("player_data");
            if (playerDataCreated != null)
            {
                PlayerCreated.ParseJSON(playerDataCreated);
            }

            // -----------
            JSONObject triesCreated = playerCreated.GetField("tries");
            if (triesCreated != null && triesCreated.IsArray)
            {
                foreach (JSONObject entry in triesCreated.list)
                {
                    TryPackage newTryPackage = new TryPackage();
                    newTryPackage.ParseJSON(entry);
                    PlayerCreatedTries.Add(newTryPackage);
                }
            }
            // -----------

            playerCreated.GetField(ref this.PlayerCreatedTime, "time");
        }

        JSONObject playerJoined = jsonData.GetField("player_joined");
        if (playerJoined != null)
        {
            JSONObject playerDataJoined = playerJoined.GetField("player_data");
            if (playerDataJoined != null)
            {
                PlayerJoined.ParseJSON(playerDataJoined);
            }

            // -----------
            JSONObject triesJoined = playerJoined.GetField("tries");
            if (triesJoined != null && triesJoined.IsArray)
            {
                foreach (JSONObject entry in triesJoined.list)
                {
                    TryPackage newTryPackage = new TryPackage();
                    newTryPackage.ParseJSON(entry);
                    PlayerJoinedTries.Add(newTryPackage);
                }
            }
            // -----------

            playerJoined.GetField(ref this.PlayerJoinedTime, "time");
        }
    }

    #region Serialization

    /// <summary>
    /// Serialize match data to byte array
    /// </summary>
    /// <returns>Resulting byte array</returns>
    public byte[] SerializeJSON()
    {
        // Gives the UTF-8 bytes of the JSON text; DeserializeJSON turns them back into the object.
        return System.Text.Encoding.UTF8.GetBytes(GetJSON().ToString());
    }

    /// <summary>
    /// Deserialize match data from byte array
    /// </summary>
    /// <param name="data">Serialized mathc data</param>
    /// <returns>The match itself</returns>
    public MatchDataPackage DeserializeJSON(byte[] data)
    {
        // Reset comes first so tries are appended to empty lists and any missing key keeps its
        // default.
        Reset();

        JSONObject matchData = new JSONObject(System.Text.Encoding.UTF8.GetString(data), false);
        if (matchData == null) return null;

        // This instance is filled in place and then returned.
        ParseJSON(matchData);

        return this;
    }

    /// <summary>
    /// Get the string representation of the match
    /// </summary>
    /// <returns>Resulting string</returns>
    public override string ToString()
    {
        // Encodes to bytes and decodes them straight back, so the result equals the JSON text.
        return System.Text.Encoding.UTF8.GetString(SerializeJSON());
    }

    #endregion

    #region Private methods

    /// <summary>
    /// A time of -1 marks a side that has not played yet.
    /// </summary>
    private void Reset()
    {
        PlayerCreated = new PlayerPackage();
        PlayerJoined = new PlayerPackage();
        PlayerCreatedTries = new List<TryPackage>();
        PlayerJoinedTries = new List<TryPackage>();
        PlayerCreatedTime = -1f;
        PlayerJoinedTime = -1f;
    }

    #endregion
}

/// <summary>
/// Data package describing a match sent between client and server
/// </summary>
[System.Serializable]
public class MultiplayerMatch
{
    #region Types

    /// <summary>
    /// Possible statuses of a match
    /// </summary>
    public enum MatchStatus
    {
        /// <summary>
        /// These are stored as the ints 0, 1 and 2 in JSON. Only Finished affects results or game
        /// score.
        /// </summary>
        Open,
        Pending,
        Finished
    }

    #endregion

    /// <summary>
    /// "-1" after Reset means the match has no id, and AddMatch rejects it.
    /// </summary>
    public string MatchId;
    public MatchStatus CurrentMatchStatus;
    public MatchDataPackage MatchData;
    public int Level;
    /// <summary>
    /// Written to JSON as an int. It chooses which game score type is awarded on a win.
    /// </summary>
    public LevelController.LevelDifficulty CurrentDifficultLevel;
    public int Variance;
    /// <summary>
    /// Gates results on the creator side and the one-time score award. Reset does not touch it, so
    /// DeserializeJSON keeps the previous value when the key is missing.
    /// </summary>
    public bool IsMatchResultSeen;

    #region Constructors

    public MultiplayerMatch()
    {
        Reset();
    }

    /// <summary>
    /// Leaves IsMatchResultSeen false and keeps the given MatchData object without copying it.
    /// </summary>
    public MultiplayerMatch(string matchId, MatchStatus matchStatus, MatchDataPackage matchData, int level, int variance, LevelController.LevelDifficulty difficultLevel)
    {
        MatchId = matchId;
        CurrentMatchStatus = matchStatus;
        MatchData = matchData;
        Level = level;
        CurrentDifficultLevel = difficultLevel;
        Variance = variance;
    }

    #endregion

    /// <summary>
    /// The status and difficulty are written as ints, matching what ParseJSON expects.
    /// </summary>
    public JSONObject GetJSON()
    {
        JSONObject jsonData = new JSONObject();

        jsonData.AddField("match_id", MatchId);
        jsonData.AddField("match_status", (int)CurrentMatchStatus);
        jsonData.AddField("match_data", MatchData.GetJSON());
        jsonData.AddField("level", Level);
        jsonData.AddField("difficulty", (int)CurrentDifficultLevel);
        jsonData.AddField("is_match_result_seen", IsMatchResultSeen);
        jsonData.AddField("variance", Variance);


        return jsonData;
    }

    /// <summary>
    /// Parse the JSON format of this object to local data
    /// </summary>
    /// <param name="jsonData"></param>
    public void ParseJSON(JSONObject jsonData)
    {
        // Missing keys leave the current values, which is why DeserializeJSON resets first.
        jsonData.GetField(ref MatchId, "match_id");

        JSONObject matchStatus = jsonData.GetField("match_status");
        if (matchStatus != null)
        {
            // The status is accepted either as a number or as a numeric string; for example "2" or
            // 2 both give Finished.
            if (matchStatus.IsString)
            {
                CurrentMatchStatus = (MatchStatus)int.Parse(matchStatus.str);
            }
            if (matchStatus.IsNumber)
            {
                CurrentMatchStatus = (MatchStatus)(int)matchStatus.n;
            }
        }

        JSONObject matchData = jsonData.GetField("match_data");
        if (matchData != null)
        {
            MatchData.ParseJSON(matchData);
        }

        // A top-level "player_created" field is read after "match_data". If present, it replaces
        // the creator's PlayerId parsed from there.
        if (jsonData.GetField("player_created") != null)
        {
            jsonData.GetField(ref MatchData.PlayerCreated.PlayerId, "player_created");
        }

        // The top-level "player_joined" field likewise replaces the joiner's PlayerId.
        if (jsonData.GetField("player_joined") != null)
        {
            jsonData.GetField(ref MatchData.PlayerJoined.PlayerId, "player_joined");
        }

        jsonData.GetField(ref this.Level, "level");

        JSONObject difficulty = jsonData.GetField("difficulty");
        if (difficulty != null)
        {
            CurrentDifficultLevel = (LevelController.LevelDifficulty)(int)difficulty.n;
        }

        jsonData.GetField(ref IsMatchResultSeen, "is_match_result_seen");
        jsonData.GetField(ref Variance, "variance", 1);
    }

    #region Serialization

    /// <summary>
    /// Serialize match data to byte array
    /// </summary>
    /// <returns>Resulting byte array</returns>
    public byte[] SerializeJSON()
    {
        return System.Text.Encoding.UTF8.GetBytes(GetJSON().ToString());
    }

    /// <summary>
    /// Deserialize match data from byte array
    /// </summary>
    /// <param name="data">Serialized mathc data</param>
    /// <returns>The match itself</returns>
    public MultiplayerMatch DeserializeJSON(byte[] data)
    {
        // Reset gives a fresh MatchData, so tries from an earlier parse are not kept.
        Reset();

        JSONObject matchData = new JSONObject(System.Text.Encoding.UTF8.GetString(data), false);
        if (matchData == null) return null;

        ParseJSON(matchData);

        return this;
    }

    /// <summary>
    /// Get the string representation of the match
    /// </summary>
    /// <returns>Resulting string</returns>
    public override string ToString()
    {
        // Gives the same text as GetJSON().ToString().
        return System.Text.Encoding.UTF8.GetString(SerializeJSON());
    }

    #endregion

    public void Reset()
    {
        // The "-1" id and -1 level mark the match as unset; AddMatch ignores a match with this id.
        MatchId = "-1";
        CurrentMatchStatus = MatchStatus.Pending;
        MatchData = new MatchDataPackage();
        Level = -1;
        CurrentDifficultLevel = LevelController.LevelDifficulty.Easy;
        Variance = 1;
    }
}
