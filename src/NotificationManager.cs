/*
 * Schedules and cancels local Android notifications through EtceteraAndroid, gated by a setting
 * kept in PlayerPrefs. Each scheduled id is stored under a key built from the type name. That lets
 * scheduling a type cancel its earlier notification first, and lets a later cancel find the id.
 * Turning the setting off cancels every pending notification.
 */
using UnityEngine;

public class NotificationManager : SingletonMonoBehaviour<NotificationManager> {
	
	public const string SETTINGS_NOTIFICATION_KEY = "settings_notification";
	
	const string NOTIFICATION_KEY_PREFIX = "NotificationID_";
	
	public enum NotificationType
	{
		FullLives = 1,
	}
	
	protected override void Init() {
		EtceteraAndroidManager.notificationReceivedEvent += RemoteNotificationReceived;
	}
	
	public bool NotificationsEnabled {
		get {
			// A missing key counts as enabled, so notifications stay on until the player turns
			// them off.
			return !PlayerPrefs.HasKey(SETTINGS_NOTIFICATION_KEY) || PlayerPrefs.GetInt(SETTINGS_NOTIFICATION_KEY) == 1;
		}
		
		set {
			PlayerPrefs.SetInt(SETTINGS_NOTIFICATION_KEY, value ? 1 : 0);
			PlayerPrefs.Save();
			if (value) {
				if (Debug.isDebugBuild)
				{
					Debug.Log("Notifications Enabled");
				}
			} else {
				if (Debug.isDebugBuild)
				{
					Debug.Log("Notifications Disabled");
				}
				CancelAllNotifications();
			}
		}
	}
	
	public void ScheduleNotification(NotificationType type)
	{
		if (!NotificationsEnabled) {
			return;
		}
		
		long secondsFromNow;
		string subtitle;
		
		switch (type) {
			case NotificationType.FullLives:
				// This is the time until lives refill. With a maximum of 5, 2 lives left and 600
				// seconds per life: (5-2)*600 = 1800 seconds.
				secondsFromNow = (SaveData.LIFE_MAXIMUM - SaveData.Lives) * SaveData.LIFE_REGEN_SECONDS;
				subtitle = "Your Lives are full again!";
				break;
			default:
				return;
		}
		
		CancelNotification(type);
		
		int notificationId = EtceteraAndroid.scheduleNotification(secondsFromNow, GameInfo.AppName, subtitle, subtitle, type.ToString());
		PlayerPrefs.SetInt(NOTIFICATION_KEY_PREFIX + type.ToString(), notificationId);
		PlayerPrefs.Save();
		
		if (Debug.isDebugBuild)
		{
			Debug.Log("Scheduling Notification: type=" + type + " secondsFromNow=" + secondsFromNow + " subtitle=\"" + subtitle + "\"");
		}
	}
	
	public void CancelNotification(NotificationType type)
	{
		// Only a stored id can be cancelled, but the debug log prints even when no id was stored.
		if (PlayerPrefs.HasKey(NOTIFICATION_KEY_PREFIX + type.ToString())) {
			int notificationId = PlayerPrefs.GetInt(NOTIFICATION_KEY_PREFIX + type.ToString());
			EtceteraAndroid.cancelNotification(notificationId);
			PlayerPrefs.DeleteKey(NOTIFICATION_KEY_PREFIX + type.ToString());
			PlayerPrefs.Save();
		}
		
		if (Debug.isDebugBuild)
		{
			Debug.Log("Cancelling Notification: type=" + type);
		}
	}
	
	public void CancelAllNotifications()
	{
		EtceteraAndroid.cancelAllNotifications();
	}
	
	
	void RemoteNotificationReceived (string extraData) {
	}
	
}
