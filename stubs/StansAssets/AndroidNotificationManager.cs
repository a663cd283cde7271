// Stand-in for Stan's Assets' Android local notifications (SA.AndroidNotificationManager, LocalNotificationTemplate): keeps the scheduled ones in a list.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SA
{
	public class LocalNotificationTemplate
	{
		public int id { get; private set; }
		public string title { get; private set; }
		public string message { get; private set; }
		public int delaySeconds { get; private set; }

		public LocalNotificationTemplate(int id, string title, string message, int delaySeconds)
		{
			this.id = id;
			this.title = title;
			this.message = message;
			this.delaySeconds = delaySeconds;
		}
	}

	public class AndroidNotificationManager : SA_Singleton<AndroidNotificationManager>
	{
		private readonly List<LocalNotificationTemplate> scheduled = new List<LocalNotificationTemplate>();
		private int lastId;

		public event Action<int> OnNotificationIdLoaded;

		public int ScheduleLocalNotification(string title, string message, int seconds)
		{
			lastId++;
			scheduled.Add(new LocalNotificationTemplate(lastId, title, message, seconds));
			Debug.Log("[AndroidNotification] ScheduleLocalNotification " + lastId + " in " + seconds + "s: " + title);
			return lastId;
		}

		public void CancelLocalNotification(int id, bool clearFromPrefs = true)
		{
			// clearFromPrefs is ignored; the notification is only dropped from the in-memory list.
			scheduled.RemoveAll(n => n.id == id);
			Debug.Log("[AndroidNotification] CancelLocalNotification " + id);
		}

		public void CancelAllLocalNotifications()
		{
			scheduled.Clear();
			Debug.Log("[AndroidNotification] CancelAllLocalNotifications");
		}

		public void HideAllNotifications()
		{
			Debug.Log("[AndroidNotification] HideAllNotifications");
		}

		public List<LocalNotificationTemplate> LoadPendingNotifications(bool includeAll)
		{
			// includeAll is ignored, and entries never expire, so every scheduled notification not
			// yet cancelled is returned, as a copy.
			return new List<LocalNotificationTemplate>(scheduled);
		}

		/// <summary>
		/// The id of the notification that the game was opened from: the setting
		/// LAUNCH_NOTIFICATION_ID, else -1 (opened from its icon).
		/// </summary>
		public void LocadAppLaunchNotificationId()
		{
			int id;
			if (!int.TryParse(Environment.GetEnvironmentVariable("LAUNCH_NOTIFICATION_ID"), out id)) id = -1;
			Debug.Log("[AndroidNotification] LoadAppLaunchNotificationId " + id);
			if (OnNotificationIdLoaded != null)
			{
				OnNotificationIdLoaded(id);
			}
		}
	}
}
