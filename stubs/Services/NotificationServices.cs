// Stand-in for local notifications, in the shape of Unity's UnityEngine.iOS.NotificationServices:
// registering grants permission at once; what is scheduled is kept in memory (read back with
// scheduledLocalNotifications) and written to the log; nothing is ever shown.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine.iOS
{
	[Flags]
	public enum NotificationType
	{
		Badge = 1,
		Sound = 2,
		Alert = 4
	}

	public class LocalNotification
	{
		public string alertTitle;
		public string alertBody;
		public DateTime fireDate;
	}

	public static class NotificationServices
	{
		private static List<LocalNotification> scheduled = new List<LocalNotification>();

		public static LocalNotification[] scheduledLocalNotifications
		{
			get { return scheduled.ToArray(); }
		}

		public static void RegisterForNotifications(NotificationType notificationTypes)
		{
			Debug.Log("Notifications: registered for " + notificationTypes + ", permission granted");
		}

		public static void ScheduleLocalNotification(LocalNotification notification)
		{
			scheduled.Add(notification);
			Debug.Log("Notifications: scheduled \"" + notification.alertTitle + "\" / \"" + notification.alertBody + "\" for " + notification.fireDate.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
		}

		public static void CancelAllLocalNotifications()
		{
			if (scheduled.Count > 0)
			{
				Debug.Log("Notifications: cancelled " + scheduled.Count + " scheduled");
			}
			scheduled.Clear();
		}

		internal static void Reset()
		{
			scheduled.Clear();
		}
	}
}
