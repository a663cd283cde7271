// Stand-in for Stan's Assets' Facebook wrapper (SPFacebook, FB_Result, FB_UserInfo): user and friends data of the local account from the settings.
// User data comes on the next frame; the friends list at once, as a list the SDK already holds (so the friend ids are there when the user
// update that follows the request is answered).
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Facebook.Unity;

public enum FB_ProfileImageSize
{
	normal,
	square
}

/// <summary>
/// The local account does not share a gender.
/// </summary>
public enum FB_Gender
{
	Male,
	Female,
	Undefined
}

public class FB_Result
{
	public string Error { get; private set; }

	public FB_Result(string error)
	{
		Error = error;
	}

	public bool IsFailed
	{
		get { return Error != null; }
	}
}

public class FB_UserInfo
{
	public string Id { get; private set; }
	public string FirstName { get; private set; }
	public FB_Gender Gender { get; private set; }
	public string RawJSON { get; private set; }

	/// <summary>
	/// The login asks for no age permission (user_age_range), so the data holds no age_range.
	/// </summary>
	public FB_UserInfo(string id, string name)
	{
		Id = id;
		FirstName = name.Split(' ')[0];
		Gender = FB_Gender.Undefined;
		RawJSON = "{\"id\":" + Quote(id) + ",\"name\":" + Quote(name) + ",\"first_name\":" + Quote(FirstName) + "}";
	}

	/// <summary>
	/// A Graph picture address; the WWW stand-in sends it to the local game server.
	/// </summary>
	public string GetProfileUrl(FB_ProfileImageSize size)
	{
		return "https://graph.facebook.com/" + Id + "/picture?type=" + size;
	}

	private static string Quote(string text)
	{
		StringBuilder quoted = new StringBuilder("\"");
		foreach (char c in text)
		{
			if (c == '"' || c == '\\')
			{
				quoted.Append('\\').Append(c);
			}
			else if (c < ' ')
			{
				quoted.Append("\\u").Append(((int)c).ToString("x4"));
			}
			else
			{
				quoted.Append(c);
			}
		}
		return quoted.Append('"').ToString();
	}
}

public class SPFacebook : SA_Singleton<SPFacebook>
{
	public static event Action<FB_Result> OnUserDataRequestCompleteAction;
	public static event Action<FB_Result> OnFriendsDataRequestCompleteAction;

	public FB_UserInfo userInfo { get; private set; }
	public List<FB_UserInfo> friendsList { get; private set; }

	public SPFacebook()
	{
		friendsList = new List<FB_UserInfo>();
	}

	public void LoadUserData()
	{
		Debug.Log("[Facebook] LoadUserData");
		FacebookAccount.Later(() =>
		{
			FB_Result result;
			if (FB.IsLoggedIn)
			{
				userInfo = new FB_UserInfo(FacebookAccount.UserId, FacebookAccount.UserName);
				result = new FB_Result(null);
			}
			else
			{
				result = new FB_Result("not logged in");
			}
			if (OnUserDataRequestCompleteAction != null)
			{
				OnUserDataRequestCompleteAction(result);
			}
		});
	}

	public void LoadFrientdsInfo(int limit)
	{
		Debug.Log("[Facebook] LoadFriendsInfo " + limit);
		FB_Result result;
		if (FB.IsLoggedIn)
		{
			List<FB_UserInfo> friends = FacebookAccount.Friends();
			friendsList = friends.GetRange(0, Math.Min(limit, friends.Count));
			result = new FB_Result(null);
		}
		else
		{
			result = new FB_Result("not logged in");
		}
		if (OnFriendsDataRequestCompleteAction != null)
		{
			OnFriendsDataRequestCompleteAction(result);
		}
	}
}
