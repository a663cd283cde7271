/*
 * Shows the friends list for playing against a friend. It also switches between a connect prompt
 * and an invite button depending on login state. On enable it subscribes to the friends-loaded
 * event, requests the list and sets the buttons. Each load clears the rows and builds one row per
 * entry in FriendsController's Friends, and each row gets this screen so its choice comes back
 * through PlayAgainstFriend. On disable the rows are destroyed and the handler is removed.
 */
using UnityEngine;

public class AgainstFriendsScreen : MonoBehaviour
{
    [SerializeField]
    private GameObject friendsListContent;

    [SerializeField]
    private GameObject friendsListItem;

    [SerializeField]
    private GameObject facebookConnectButton;

    [SerializeField]
    private GameObject inviteFriendsButton;

    [SerializeField]
    private GameObject connectText;

    public void ActionFacebookConnectClick()
    {
        FacebookController.Instance.Login();
    }

    public void ActionFriendsInviteClick()
    {
        FacebookController.Instance.AppInvite();
    }

    /// <summary>
    /// Called back from a row: opens level selection as an invite to the given player.
    /// </summary>
    public void PlayAgainstFriend(PlayerPackage invitedPlayer)
    {
        GuiController.Instance.OpenSelectLevelInviteScreen(invitedPlayer);
    }

    private void OnEnable()
    {
        var isLoggedInWithFB = FacebookController.Instance.IsLoggedInFacebook();

        // The listener is added before loading starts, so a load that finishes at once is shown.
        FacebookController.OnFriendsLoaded += HandleOnFriendsLoaded;

        FacebookController.Instance.LoadFriendList();
        SetFacebookButtons(isLoggedInWithFB);
    }

    private void OnDisable()
    {
        ClearFriendsList();
        FacebookController.OnFriendsLoaded -= HandleOnFriendsLoaded;
    }

    private void HandleOnFriendsLoaded(bool isNewPlayer)
    {
        ClearFriendsList();
        InitFriendList();
    }

    private void InitFriendList()
    {
        // A null list leaves the screen empty and the buttons as OnEnable set them. A non-null
        // list, even an empty one, is treated as logged in.
        var friendsList = FriendsController.Instance.Friends;

        if (friendsList == null)
        {
            return;
        }

        SetFacebookButtons(true);

        foreach (PlayerPackage friend in friendsList)
        {
            AddFriendsListItem(friend);
        }
    }

    private void AddFriendsListItem(PlayerPackage friend)
    {
        var listItem = Instantiate(friendsListItem);
        // SetParent keeps world space by default, which changes the local scale under a scaled
        // parent, so the scale is reset to one afterwards.
        listItem.transform.SetParent(friendsListContent.transform);
        listItem.transform.localScale = Vector3.one;

        FriendsListItem itemComponent = listItem.GetComponent<FriendsListItem>();
        itemComponent.ParseFriendsListData(friend, this);
    }

    private void ClearFriendsList()
    {
        // Destroy takes effect at the end of the frame, so destroying children while iterating is
        // fine. The cleared rows still exist for the rest of this frame.
        foreach (Transform child in friendsListContent.transform)
        {
            Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// The connect button and connect text show only when logged out, and the invite button only
    /// when logged in.
    /// </summary>
    private void SetFacebookButtons(bool isLoggedInFacebook)
    {
        facebookConnectButton.SetActive(!isLoggedInFacebook);
        inviteFriendsButton.SetActive(isLoggedInFacebook);
        connectText.SetActive(!isLoggedInFacebook);
    }
}
