using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lists the player's open challenges, unseen results and rematch candidates as
/// NotificationItemData rows, one page at a time; the load-more item shows the next page.
/// </summary>
public class NotificationScreen : MonoBehaviour
{
	[SerializeField]
	private GameObject notificationItemPrefab;

	[SerializeField]
	private Transform listContent;

	[SerializeField]
	private GameObject loadMoreItem;

	[SerializeField]
	private int itemsPerPage = 10;

	private List<GameObject> currentItems = new List<GameObject>();
	private int shownItemCount;

	public void InitScreen()
	{
		shownItemCount = itemsPerPage;
		ShowItems();
	}

	public void ActionLoadMore()
	{
		shownItemCount += itemsPerPage;
		ShowItems();
	}

	void OnEnable()
	{
		ServerCommunicationController.OnMatchListReceived += HandleOnMatchListReceived;
	}

	void OnDisable()
	{
		ServerCommunicationController.OnMatchListReceived -= HandleOnMatchListReceived;
	}

	/// <summary>
	/// FriendsController subscribed earlier, so the new matches are merged before the list is
	/// rebuilt.
	/// </summary>
	void HandleOnMatchListReceived(List<MultiplayerMatch> matches)
	{
		ShowItems();
	}

	/// <summary>
	/// Rows: pending challenges either way and unseen results of matches the player created, in
	/// the order FriendsController holds them, then one rematch row per foe.
	/// </summary>
	void ShowItems()
	{
		ClearItems();

		string playerId = GameState.Instance.Player.PlayerId;
		int itemCount = 0;

		foreach (MultiplayerMatch match in FriendsController.Instance.Matches) {
			bool isPending = match.CurrentMatchStatus == MultiplayerMatch.MatchStatus.Pending
				&& (match.MatchData.PlayerCreated.PlayerId == playerId || match.MatchData.PlayerJoined.PlayerId == playerId);
			bool isNewResult = match.CurrentMatchStatus == MultiplayerMatch.MatchStatus.Finished
				&& match.MatchData.PlayerCreated.PlayerId == playerId && !match.IsMatchResultSeen;

			if (isPending || isNewResult) {
				if (itemCount < shownItemCount) {
					AddItem().ParseMatchData(match);
				}
				itemCount++;
			}
		}

		foreach (PlayerPackage foe in FriendsController.Instance.Foes) {
			if (itemCount < shownItemCount) {
				AddItem().ParseQuickRematchData(foe);
			}
			itemCount++;
		}

		loadMoreItem.SetActive(itemCount > shownItemCount);
		loadMoreItem.transform.SetAsLastSibling();
	}

	NotificationItemData AddItem()
	{
		GameObject item = Instantiate(notificationItemPrefab);
		item.transform.SetParent(listContent);
		item.transform.localScale = Vector3.one;
		currentItems.Add(item);

		return item.GetComponent<NotificationItemData>();
	}

	void ClearItems()
	{
		for (int i = 0; i < currentItems.Count; i++) {
			Destroy(currentItems[i]);
		}

		currentItems.Clear();
	}
}
