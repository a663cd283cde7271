/*
 * Wraps the Facebook SDK for a Unity game: it initialises the SDK in Awake, handles login, logout,
 * app invites and deep links, and copies the user's Facebook profile into the game's player state.
 * Once init completes, it subscribes to SPFacebook's user-data and friends-data callbacks. A
 * successful login sets firstLogin and requests user data. The user-data handler fills in the
 * player and raises OnFacebookLoginCompleted, and only after such a login does it load friends and
 * push the user to the server. Other components reach this object through the static Instance and
 * listen through the static events.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Facebook.Unity;
 
public class FacebookController : MonoBehaviour
{
    #region Fields

    private bool isFacebookMessengerInstalled;
    /// <summary>
    /// Set by a completed login and cleared by the next successful user-data handling, so friends
    /// loading and the server update run once per login and not for a session restored at init.
    /// </summary>
    private bool firstLogin = false;
    public static FacebookController Instance;
    /// <summary>
    /// Passed to SPFacebook's friends request in LoadFriendList.
    /// </summary>
    private int friendsLimit = 100;

    public static event OnFriendsLoadedHandler OnFriendsLoaded;
    public static event OnFacebookLoginCompletedHandler OnFacebookLoginCompleted;
    public static event OnFacebookInitCompletedHandler OnFacebookInitCompleted;
    public static event OnFacebookFirstLoginHandler OnFacebookFirstLogin;

    #endregion

    #region Logic

    /// <summary>
    /// Does nothing when already logged in; the outcome arrives in
    /// OnLoginWithReadPermissionsComplete.
    /// </summary>
    public void Login()
    {
        if(!FB.IsLoggedIn)
        {
            FB.LogInWithReadPermissions(new List<string> { "public_profile", "user_friends" }, this.OnLoginWithReadPermissionsComplete);
        }
    }

    public void Logout()
    {
        if(FB.IsLoggedIn)
        {
            FB.LogOut();
        }
    }

    public void AppInvite()
    {
        FB.Mobile.AppInvite(new Uri("https://fb.me/000000000000000"), null, HandleOnAppInviteFinished);
    }

    public bool IsLoggedInFacebook()
    {
        return FB.IsLoggedIn;
    }

    /// <summary>
    /// Results arrive asynchronously in OnFriendsDataLoaded, whose subscription is only made in
    /// OnInitComplete.
    /// </summary>
    public void LoadFriendList()
    {
        if(FB.IsLoggedIn)
        {
            SPFacebook.instance.LoadFrientdsInfo(friendsLimit); 
        }
    }

    /// <summary>
    /// With redirect=false the Graph endpoint returns JSON describing the picture rather than the
    /// image bytes.
    /// </summary>
    public string GetFacebookPictureURL(string facebookId)
    {
        return "https://graph.facebook.com/" + facebookId + "/picture?width=150&height=150&redirect=false";
    }

    #endregion

    /// <summary>
    /// Assigning here means the most recently awakened component becomes Instance.
    /// </summary>
    private void Awake()
    {
        Instance = this;

        FB.Init(OnInitComplete,
            this.OnHideUnity);
    }

    private void OnInitComplete()
    {
        if (ServerCommunicationController.Instance.IsLive)
        {
            FB.ActivateApp();
        }

        SPFacebook.OnFriendsDataRequestCompleteAction += OnFriendsDataLoaded;
        SPFacebook.OnUserDataRequestCompleteAction += HandleOnUserDataRequestCompleteAction;

        FB.GetAppLink(HandleOnDeepLinkReceived);

        // Reloads the profile for an existing session; firstLogin stays false, so friends and the
        // server update are skipped.
        if (FB.IsLoggedIn)
        {
            SPFacebook.Instance.LoadUserData();
        }

        if(OnFacebookInitCompleted != null)
        {
            OnFacebookInitCompleted();
        }
    }

    private void HandleOnUserDataRequestCompleteAction(FB_Result result)
   {
        if(!string.IsNullOrEmpty(result.Error) || result.IsFailed)
        {
            return;
        }

        // The player must exist and have a real id; an empty id or "-1" skips the update and the
        // login event.
        if(GameState.Instance.Player == null || GameState.Instance.Player.PlayerId == "-1" || string.IsNullOrEmpty(GameState.Instance.Player.PlayerId))
        {
            return;
        }

        GameState.Instance.Player.PlayerName = WWW.UnEscapeURL(SPFacebook.Instance.userInfo.FirstName); 
        GameState.Instance.Player.PlayerAvatarUrl = SPFacebook.Instance.userInfo.GetProfileUrl(FB_ProfileImageSize.square);
        GameState.Instance.Player.FacebookUserId = SPFacebook.Instance.userInfo.Id;
        GameState.Instance.Player.Gender = SPFacebook.Instance.userInfo.Gender.ToString();

        JSONObject jsonObject = new JSONObject(SPFacebook.Instance.userInfo.RawJSON);
        JSONObject ageJson = jsonObject.GetField("age_range");

        // age_range is left out when the age is not shared; the age then stays unset.
        if(ageJson != null)
        {
            // For example, {"min":21} gives "21-99" and {"min":18,"max":20} gives "18-20".
            float minAge = ageJson.GetField("min").n;

            float maxAge = 99;

            if(ageJson.HasField("max"))
            {
                maxAge = ageJson.GetField("max").n;
            }

            GameState.Instance.Player.Age = minAge + "-" + maxAge;
        }



        if (OnFacebookLoginCompleted != null)
        {
            OnFacebookLoginCompleted();
        }

        // Runs only after a login made through Login, not for a session restored at init.
        if(firstLogin)
        {
            LoadFriendList();

            ServerCommunicationController.Instance.UpdateUser();

            firstLogin = false;
        }
    }

    private void OnHideUnity(bool isGameShown)
    {
        DebugController.Log("Is game showing? " + isGameShown);
    }

    private void OnLoginWithReadPermissionsComplete(IResult result)
    {
        if(FB.IsLoggedIn)
        {
            firstLogin = true;

            SPFacebook.Instance.LoadUserData();

            LevelController.Instance.UnlockFacebookLevel();

            // The stored flag makes the analytics event, first-login event and energy reward
            // happen only while it is still 0; it is set to 1 right after.
            if(PlayerPrefs.GetInt("FacebookConnectReward", 0) == 0)
            {
                AnalyticsController.Instance.LogEvent("FacebookLogin");

                // Off the overview screen the event is not raised, yet the flag is still set, so
                // it is not raised on a later login.
                if (GameState.Instance.CurrentGameScreen == GameState.GameScreen.OverView && OnFacebookFirstLogin != null)
                {
                    OnFacebookFirstLogin();
                }

                EnergyController.Instance.SetEnergyRecoverReward(EnergyController.EnergyRecoverType.FacebookLogin, true);
                PlayerPrefs.SetInt("FacebookConnectReward", 1);
            }
        }
    }

    private void OnFriendsDataLoaded(FB_Result res)
    {
        bool isNewPlayer = false;

        DebugController.Log("OnFriendsDataLoaded");

        // Only a null Error counts as success; OnFriendsLoaded is raised either way, with false
        // after a failure.
        if (res.Error == null)
        {
            isNewPlayer = FriendsController.Instance.AddFriends(SPFacebook.instance.friendsList);
            AnalyticsController.Instance.LogEvent("FacebookFriends", "FriendsCount", SPFacebook.instance.friendsList.Count.ToString(), true);
        }

        if (OnFriendsLoaded != null)
        {
            OnFriendsLoaded(isNewPlayer);
        }
    }

    void HandleOnAppInviteFinished(IResult result)
    {
        // Errors and cancellations are both logged as "Cancelled".
        if(result.Error == null && !result.Cancelled)
        {
            AnalyticsController.Instance.LogEvent("FBAppInviteFinished", "Status", "Successful", true);
        }
        else
        {
            AnalyticsController.Instance.LogEvent("FBAppInviteFinished", "Status", "Cancelled", true);
        }
    }

    private void HandleOnDeepLinkReceived(IAppLinkResult result)
    {
        if (!string.IsNullOrEmpty(result.Url))
        {
            // A plain substring search of the query string, so any query containing request_ids
            // matches.
            int index = new Uri(result.Url).Query.IndexOf("request_ids");

            if (index != -1)
            {
                AnalyticsController.Instance.LogEvent("OpenWithFriendsInvite");
            }
        }
    }

    #region Delegates

    public delegate void OnFriendsLoadedHandler(bool isNewPlayer);
    public delegate void OnFacebookLoginCompletedHandler();
    public delegate void OnFacebookInitCompletedHandler();
    public delegate void OnFacebookFirstLoginHandler();

    #endregion
}
