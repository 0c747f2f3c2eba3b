using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the game as the example does, on prefs and a cloud table of the test's own, and keeps the log.
/// </summary>
public static class TestHost
{
    public static readonly List<string> Log = new List<string>();

    static TestHost()
    {
        Application.logMessageReceived += (message, stackTrace, type) => Log.Add(type + ": " + message);
    }

    /// <summary>
    /// A fresh engine and prefs file; prefs set by setUp are stored before the menu scene loads.
    /// </summary>
    public static void Start(Action setUp = null)
    {
        string folder = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        Environment.SetEnvironmentVariable("UNITY_PLAYERPREFS_FILE", Path.Combine(folder, "prefs.json"));
        Environment.SetEnvironmentVariable("DYNAMODB_TABLE_FILE", Path.Combine(folder, "table.json"));
        EngineHost.Reset();
        Log.Clear();
        if (setUp != null)
        {
            setUp();
        }
        Boot.Start();
    }

    /// <summary>
    /// Saves the prefs and starts the game again on the same file, as a second launch does.
    /// </summary>
    public static void Restart()
    {
        PlayerPrefs.Save();
        EngineHost.Reset();
        Log.Clear();
        Boot.Start();
    }

    public static T Find<T>(string objectName) where T : Component
    {
        return SceneKit.Find(objectName).GetComponent<T>();
    }

    public static string Text(string objectName)
    {
        return Find<UnityEngine.UI.Text>(objectName).text;
    }

    public static string Press(string objectName, string componentMethod, string arg = null)
    {
        return Program.Press(objectName, componentMethod, arg);
    }

    public static void Wait(float seconds)
    {
        Program.Frames(seconds);
    }

    public static bool Logged(string part)
    {
        return Log.Exists(line => line.Contains(part));
    }
}
