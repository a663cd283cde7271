/*
 * Forwards a load-more click to the nearest NotificationScreen among its parents, and does nothing
 * if there is none.
 */
using UnityEngine;

public class LoadMoreNotificationItem : MonoBehaviour
{
	public void ActionLoadMore()
	{
        NotificationScreen notificationScreen = this.GetComponentInParent<NotificationScreen>();
        if (notificationScreen != null)
        {
            notificationScreen.ActionLoadMore();
        }
    }
}
