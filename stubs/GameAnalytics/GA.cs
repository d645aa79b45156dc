// Stand-in for the GameAnalytics SDK: the submit queue keeps and logs what it is given; nothing is sent.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class GA_Queue
{
    public static readonly List<KeyValuePair<GA_Submit.CategoryType, Hashtable>> items = new List<KeyValuePair<GA_Submit.CategoryType, Hashtable>>();

    public static void AddItem(Hashtable item, GA_Submit.CategoryType type, bool stack)
    {
        Debug.Log("GA_Queue.AddItem " + type + " (" + (item != null ? item.Count : 0) + " fields)");
        items.Add(new KeyValuePair<GA_Submit.CategoryType, Hashtable>(type, item));
    }
}

public static class GA_Submit
{
    public enum CategoryType { GA_User, GA_Event, GA_Log, GA_Purchase, GA_Error }
}

public static class GA_ServerFieldTypes
{
    public enum FieldType { EventID, Value, InstallKeyword }

    // The field names the server knows, by field.
    public static readonly Dictionary<FieldType, string> Fields = new Dictionary<FieldType, string>
    {
        { FieldType.EventID, "event_id" },
        { FieldType.Value, "value" },
        { FieldType.InstallKeyword, "install_keyword" },
    };
}
