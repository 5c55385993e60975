using System;
using UnityEngine;
using UnityEngine.iOS;
using SmartLocalization;

/// <summary>
/// Local notifications: the player is asked for permission once (Game asks after a few games), and
/// the reminder of the free gift being ready is set again from the save data whenever Game calls
/// SetNotifications.
/// </summary>
public class CLnotificationsManager : MonoBehaviour {

	public void RegisterForNotifications ()
	{
		NotificationServices.RegisterForNotifications (NotificationType.Alert | NotificationType.Badge | NotificationType.Sound);

		CLsaveData.GetInstance ().SetHaveRegisteredForNotifications (true);
		CLsaveData.GetInstance ().Save ();
	}

	/// <summary>
	/// Replaces every scheduled reminder; none without permission.
	/// </summary>
	public void SetNotifications ()
	{
		NotificationServices.CancelAllLocalNotifications ();

		CLsaveData saveData = CLsaveData.GetInstance ();
		if (!saveData.haveRegisteredForNotifications)
		{
			return;
		}

		int freeGiftTimeLeft = saveData.GetFreeGiftTimeLeft ();
		if (freeGiftTimeLeft > 0)
		{
			schedule (freeGiftTimeLeft, LanguageManager.Instance.GetTextValue ("Notification.FreeGiftTitle"), LanguageManager.Instance.GetTextValue ("Notification.FreeGiftBody"));
		}
	}

	void schedule (int secondsFromNow, string title, string body)
	{
		LocalNotification notification = new LocalNotification ();
		notification.alertTitle = title;
		notification.alertBody = body;
		notification.fireDate = DateTime.Now.AddSeconds (secondsFromNow);
		NotificationServices.ScheduleLocalNotification (notification);
	}
}
