using System.Collections.Generic;
using UnityEngine;
using models.user;
using models.user.building;

/// <summary>
/// The local notifications the player gets when the town's timers end: a building or inner
/// upgrade, the unit training queue and the spell production queue. Refresh rebuilds the list
/// from the user model after each command that changes one of those timers.
/// </summary>
public class NotificationSystem
{
	public static readonly NotificationSystem instance = new NotificationSystem();

	public class Notification
	{
		public long time;
		public string text;
	}

	/// <summary>
	/// Pending notifications, times in server milliseconds.
	/// </summary>
	public List<Notification> notifications = new List<Notification>();

	public void Refresh()
	{
		notifications.Clear();
		var user = UserModel.Instance;
		if (user == null)
		{
			return;
		}
		long now = Server.Now;
		foreach (BuildingSlot slot in user.buildings)
		{
			if (slot.upgradeEndTime.HasValue)
			{
				Add(slot.upgradeEndTime.Value, now, "NOTIFICATION_BUILDING_UPGRADED");
			}
			if (slot.innerUpgradeEndTime.HasValue)
			{
				Add(slot.innerUpgradeEndTime.Value, now, "NOTIFICATION_UNIT_UPGRADED");
			}
		}
		if (user.unitTrainQueue != null && user.unitTrainQueue.Count > 0)
		{
			Add(UserModel.GetLastTrainEndTime(user.unitTrainQueue), now, "NOTIFICATION_UNITS_TRAINED");
		}
		if (user.spellProductionQueue != null && user.spellProductionQueue.Count > 0)
		{
			Add(UserModel.GetLastTrainEndTime(user.spellProductionQueue), now, "NOTIFICATION_SPELLS_READY");
		}
	}

	private void Add(long time, long now, string key)
	{
		if (time <= now)
		{
			return;
		}
		var notification = new Notification { time = time, text = Localization.Get(key) };
		notifications.Add(notification);
		Debug.Log("Notification in " + (time - now) / 1000 + " s: " + notification.text);
	}
}
