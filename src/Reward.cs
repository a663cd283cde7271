/*
 * Tracks a ladder of reward tiers and the rewards the user has received, kept in separate
 * valnenex, invite and goldfever lists. ParseJSON appends tiers from "rewards_available" and user
 * entries from the "valnenex" and "invite" groups under "rewards". The Add methods append single
 * entries with amount 1. GetCurrentReward matches the valnenex entries against tier keys to find
 * the next tier, and GetNewAppInvitesCount reads the invite list.
 */
using UnityEngine;
using System.Collections.Generic;

public class Reward {

	/// <summary>
	/// Being a struct, Reset, ResetRewardList and ResetRequirementList replace lists only on the
	/// copy they are called on, and an element read from a List&lt;RewardsAvailable&gt; is such a
	/// copy. The default value has a null key and null lists.
	/// </summary>
	public struct RewardsAvailable {
		private string key;
		private List<InfoType> rewards;
		private List<InfoType> requirements;

		public RewardsAvailable(string key, List<InfoType> rewardsList,
		                        List<InfoType> requirementsList) {
			this.key = key;
			this.rewards = rewardsList;
			this.requirements = requirementsList;
		}

		public void Reset() {
			ResetRewardList();
			ResetRequirementList();
		}

		public string GetKey() {
			return key;
		}

		public List<InfoType> GetRewardList() {
			return rewards;
		}

		public void ResetRewardList() {
			rewards = new List<InfoType>();
		}

		public List<InfoType> GetRequirementList() {
			return requirements;
		}

		public void ResetRequirementList() {
			requirements = new List<InfoType>();
		}
	}

	public struct InfoType {
		public string type;
		public int amount;
	}

	private List<RewardsAvailable> rewardsAvailableList;
	private List<RewardsAvailable> rewardsGoldfeverAvailableList;
	private List<InfoType> userValnenexRewards;
	private List<InfoType> userInviteRewards;
	private List<InfoType> userGoldfeverRewards;

	public Reward() {
		rewardsAvailableList = new List<RewardsAvailable>();
		rewardsGoldfeverAvailableList = new List<RewardsAvailable>();
		userValnenexRewards = new List<InfoType>();
		userInviteRewards = new List<InfoType>();
		userGoldfeverRewards = new List<InfoType>();
	}

	public void AddValnenexReward(string key) {
		InfoType reward;
		reward.type = key;
		reward.amount = 1;
		userValnenexRewards.Add(reward);
	}

	public void AddGoldfeverReward(string key) {
		InfoType reward;
		reward.type = key;
		reward.amount = 1;
		userGoldfeverRewards.Add(reward);
	}

	public void AddInviteReward(string key) {
		InfoType reward;
		reward.type = key;
		reward.amount = 1;
		userInviteRewards.Add(reward);
	}

	/// <summary>
	/// Tiers are treated as an ordered ladder: the result is the tier after the user's claimed one,
	/// or an empty struct when the last tier is claimed. Later claims in userValnenexRewards
	/// override earlier ones.
	/// </summary>
	public RewardsAvailable GetCurrentReward() {
		// With no tiers, the default struct comes back, so callers get a null key and null lists.
		if (rewardsAvailableList == null || rewardsAvailableList.Count == 0) {
			return new RewardsAvailable();
		}
		RewardsAvailable currentReward = rewardsAvailableList[0];

		// Example with tiers A, B, C: no entries give A, an entry of A gives B, and an entry of C
		// gives the default struct because index 3 is past the end.
		foreach (InfoType userReward in userValnenexRewards) {
			string userRewardKey = userReward.type;
			int rewardCounter = 0;
			foreach (RewardsAvailable availableReward in rewardsAvailableList) {
				string availableRewardKey = availableReward.GetKey();
				if (userRewardKey == availableRewardKey) {
					int nextRewardIndex = rewardCounter + 1;
					if (nextRewardIndex < rewardsAvailableList.Count) {
						currentReward = rewardsAvailableList[nextRewardIndex];
						break;
					} else {
						currentReward = new RewardsAvailable();
					}
				}
				rewardCounter++;
			}
		}
		return currentReward;
	}

	public int GetNewAppInvitesCount() {
		int invitesCount = 0;
		foreach (InfoType userInviteReward in userInviteRewards) {
			// The last "new_invites" entry wins and amounts are not summed, so entries of 2 then 5
			// give 5.
			if (userInviteReward.type.Equals("new_invites")) {
				invitesCount = userInviteReward.amount;
			}
		}
		return invitesCount;
	}

	public void ParseJSON(JSONObject jsonData) {
		if (jsonData != null) {
			// When jsonData is non-null, "rewards_available" and "rewards" must both be present,
			// because their contents are read without a null check.
			var jsonRewardsAvailable = jsonData.GetField("rewards_available");
			// Each tier's "rewards" and "requirements" are read as a single object, giving lists
			// of zero or one entry. Tiers are appended, so call Reset before parsing again to
			// avoid duplicate tiers.
			foreach (JSONObject jsonRewardAvailable in jsonRewardsAvailable.list) {
				string key = string.Empty;
				jsonRewardAvailable.GetField(ref key, "key");
				var jsonRewards = jsonRewardAvailable.GetField("rewards");
				var rewardsList = new List<InfoType>(1);
				if (jsonRewards != null) {
					InfoType reward = new InfoType();
					jsonRewards.GetField(ref reward.type, "type");
					jsonRewards.GetField(ref reward.amount, "amount");
					rewardsList.Add(reward);
				}

				var jsonRequirements = jsonRewardAvailable.GetField("requirements");
				var requirementsList = new List<InfoType>(1);
				if (jsonRequirements != null) {
					InfoType requirement = new InfoType();
					jsonRequirements.GetField(ref requirement.type, "type");
					jsonRequirements.GetField(ref requirement.amount, "amount");
					requirementsList.Add(requirement);
				}
				rewardsAvailableList.Add(new RewardsAvailable(key, rewardsList, requirementsList));
			}

			var jsonUserRewards = jsonData.GetField("rewards");
			var jsonValnenexRewards = jsonUserRewards.GetField("valnenex");
			if (jsonValnenexRewards != null) {
				foreach (JSONObject jsonValnenexReward in jsonValnenexRewards.list) {
					InfoType reward = new InfoType();
					jsonValnenexReward.GetField(ref reward.type, "type");
					jsonValnenexReward.GetField(ref reward.amount, "amount");
					userValnenexRewards.Add(reward);
				}
			}
			var jsonInviteRewards = jsonUserRewards.GetField("invite");
			if (jsonInviteRewards != null) {
				foreach (JSONObject jsonInviteReward in jsonInviteRewards.list) {
					InfoType reward = new InfoType();
					jsonInviteReward.GetField(ref reward.type, "type");
					jsonInviteReward.GetField(ref reward.amount, "amount");
					userInviteRewards.Add(reward);
				}
			}

		}

	}

	public void Reset() {
		rewardsAvailableList.Clear();
	}
}
