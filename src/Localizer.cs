using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// String table lookup. The table ships as the data file Resources/Localization.json
/// ({"entries":[{"key":..,"value":..}]}); values format {0}, {1}... with the args. A key with no
/// entry comes back as the key itself, followed by the args separated by spaces.
/// </summary>
public static class Localizer
{
    [Serializable]
    private class Table
    {
        public Entry[] entries;
    }

    [Serializable]
    private class Entry
    {
        public string key;
        public string value;
    }

    private const string TableResource = "Localization";

    private static Dictionary<string, string> strings;

    public static string String(string key, bool upper = false, params string[] args)
    {
        if (strings == null)
        {
            Load();
        }

        string value;
        if (strings.TryGetValue(key, out value))
        {
            value = string.Format(value, args);
        }
        else if (args.Length > 0)
        {
            value = key + " " + string.Join(" ", args);
        }
        else
        {
            value = key;
        }
        return upper ? value.ToUpper() : value;
    }

    private static void Load()
    {
        strings = new Dictionary<string, string>();
        Table table = JsonUtility.FromJson<Table>(Resources.Load<TextAsset>(TableResource).text);
        foreach (Entry entry in table.entries)
        {
            strings[entry.key] = entry.value;
        }
    }
}
