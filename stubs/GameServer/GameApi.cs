// Stand-in game server: the game's own paths (user/*, game/*, config, invite/*, push/*, savegame/time, valnenex/*, goldfever/*) over players and matches kept in memory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace GameServer
{
	/// <summary>The reply status numbers the client knows (its ServerResponseStatus).</summary>
	internal enum Status
	{
		WrongMethod = 2,
		UserRegistered = 100,
		UserRegisterFailed = 101,
		UserLoggedIn = 110,
		UserNotFound = 115,
		UserChanged = 116,
		TokenValid = 120,
		TokenInvalid = 121,
		UserUpdateSuccessful = 130,
		UserUpdateFailed = 131,
		UserPerfectShots = 140,
		UserPushActivated = 150,
		UserPushNotActivated = 151,
		UserPushDeactivated = 152,
		UserPushNotDeactivated = 153,
		UserInviteAccepted = 160,
		UserInviteAcceptFailed = 161,
		UserInviteCountUpdated = 162,
		UserInviteCountUpdateFailed = 163,
		MatchCreated = 200,
		MatchCreatedFailed = 201,
		MatchFound = 202,
		MatchNotFound = 203,
		MatchUpdated = 204,
		MatchUpdateFailed = 205,
		MatchFinished = 206,
		MatchFinishedFailed = 207,
		MatchListSuccessful = 208,
		MatchListFailed = 209,
		BalancingValues = 300,
		PushFacebookSent = 412,
		PushFacebookFailed = 413,
		ValnenexCreditsRequestSuccess = 500,
		ValnenexCreditsRequestFailed = 501,
		ValnenexTriggerRequestSuccess = 502,
		ValnenexTriggerRequestFailed = 503,
		GoldfeverTriggerRequestSuccess = 510,
		GoldfeverTriggerRequestFailed = 511
	}

	internal class PlayerRecord
	{
		public int Id;
		public string Token;
		public string DeviceId = string.Empty;
		public string Name = string.Empty;
		public string FacebookId = string.Empty;
		public string ValnenexToken = string.Empty;
		public string PushToken = string.Empty;
		public Dictionary<string, string> Details = new Dictionary<string, string>();
		public HashSet<int> PerfectLevels = new HashSet<int>();
		public int NewInvites;
		public List<string> ValnenexRewards = new List<string>();
		public List<string> GoldfeverRewards = new List<string>();
		public long SaveTime;
	}

	internal class MatchRecord
	{
		public int Id;
		public int CreatedId;
		public int JoinedId;
		public string InviteFacebookId = string.Empty;
		// 0 open, 1 pending (waits for the invited player), 2 finished: the client's MatchStatus.
		public int Status;
		public bool Cancelled;
		public int Level;
		public int LevelNumber;
		public int Difficulty;
		public int Variance;
		public JsonObject Data;
		public long Changed;
	}

	internal class GameApi
	{
		public static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

		public int PageSize = 10;

		private readonly Dictionary<int, PlayerRecord> players = new Dictionary<int, PlayerRecord>();
		private readonly List<MatchRecord> matches = new List<MatchRecord>();

		private static long Now()
		{
			return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
		}

		private static JsonObject Reply(Status status, JsonNode data = null)
		{
			JsonObject reply = new JsonObject { ["status"] = (int) status };
			if (data != null)
				reply["data"] = data;
			return reply;
		}

		private static int Int(Request request, string name, int fallback)
		{
			int value;
			return int.TryParse(request.Field(name), out value) ? value : fallback;
		}

		private static string Text(Request request, string name)
		{
			return request.Field(name) ?? string.Empty;
		}

		private PlayerRecord PlayerOf(Request request)
		{
			PlayerRecord player;
			return players.TryGetValue(Int(request, "player_id", 0), out player) ? player : null;
		}

		private PlayerRecord PlayerByDevice(Request request)
		{
			// The client sends the device id in a header whose name ends in "-device-id".
			foreach (KeyValuePair<string, string> header in request.Headers)
			{
				if (header.Key.EndsWith("-device-id") && !string.IsNullOrEmpty(header.Value))
					return players.Values.LastOrDefault(p => p.DeviceId == header.Value);
			}
			return null;
		}

		private PlayerRecord PlayerByFacebook(string facebookId)
		{
			if (string.IsNullOrEmpty(facebookId) || facebookId == "-1")
				return null;
			return players.Values.FirstOrDefault(p => p.FacebookId == facebookId);
		}

		public JsonObject Answer(Request request)
		{
			switch (request.Path)
			{
				case "user/register": return Register(request);
				case "user/login": return Login(request);
				case "user/login/token": return Reply(players.Values.Any(p => p.Token == Text(request, "token")) ? Status.TokenValid : Status.TokenInvalid);
				case "user/update": return UpdateUser(request);
				case "user/perfect_shot/list": return PerfectShots(request);
				case "user/activate_push": return Push(request, true);
				case "user/deactivate_push": return Push(request, false);
				case "invite/accept": return AcceptInvite(request);
				case "invite/reset": return ResetInvite(request);
				case "savegame/time": return SaveTime(request);
				case "push/facebook_connect": return Reply(PlayerOf(request) != null ? Status.PushFacebookSent : Status.PushFacebookFailed);
				case "valnenex/reward": return Reward(request, PlayerOf(request)?.ValnenexRewards, Status.ValnenexCreditsRequestSuccess, Status.ValnenexCreditsRequestFailed);
				case "valnenex/reward/triggered": return Reward(request, PlayerOf(request)?.ValnenexRewards, Status.ValnenexTriggerRequestSuccess, Status.ValnenexTriggerRequestFailed);
				case "goldfever/reward/triggered": return Reward(request, PlayerOf(request)?.GoldfeverRewards, Status.GoldfeverTriggerRequestSuccess, Status.GoldfeverTriggerRequestFailed);
				case "config": return Reply(Status.BalancingValues, Config());
				case "game/create": return CreateMatch(request);
				case "game/open": return OpenMatch(request);
				case "game/finish": return FinishMatch(request);
				case "game/cancel": return CancelMatch(request);
				case "game/list": return ListMatches(request);
				default: return Reply(Status.WrongMethod);
			}
		}

		#region Users

		private JsonObject Register(Request request)
		{
			PlayerRecord player = new PlayerRecord();
			player.Id = players.Count + 1;
			player.Token = Guid.NewGuid().ToString("N");
			player.DeviceId = Text(request, "device_id");
			player.Name = Text(request, "username");
			foreach (string name in new[] { "device_type", "os", "language" })
				player.Details[name] = Text(request, name);
			player.SaveTime = Now();
			players[player.Id] = player;

			JsonObject reply = Reply(Status.UserRegistered, new JsonObject { ["player_id"] = player.Id.ToString() });
			reply["token"] = player.Token;
			reply["user"] = player.Id.ToString();
			return reply;
		}

		private JsonObject Login(Request request)
		{
			PlayerRecord player = PlayerOf(request);
			if (player == null)
				return Reply(Status.UserNotFound);

			if (request.Field("username") != null)
				player.Name = request.Field("username");
			string facebookId = Text(request, "facebook_id");
			if (PlayerByFacebook(facebookId) == null && facebookId != string.Empty)
				player.FacebookId = facebookId;
			if (request.Field("valnenex_token") != null)
				player.ValnenexToken = request.Field("valnenex_token");
			JsonArray perfect = ParseArray(request.Field("perfect_level"));
			foreach (JsonNode level in perfect)
				player.PerfectLevels.Add((int) Num(level));
			player.SaveTime = Now();

			JsonArray tiers = new JsonArray();
			int[] points = { 1000, 2500, 5000 };
			for (int i = 0; i < points.Length; i++)
			{
				tiers.Add(new JsonObject
				{
					["key"] = points[i] + "pts",
					["rewards"] = new JsonObject { ["type"] = "credits", ["amount"] = i + 1 },
					["requirements"] = new JsonObject { ["type"] = "points", ["amount"] = points[i] }
				});
			}
			JsonArray valnenex = new JsonArray();
			foreach (string key in player.ValnenexRewards)
				valnenex.Add(new JsonObject { ["type"] = key, ["amount"] = 1 });
			JsonArray invite = new JsonArray { new JsonObject { ["type"] = "new_invites", ["amount"] = player.NewInvites } };

			JsonObject data = new JsonObject
			{
				["valnenex_user"] = player.ValnenexToken != string.Empty ? 1 : 0,
				["rewarded"] = player.ValnenexRewards.Count > 0,
				["rewards_available"] = tiers,
				["rewards"] = new JsonObject { ["valnenex"] = valnenex, ["invite"] = invite },
				["perfectLevel"] = new JsonArray(player.PerfectLevels.OrderBy(l => l).Select(l => (JsonNode) l).ToArray())
			};
			return Reply(Status.UserLoggedIn, data);
		}

		/// <summary>
		/// A Facebook id that another player already has moves this device and the old player's
		/// matches (as creator and as joiner) to that player: UserChanged with that player's id.
		/// </summary>
		private JsonObject UpdateUser(Request request)
		{
			PlayerRecord player = PlayerOf(request);
			if (player == null)
				return Reply(Status.UserUpdateFailed);

			string facebookId = Text(request, "facebook_id");
			PlayerRecord owner = PlayerByFacebook(facebookId);
			if (owner != null && owner != player)
			{
				owner.DeviceId = player.DeviceId;
				owner.SaveTime = Now();
				foreach (MatchRecord match in matches)
				{
					if (match.CreatedId == player.Id)
						match.CreatedId = owner.Id;
					if (match.JoinedId == player.Id)
						match.JoinedId = owner.Id;
				}
				return Reply(Status.UserChanged, new JsonObject { ["player_id"] = owner.Id });
			}

			if (facebookId != string.Empty && facebookId != "-1")
				player.FacebookId = facebookId;
			if (request.Field("username") != null)
				player.Name = request.Field("username");
			if (request.Field("valnenex_token") != null)
				player.ValnenexToken = request.Field("valnenex_token");
			foreach (string name in new[] { "language", "gender", "age", "channel" })
			{
				if (request.Field(name) != null)
					player.Details[name] = request.Field(name);
			}
			player.SaveTime = Now();
			return Reply(Status.UserUpdateSuccessful);
		}

		/// <summary>
		/// Answers each listed friend and foe with its golden shots: the perfect levels the server
		/// knows of that player, else the count that was sent.
		/// </summary>
		private JsonObject PerfectShots(Request request)
		{
			JsonObject list = ParseObject(request.Field("user_list"));
			JsonObject data = new JsonObject();
			foreach (string group in new[] { "friends", "foes" })
			{
				JsonArray answer = new JsonArray();
				JsonArray entries = list[group] as JsonArray ?? new JsonArray();
				foreach (JsonNode entry in entries)
				{
					string playerId = Str(entry["player_id"]);
					int shots = (int) Num(entry["golden_shots"]);
					int id;
					PlayerRecord known = null;
					if (!int.TryParse(playerId, out id) || !players.TryGetValue(id, out known))
						known = PlayerByFacebook(Str(entry["facebook_user_id"]));
					if (known != null)
						shots = known.PerfectLevels.Count;
					answer.Add(new JsonObject { ["player_id"] = playerId, ["golden_shots"] = shots });
				}
				data[group] = answer;
			}
			return Reply(Status.UserPerfectShots, data);
		}

		private JsonObject Push(Request request, bool activate)
		{
			PlayerRecord player = PlayerOf(request);
			if (player == null)
				return Reply(activate ? Status.UserPushNotActivated : Status.UserPushNotDeactivated);
			player.PushToken = activate ? Text(request, "push_token") : string.Empty;
			return Reply(activate ? Status.UserPushActivated : Status.UserPushDeactivated);
		}

		/// <summary>The inviting player (by player id or Facebook id) gets one new invite.</summary>
		private JsonObject AcceptInvite(Request request)
		{
			string inviter = Text(request, "invite_player_id");
			int id;
			PlayerRecord player;
			if (!int.TryParse(inviter, out id) || !players.TryGetValue(id, out player))
				player = PlayerByFacebook(inviter);
			if (player == null || PlayerOf(request) == null || player == PlayerOf(request))
				return Reply(Status.UserInviteAcceptFailed);
			player.NewInvites++;
			return Reply(Status.UserInviteAccepted);
		}

		private JsonObject ResetInvite(Request request)
		{
			PlayerRecord player = PlayerOf(request);
			if (player == null)
				return Reply(Status.UserInviteCountUpdateFailed);
			player.NewInvites = 0;
			return Reply(Status.UserInviteCountUpdated);
		}

		/// <summary>
		/// The device's player (by the device-id header) and the Unix time of its last stored
		/// change in "savetime".
		/// </summary>
		private JsonObject SaveTime(Request request)
		{
			PlayerRecord player = PlayerByDevice(request);
			JsonObject reply = Reply(player != null ? Status.TokenValid : Status.TokenInvalid);
			reply["savetime"] = player != null ? player.SaveTime : 0;
			return reply;
		}

		private static JsonObject Reward(Request request, List<string> rewards, Status success, Status failure)
		{
			string key = Text(request, "event_key");
			if (rewards == null || key == string.Empty)
				return Reply(failure);
			rewards.Add(key);
			return Reply(success);
		}

		/// <summary>
		/// The balancing config. The setting GAME_SERVER_CONFIG may name a JSON file whose fields
		/// replace these (e.g. a shopDiscountPackage with a special offer); it is read on each request.
		/// </summary>
		private static JsonObject Config()
		{
			JsonObject config = new JsonObject
			{
				["goldfeverTarget"] = 1000,
				["adsMinSessionCount"] = 2,
				["shortenerService"] = 2,
				["adsLevelCount"] = new JsonObject
				{
					["rounds"] = new JsonArray(2, 4, 8, 16),
					["repeat"] = true,
					["priorityList"] = new JsonArray("advert", "social", "inhouse")
				},
				["shopDiscountPackage"] = new JsonObject { ["low"] = "RebounceSpecial1", ["default"] = "RebounceSpecial3", ["special_offer"] = false },
				["energyRecoveryTime"] = 1500
			};
			string file = Environment.GetEnvironmentVariable("GAME_SERVER_CONFIG");
			if (!string.IsNullOrEmpty(file))
				foreach (KeyValuePair<string, JsonNode> field in JsonNode.Parse(System.IO.File.ReadAllText(file)).AsObject())
					config[field.Key] = field.Value == null ? null : field.Value.DeepClone();
			return config;
		}

		#endregion

		#region Matches

		/// <summary>
		/// An invite (a Facebook id in invite_player_id, or a known player id in the data's
		/// player_joined) makes a pending match for that player; otherwise the match is open for
		/// game/open.
		/// </summary>
		private JsonObject CreateMatch(Request request)
		{
			PlayerRecord player = PlayerOf(request);
			JsonObject data = ParseObject(request.Field("data"));
			if (player == null || data.Count == 0)
				return Reply(Status.MatchCreatedFailed);

			MatchRecord match = new MatchRecord();
			match.Id = matches.Count + 1;
			match.CreatedId = player.Id;
			match.Level = Int(request, "level", 0);
			match.LevelNumber = Int(request, "levelNumber", 0);
			match.Difficulty = Int(request, "difficulty", 0);
			match.Variance = Int(request, "variance", 1);
			match.Data = data;
			match.Changed = Now();

			match.InviteFacebookId = Text(request, "invite_player_id");
			int joinedId;
			if (int.TryParse(Str(data["player_joined"]?["player_data"]?["player_id"]), out joinedId) && players.ContainsKey(joinedId) && joinedId != player.Id)
				match.JoinedId = joinedId;
			if (match.InviteFacebookId != string.Empty || match.JoinedId != 0)
				match.Status = 1;
			matches.Add(match);
			return Reply(Status.MatchCreated, new JsonObject { ["match_id"] = match.Id.ToString() });
		}

		/// <summary>
		/// Hands the oldest open match of another player with this difficulty, variance and a
		/// level in level_range to the asking player.
		/// </summary>
		private JsonObject OpenMatch(Request request)
		{
			PlayerRecord player = PlayerOf(request);
			if (player == null)
				return Reply(Status.MatchNotFound);
			HashSet<int> levels = new HashSet<int>();
			foreach (JsonNode level in ParseArray(request.Field("level_range")))
				levels.Add((int) Num(level));
			int difficulty = Int(request, "difficulty", 0);
			int variance = Int(request, "variance", 1);

			MatchRecord match = matches.FirstOrDefault(m => !m.Cancelled && m.Status == 0 && m.JoinedId == 0 && m.CreatedId != player.Id
				&& m.Difficulty == difficulty && m.Variance == variance && levels.Contains(m.Level));
			if (match == null)
				return Reply(Status.MatchNotFound);
			match.JoinedId = player.Id;
			match.Changed = Now();
			return Reply(Status.MatchFound, MatchJson(match));
		}

		/// <summary>The joined player's part of the sent data goes into the match, which is then finished.</summary>
		private JsonObject FinishMatch(Request request)
		{
			PlayerRecord player = PlayerOf(request);
			MatchRecord match = MatchOf(request);
			if (player == null || match == null || match.Status == 2 || Joined(match) != player.Id)
				return Reply(Status.MatchFinishedFailed);
			JsonObject data = ParseObject(request.Field("data"));
			if (data["player_joined"] != null)
				match.Data["player_joined"] = data["player_joined"].DeepClone();
			match.Status = 2;
			match.Changed = Now();
			return Reply(Status.MatchFinished);
		}

		/// <summary>
		/// The creator cancels the match; a player who took an open match gives it back to the
		/// open ones.
		/// </summary>
		private JsonObject CancelMatch(Request request)
		{
			PlayerRecord player = PlayerOf(request);
			MatchRecord match = MatchOf(request);
			if (player == null || match == null || match.Status == 2)
				return Reply(Status.MatchUpdateFailed);
			if (match.CreatedId == player.Id)
				match.Cancelled = true;
			else if (match.Status == 0 && match.JoinedId == player.Id)
				match.JoinedId = 0;
			else
				return Reply(Status.MatchUpdateFailed);
			match.Changed = Now();
			return Reply(Status.MatchUpdated);
		}

		/// <summary>
		/// The player's matches (created or joined) changed since "timestamp" (Unix seconds, all
		/// when absent), by id, PageSize a page; split_id is the last id of the previous page.
		/// </summary>
		private JsonObject ListMatches(Request request)
		{
			PlayerRecord player = PlayerOf(request);
			if (player == null)
				return Reply(Status.MatchListFailed);
			long since = 0;
			long.TryParse(request.Field("timestamp"), out since);
			int after = Int(request, "split_id", 0);

			List<MatchRecord> changed = matches.Where(m => !m.Cancelled && m.Id > after && m.Changed >= since
				&& (m.CreatedId == player.Id || Joined(m) == player.Id)).ToList();
			List<MatchRecord> page = changed.Take(PageSize).ToList();
			JsonArray list = new JsonArray();
			foreach (MatchRecord match in page)
				list.Add(MatchJson(match));

			JsonObject data = new JsonObject { ["matches"] = list, ["last_page"] = changed.Count <= PageSize };
			if (changed.Count > PageSize)
				data["split_id"] = page[page.Count - 1].Id.ToString();
			return Reply(Status.MatchListSuccessful, data);
		}

		private MatchRecord MatchOf(Request request)
		{
			int id = Int(request, "match_id", 0);
			return matches.FirstOrDefault(m => m.Id == id && !m.Cancelled);
		}

		/// <summary>The joined player's id; an invite by Facebook id binds once that player is known.</summary>
		private int Joined(MatchRecord match)
		{
			if (match.JoinedId == 0 && match.InviteFacebookId != string.Empty)
			{
				PlayerRecord invited = PlayerByFacebook(match.InviteFacebookId);
				if (invited != null && invited.Id != match.CreatedId)
					match.JoinedId = invited.Id;
			}
			return match.JoinedId;
		}

		private JsonObject MatchJson(MatchRecord match)
		{
			JsonObject json = new JsonObject
			{
				["match_id"] = match.Id.ToString(),
				["match_status"] = match.Status,
				["match_data"] = match.Data.DeepClone(),
				["level"] = match.Level,
				["levelNumber"] = match.LevelNumber,
				["difficulty"] = match.Difficulty,
				["variance"] = match.Variance,
				["player_created"] = match.CreatedId.ToString()
			};
			if (Joined(match) != 0)
				json["player_joined"] = match.JoinedId.ToString();
			return json;
		}

		#endregion

		#region JSON helpers

		private static JsonObject ParseObject(string text)
		{
			try
			{
				return JsonNode.Parse(text ?? string.Empty) as JsonObject ?? new JsonObject();
			}
			catch (JsonException)
			{
				return new JsonObject();
			}
		}

		/// <summary>A JSON array of numbers, or one bare number.</summary>
		private static JsonArray ParseArray(string text)
		{
			int single;
			if (int.TryParse(text, out single))
				return new JsonArray(single);
			try
			{
				return JsonNode.Parse(text ?? string.Empty) as JsonArray ?? new JsonArray();
			}
			catch (JsonException)
			{
				return new JsonArray();
			}
		}

		/// <summary>A string or number node as text; empty for anything else.</summary>
		private static string Str(JsonNode node)
		{
			JsonValue value = node as JsonValue;
			if (value == null)
				return string.Empty;
			string text;
			return value.TryGetValue(out text) ? text : value.ToJsonString();
		}

		/// <summary>A number or numeric string node as a number; 0 for anything else.</summary>
		private static double Num(JsonNode node)
		{
			double number;
			return double.TryParse(Str(node), NumberStyles.Float, CultureInfo.InvariantCulture, out number) ? number : 0;
		}

		#endregion
	}
}
