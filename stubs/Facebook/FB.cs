// Stand-in for the Facebook SDK for Unity (Facebook.Unity.FB and its results): logs in as the local account that the settings name;
// the session is kept in the data folder, as the SDK keeps its access token, so a later start is still logged in.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Facebook.Unity
{
	public delegate void FacebookDelegate<T>(T result) where T : IResult;
	public delegate void InitDelegate();
	public delegate void HideUnityDelegate(bool isUnityShown);

	public interface IResult
	{
		string Error { get; }
		bool Cancelled { get; }
	}

	public interface ILoginResult : IResult
	{
	}

	public interface IAppLinkResult : IResult
	{
		string Url { get; }
	}

	public interface IAppInviteResult : IResult
	{
	}

	internal class FacebookResult : ILoginResult, IAppLinkResult, IAppInviteResult
	{
		public string Error { get; private set; }
		public bool Cancelled { get; private set; }
		public string Url { get; private set; }

		public FacebookResult(string url)
		{
			Url = url;
		}
	}

	/// <summary>
	/// Every answer comes one frame later, as the SDK answers after its native side.
	/// </summary>
	public static class FB
	{
		public static bool IsLoggedIn { get; private set; }

		public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity = null, string authResponse = null)
		{
			Debug.Log("[Facebook] Init");
			IsLoggedIn = false;
			FacebookAccount.Later(() =>
			{
				IsLoggedIn = File.Exists(FacebookAccount.SessionFile);
				if (onInitComplete != null)
				{
					onInitComplete();
				}
			});
		}

		public static void ActivateApp()
		{
			Debug.Log("[Facebook] ActivateApp");
		}

		public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
		{
			string userId = FacebookAccount.UserId;
			Debug.Log("[Facebook] LogInWithReadPermissions " + string.Join(",", permissions ?? new string[0]) + " as " + userId);
			FacebookAccount.Later(() =>
			{
				IsLoggedIn = true;
				File.WriteAllText(FacebookAccount.SessionFile, userId);
				if (callback != null)
				{
					callback(new FacebookResult(null));
				}
			});
		}

		public static void LogOut()
		{
			Debug.Log("[Facebook] LogOut");
			IsLoggedIn = false;
			File.Delete(FacebookAccount.SessionFile);
		}

		public static void GetAppLink(FacebookDelegate<IAppLinkResult> callback)
		{
			// The game was not opened through a link: the answer carries no url.
			Debug.Log("[Facebook] GetAppLink");
			FacebookAccount.Later(() => callback(new FacebookResult(string.Empty)));
		}

		public static class Mobile
		{
			public static void AppInvite(Uri appLinkUrl, Uri previewImageUrl = null, FacebookDelegate<IAppInviteResult> callback = null)
			{
				Debug.Log("[Facebook] AppInvite " + appLinkUrl);
				FacebookAccount.Later(() =>
				{
					if (callback != null)
					{
						callback(new FacebookResult(null));
					}
				});
			}
		}
	}
}
