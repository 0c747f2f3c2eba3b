// Stands in for the Android deep-link plugin: the URL comes from setting DEEP_LINK_URL ("null" when unset).
using System;

public static class AndroidDeepLink
{
    public static string GetURL()
    {
        string url = Environment.GetEnvironmentVariable("DEEP_LINK_URL");
        return string.IsNullOrEmpty(url) ? "null" : url;
    }

    /// <summary>The URL's query parameter of that name, decoded; null when missing.</summary>
    public static string GetValueInString(string key)
    {
        string url = GetURL().Split('#')[0];
        int query = url.IndexOf('?');
        if (query < 0) return null;
        foreach (string pair in url.Substring(query + 1).Split('&'))
        {
            string[] kv = pair.Split(new[] { '=' }, 2);
            if (Decode(kv[0]) == key) return kv.Length > 1 ? Decode(kv[1]) : string.Empty;
        }
        return null;
    }

    private static string Decode(string s)
    {
        return Uri.UnescapeDataString(s.Replace('+', ' '));
    }
}
