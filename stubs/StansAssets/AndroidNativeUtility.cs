// Stand-in for Stan's Assets' Android native calls (AndroidNativeUtility, AndroidSocialGate): no other app is installed; intents are printed.
using System;
using UnityEngine;

public class AN_PackageCheckResult
{
	public string packageName { get; private set; }
	public bool IsSucceeded { get; private set; }

	public AN_PackageCheckResult(string packageName, bool isSucceeded)
	{
		this.packageName = packageName;
		IsSucceeded = isSucceeded;
	}
}

public class AndroidNativeUtility : SA_Singleton<AndroidNativeUtility>
{
	public static event Action<AN_PackageCheckResult> OnPackageCheckResult;

	public void CheckIsPackageInstalled(string packageName)
	{
		Debug.Log("[AndroidNative] CheckIsPackageInstalled " + packageName + ": not installed");
		if (OnPackageCheckResult != null)
		{
			OnPackageCheckResult(new AN_PackageCheckResult(packageName, false));
		}
	}

	public static void OpenAppRatingPage(string url)
	{
		Debug.Log("[AndroidNative] OpenAppRatingPage " + url);
	}
}

public static class AndroidSocialGate
{
	public static void StartShareIntent(string caption, string message, string packageNamePattern = "")
	{
		Debug.Log("[AndroidSocial] StartShareIntent " + (string.IsNullOrEmpty(packageNamePattern) ? "(any app)" : packageNamePattern) + ": " + message);
	}

	public static void SendMail(string caption, string message, string subject, string recipients)
	{
		// Caption and message are ignored; only recipients and subject are printed.
		Debug.Log("[AndroidSocial] SendMail to " + recipients + ": " + subject);
	}
}
