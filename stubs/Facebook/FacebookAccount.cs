// Stand-in for Facebook's servers: the local account from the settings FB_USER_ID, FB_USER_NAME and FB_FRIENDS, and answers delivered on the next
// frame.
using System;
using System.Collections.Generic;
using UnityEngine;

internal static class FacebookAccount
{
	private static FacebookAnswers answers;

	public static string UserId
	{
		get { return Setting("FB_USER_ID", "1000001"); }
	}

	/// <summary>
	/// Where the session of a login is kept: a file in the data folder.
	/// </summary>
	public static string SessionFile
	{
		get { return System.IO.Path.Combine(Application.persistentDataPath, "FacebookSession.txt"); }
	}

	public static string UserName
	{
		get { return Setting("FB_USER_NAME", "Local Player"); }
	}

	/// <summary>
	/// FB_FRIENDS as "id:name,id:name"; an entry without a name is named by its id.
	/// </summary>
	public static List<FB_UserInfo> Friends()
	{
		List<FB_UserInfo> friends = new List<FB_UserInfo>();
		foreach (string entry in Setting("FB_FRIENDS", string.Empty).Split(','))
		{
			string[] parts = entry.Split(new char[] { ':' }, 2);
			string id = parts[0].Trim();
			if (id.Length > 0)
			{
				friends.Add(new FB_UserInfo(id, parts.Length > 1 ? parts[1].Trim() : id));
			}
		}
		return friends;
	}

	/// <summary>
	/// Runs the answer on the next frame of the player loop.
	/// </summary>
	public static void Later(Action answer)
	{
		Answers().pending.Add(answer);
	}

	private static FacebookAnswers Answers()
	{
		if (answers == null)
		{
			GameObject host = new GameObject("FacebookAnswers");
			UnityEngine.Object.DontDestroyOnLoad(host);
			answers = host.AddComponent<FacebookAnswers>();
		}
		return answers;
	}

	private static string Setting(string name, string fallback)
	{
		string value = Environment.GetEnvironmentVariable(name);
		return string.IsNullOrEmpty(value) ? fallback : value;
	}
}

internal class FacebookAnswers : MonoBehaviour
{
	internal readonly List<Action> pending = new List<Action>();

	private void Update()
	{
		List<Action> due = new List<Action>(pending);
		pending.Clear();
		foreach (Action answer in due)
		{
			answer();
		}
	}
}
