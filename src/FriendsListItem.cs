/*
 * Fills one friend row from a PlayerPackage: the avatar loads in a coroutine, and the row shows
 * the name, a localized level label and a loss–win record. It keeps the package and the parent
 * screen so that the play button can hand that same player back. ParseFriendsListData must run
 * before ActionOnPlayClick, because the click uses the fields it sets.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class FriendsListItem : MonoBehaviour 
{
	#region UnityInspektorFields

	[SerializeField]
	Image avatarImage;

	[SerializeField]
	Text friendNameText;

	[SerializeField]
	Text friendLevelText;

	[SerializeField]
	Text friendStatisticsText;

	[SerializeField]
	Button friendInviteButton;

	#endregion

	#region CustomFields

	PlayerPackage currentPlayer;

	AgainstFriendsScreen againstFriendsScreen;

	string facebookUserId;

	#endregion

	#region CustomMethods

	public void ParseFriendsListData(PlayerPackage data, AgainstFriendsScreen parentScreen)
	{		
		againstFriendsScreen = parentScreen;

		currentPlayer = data;

		// Coroutines cannot start on an inactive object, so a hidden row skips its avatar, and
		// nothing in this class loads it later.
		if(gameObject.activeInHierarchy)
			StartCoroutine(Helpers.LoadImage(avatarImage, data.PlayerAvatarUrl));

		friendNameText.text = data.PlayerName;

		// The level is cast to int to build the localization key; level 3 gives "PlayerLevel.3".
		friendLevelText.text = ScriptLocalization.Get("PlayerLevel." + (int)currentPlayer.PlayerLevel);

		int wins = 0;

		int losses = 0;

		// GetScore fills both counters by ref. The label shows losses first, then wins: 2 losses
		// and 5 wins give "2 - 5".
		FriendsController.Instance.GetScore(ref wins, ref losses, data);

		friendStatisticsText.text = losses + " - " + wins;

		facebookUserId = data.FacebookUserId;
	}

	public void ActionOnPlayClick()
	{	
		againstFriendsScreen.PlayAgainstFriend(currentPlayer);
	}
	#endregion
}
