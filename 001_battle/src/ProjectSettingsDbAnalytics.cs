using System.Collections;
using UnityEngine;

/// <summary>
/// Analytics events of the game, sent to GameAnalytics as design events named
/// "category:action", with a value where the event has one.
/// </summary>
public static class ProjectSettingsDbAnalytics
{
	/// <summary>
	/// No Google Analytics property ships with this client.
	/// </summary>
	public static string googleAnalyticsTrackingId = string.Empty;

	/// <summary>
	/// The tutorial part being played ("battle_0", "town_1"...), which tutorial events are named
	/// after.
	/// </summary>
	public static string tutorialEventPlace = string.Empty;

	public static void NewEvent_Pretutorial(string action)
	{
		NewEvent("Pretutorial", action, null);
	}

	public static void NewEvent_Tutorial(string action)
	{
		NewEvent("Tutorial", action, null);
	}

	public static void NewEvent_Campaign(string action, int campaignId)
	{
		NewEvent("Campaign", action, campaignId);
	}

	public static void NewEvent_Pvp(string action, int missionId)
	{
		NewEvent("Pvp", action, missionId);
	}

	public static void NewEvent_Spells(string action, int spellId)
	{
		NewEvent("Spells", action, spellId);
	}

	public static void NewEvent_DefenseConstructor(string action)
	{
		NewEvent("DefenseConstructor", action, null);
	}

	public static void NewEvent_FlurryStatistics(string action)
	{
		NewEvent("Statistics", action, null);
	}

	public static void NewEvent_Error(string message)
	{
		NewEvent("Error", message, null);
	}

	public static void NewEvent(string category, string action, int? value)
	{
		string eventId = category + ":" + action;
		Debug.Log("Analytics event " + eventId + (value != null ? " = " + value : string.Empty));

		Hashtable ht = new Hashtable();
		ht.Add(GA_ServerFieldTypes.Fields[GA_ServerFieldTypes.FieldType.EventID], eventId);
		if (value != null)
			ht.Add(GA_ServerFieldTypes.Fields[GA_ServerFieldTypes.FieldType.Value], (float)value.Value);
		GA_Queue.AddItem(ht, GA_Submit.CategoryType.GA_Event, false);
	}
}
