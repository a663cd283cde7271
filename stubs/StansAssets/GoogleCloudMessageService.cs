// Stand-in for Stan's Assets' push services (GoogleCloudMessageService, IOSNotificationController and their results): a made-up registration id;
// the push that opened the game is the setting LAUNCH_PUSH_MESSAGE (none when unset).
using System;
using UnityEngine;

public class GP_GCM_RegistrationResult
{
	public bool isSuccess { get; private set; }

	public GP_GCM_RegistrationResult(bool isSuccess)
	{
		this.isSuccess = isSuccess;
	}
}

public class GoogleCloudMessageService : SA_Singleton<GoogleCloudMessageService>
{
	private static readonly string madeId = "local-" + Guid.NewGuid().ToString("N");

	public static event Action<string> ActionCouldMessageLoaded;
	public static event Action<GP_GCM_RegistrationResult> ActionCMDRegistrationResult;

	private string lastMessage = Environment.GetEnvironmentVariable("LAUNCH_PUSH_MESSAGE") ?? string.Empty;

	public string registrationId { get; private set; }

	/// <summary>
	/// The last push message that opened the game, kept until RemoveLastMessageInfo.
	/// </summary>
	public void LoadLastMessage()
	{
		Debug.Log("[GoogleCloudMessage] LoadLastMessage " + lastMessage);
		if (ActionCouldMessageLoaded != null)
		{
			ActionCouldMessageLoaded(lastMessage);
		}
	}

	public void RemoveLastMessageInfo()
	{
		lastMessage = string.Empty;
		Debug.Log("[GoogleCloudMessage] RemoveLastMessageInfo");
	}

	public void RgisterDevice()
	{
		registrationId = madeId;
		Debug.Log("[GoogleCloudMessage] RegisterDevice " + registrationId);
		if (ActionCMDRegistrationResult != null)
		{
			ActionCMDRegistrationResult(new GP_GCM_RegistrationResult(true));
		}
	}

	public void InitPushNotifications()
	{
		Debug.Log("[GoogleCloudMessage] InitPushNotifications");
	}
}

public class IOSNotificationDeviceToken
{
	public string tokenString { get; private set; }
}

public static class IOSNotificationController
{
	public static event Action<IOSNotificationDeviceToken> OnDeviceTokenReceived;
}

public class ISN_LocalNotification
{
}

public class ISN_CheckUrlResult
{
	public string url { get; private set; }
	public bool IsSucceeded { get; private set; }
}
