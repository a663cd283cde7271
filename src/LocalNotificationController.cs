/*
 * Schedules the full-energy local notification on Android through the AndroidNotificationManager
 * singleton and records app launches from a notification. Each change in energy slots clears every
 * notification, then schedules one for the time all slots are full again if at least two are
 * empty. Start asks the manager for the notification that launched the app; its callback logs
 * analytics and an Adjust event for an id other than -1, then clears notifications.
 * EnableNotification gates scheduling.
 */
using UnityEngine;
using System;
using SA;
using I2.Loc;
using com.adjust.sdk;
using System.Collections.Generic;

public class LocalNotificationController : MonoBehaviour
{
	public static LocalNotificationController Instance;
	public static bool EnableNotification;

	private int lastEnergyNotificationID = -1;

	/// <summary>
	/// Returns -1 when notifications are disabled, since nothing is scheduled.
	/// </summary>
	public int SetLocalNotification(string title, string message, int secondsFromNow)
	{
		int notificationId = -1;
		if(EnableNotification)
		{
			notificationId = SA_Singleton<AndroidNotificationManager>.Instance.ScheduleLocalNotification(title, message, secondsFromNow);
		}
		return notificationId;
	}

	public void DeleteNotificationByID(int id)
	{

		SA_Singleton<AndroidNotificationManager>.Instance.CancelLocalNotification(id, true);
	}

	void OnEnable()
	{
		SA_Singleton<AndroidNotificationManager>.Instance.OnNotificationIdLoaded +=  OnNotificationIdLoaded;
		EnergyController.OnEnergySlotsChanged += HandleOnEnergySlotsChanged;
	}

	void OnDisable()
	{
		SA_Singleton<AndroidNotificationManager>.Instance.OnNotificationIdLoaded -=  OnNotificationIdLoaded;
		EnergyController.OnEnergySlotsChanged -= HandleOnEnergySlotsChanged;
	}

	void Awake()
	{
		Instance = this;
	}

	void Start()
	{
		SA_Singleton<AndroidNotificationManager>.Instance.LocadAppLaunchNotificationId();
	}

	private void OnNotificationIdLoaded(int notificationid)
	{
		// An id of -1 means the app was not opened from a notification.
		if (notificationid != -1)
		{
			AnalyticsController.Instance.LogEvent("OpenWithLocalNotification");
			com.adjust.sdk.AdjustEvent adjustEvent = new com.adjust.sdk.AdjustEvent("ADJUST_EVENT_TOKEN");
			Adjust.trackEvent(adjustEvent);
		}
		DeleteAllAndroidNotifications();
	}

	void DeleteOldIosNotifications()
	{
		DeleteAllIosNotifications();
	}

	void DeleteAllAndroidNotifications()
	{
		SA_Singleton<AndroidNotificationManager>.Instance.HideAllNotifications();
		SA_Singleton<AndroidNotificationManager>.Instance.CancelAllLocalNotifications();
		List<LocalNotificationTemplate> allPendingNotification = SA_Singleton<AndroidNotificationManager>.Instance.LoadPendingNotifications(false);
		// Pending notifications that the manager still reports are cancelled one by one after the
		// bulk cancel.
		foreach (LocalNotificationTemplate notification in allPendingNotification)
		{
			SA_Singleton<AndroidNotificationManager>.Instance.CancelLocalNotification(notification.id, true);
		}
	}

	void DeleteAllIosNotifications()
	{
	}

	void DeleteAllNotifications()
	{
		DeleteAllAndroidNotifications();
		DeleteAllIosNotifications();
	}

	void OnApplicationPause(bool pause)
	{
		if (!pause)
		{
		}
	}

	/// <summary>
	/// Returns minutes from now until the given time of day plus whole days. Example at 10:00 with
	/// hours 9 and day 1: dif is -60 minutes and the first branch gives -60 + 1440 = 1380.
	/// </summary>
	private int GetMinutesToTimeOfDay(int hours, int minutes, int day = 1)
	{
		TimeSpan pushTime = new TimeSpan(hours, minutes, 0);
		
		TimeSpan currentTime = DateTime.Now.TimeOfDay;
		TimeSpan dif = pushTime - currentTime;
		
		int minutesToTime;



		if (pushTime.TotalMinutes <= (currentTime.TotalMinutes + 2 * 60) || pushTime.TotalMinutes > currentTime.TotalMinutes)
		{
			minutesToTime = (int)dif.TotalMinutes + day * 1440;
		}
		else
		{
			minutesToTime = (int)dif.TotalMinutes + (day - 1) * 1440;
		}

		return minutesToTime;
	}

	void HandleOnLocalNotificationReceived(ISN_LocalNotification notification)
	{
		AnalyticsController.Instance.LogEvent("OpenWithLocalNotification");

		com.adjust.sdk.AdjustEvent adjustEvent = new com.adjust.sdk.AdjustEvent("ADJUST_EVENT_TOKEN");
		Adjust.trackEvent(adjustEvent);

		DeleteOldIosNotifications();
	}

	private void HandleOnEnergySlotsChanged ()
	{
		// This counts empty slots: max minus active.
		int emptySlots = EnergyController.Instance.GetMaxEnergySlots() - EnergyController.Instance.GetActiveEnergySlots();
		if (emptySlots >= 2)
		{
			int notificationTime = EnergyController.Instance.GetCurrentRecoverEnergyDurationInSeconds()
				+ EnergyController.Instance.GetFullRecoverEnergyDurationInSeconds() * (emptySlots - 1);
			
			string title = ScriptLocalization.Get("Push.Local.FullEnergy.Title", false);
			string description = ScriptLocalization.Get("Push.Local.FullEnergy.Description", false);

			// Clearing first keeps a single energy notification pending.
			DeleteAllNotifications();
			this.lastEnergyNotificationID = this.SetLocalNotification(title, description, notificationTime);
		}
		else
		{
			DeleteAllNotifications();
		}
	}
}
