using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using ExitGames.Client.Photon.Chat;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The host: loads the menu scene as the engine would and plays it from typed commands, one a line.
/// </summary>
public static class Program
{
    private const float FrameTime = 1f / 60f;

    public static void Main(string[] args)
    {
        // Plain logs print as "[log] text"; other types print under their lowered name, e.g.
        // "[warning] text".
        Application.logMessageReceived += (message, stackTrace, type) =>
            Console.WriteLine(type == LogType.Log ? "[log] " + message : "[" + type.ToString().ToLower() + "] " + message);

        Boot.Start();
        Console.WriteLine(Show("MenuStart"));

        string line;
        // End of input ends the session just as quit does, and both go on to OnApplicationQuit.
        while ((line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            // Blank lines and lines starting with # are skipped without an echo.
            if (line.Length == 0 || line.StartsWith("#"))
            {
                continue;
            }
            // Echoed before running, so the transcript shows each command above its output or
            // error.
            Console.WriteLine("> " + line);
            if (line == "quit")
            {
                break;
            }
            try
            {
                // RemoveEmptyEntries folds runs of spaces, so no argument can be an empty word;
                // Convert reads "" for that.
                string output = Run(line.Split(' ', StringSplitOptions.RemoveEmptyEntries));
                if (!string.IsNullOrEmpty(output))
                {
                    Console.WriteLine(output);
                }
            }
            catch (Exception e)
            {
                // Press calls through reflection, which wraps the game's exception in
                // TargetInvocationException, and the inner one holds the real message. A failing
                // command never ends the loop, and a missing word shows up as an index error.
                Console.WriteLine("error: " + (e is TargetInvocationException && e.InnerException != null ? e.InnerException : e).Message);
            }
        }
        EngineHost.SendToAll("OnApplicationQuit");
    }

    /// <summary>
    /// Runs one command and returns what it prints.
    /// </summary>
    public static string Run(string[] words)
    {
        // words is never empty, because blank lines were skipped.
        switch (words[0])
        {
            case "wait":
                Wait(Number(words[1]));
                return null;
            case "press":
                // Everything after the method name is rejoined with single spaces into one
                // argument.
                return Press(words[1], words[2], words.Length > 3 ? string.Join(" ", words, 3, words.Length - 3) : null);
            case "click":
                Button button = Find(words[1]).GetComponent<Button>();
                if (button == null)
                {
                    throw new ArgumentException(words[1] + " has no Button");
                }
                button.onClick.Invoke();
                // One frame after each input lets that frame's updates run before the next
                // command.
                EngineHost.RunFrame(FrameTime);
                return null;
            case "remote":
                return Remote(words[1], words[2], words.Length > 3 ? words[3] : null);
            case "key":
                if (words[1] != "escape")
                {
                    throw new ArgumentException("unknown key " + words[1]);
                }
                EngineHost.PressKeyUp(KeyCode.Escape);
                EngineHost.RunFrame(FrameTime);
                return null;
            case "touch":
                Touch(words[1], int.Parse(words[2]), new Vector2(Number(words[3]), Number(words[4])));
                EngineHost.RunFrame(FrameTime);
                return null;
            case "pause":
                // Focus is lost before pausing and regained after resuming. Pausing runs no frame.
                EngineHost.SendToAll("OnApplicationFocus", false);
                EngineHost.SendToAll("OnApplicationPause", true);
                return null;
            case "resume":
                EngineHost.SendToAll("OnApplicationPause", false);
                EngineHost.SendToAll("OnApplicationFocus", true);
                EngineHost.RunFrame(FrameTime);
                return null;
            case "show":
                return Show(string.Join(" ", words, 1, words.Length - 1));
            case "prefs":
                PlayerPrefs.Save();
                string path = Environment.GetEnvironmentVariable("UNITY_PLAYERPREFS_FILE");
                // Saving first makes the file hold the current values. UNITY_PLAYERPREFS_FILE
                // overrides the default PlayerPrefs.json.
                return File.ReadAllText(string.IsNullOrEmpty(path) ? "PlayerPrefs.json" : path);
            default:
                throw new ArgumentException("unknown command " + words[0]);
        }
    }

    /// <summary>
    /// Runs frames at 60 a second of real time, so that downloads finish within the game's own waits.
    /// </summary>
    public static void Wait(float seconds)
    {
        Frames(seconds, true);
    }

    /// <summary>
    /// Runs the frames of that many game seconds, paced to real time or as fast as they run.
    /// </summary>
    public static void Frames(float seconds, bool realTime = false)
    {
        System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
        int frame = 0;
        // Time accumulates in floats, so a span can run one frame more than seconds × 60.
        for (float t = 0f; t < seconds; t += FrameTime)
        {
            EngineHost.RunFrame(FrameTime);
            frame++;
            // How many milliseconds the game clock is ahead of real time. Only that much is slept
            // off; a slow run is never caught up by skipping frames.
            int ahead = (int)(frame * FrameTime * 1000f - clock.ElapsedMilliseconds);
            if (realTime && ahead > 0)
            {
                System.Threading.Thread.Sleep(ahead);
            }
        }
    }

    /// <summary>
    /// Calls a method on a component of a named object, as a wired button or an animation event does.
    /// </summary>
    public static string Press(string objectName, string componentMethod, string arg)
    {
        GameObject go = Find(objectName);
        // componentMethod takes the form "Type.Method". Without a dot, Substring throws.
        int dot = componentMethod.LastIndexOf('.');
        string typeName = componentMethod.Substring(0, dot);
        string methodName = componentMethod.Substring(dot + 1);
        // The type is matched by simple name, base types included, and the first matching
        // component wins.
        Component target = Array.Find(go.GetComponents<Component>(), c => IsOrDerives(c.GetType(), typeName));
        if (target == null)
        {
            throw new ArgumentException(objectName + " has no " + typeName);
        }
        MethodInfo method = null;
        // The search goes from the most derived type upward, and the first name match wins. With
        // an argument, the method needs at least one parameter; without one, any count passes.
        for (Type t = target.GetType(); t != null && method == null; t = t.BaseType)
        {
            foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (m.Name == methodName && m.GetParameters().Length >= (arg == null ? 0 : 1))
                {
                    method = m;
                    break;
                }
            }
        }
        if (method == null)
        {
            throw new ArgumentException(typeName + " has no " + methodName);
        }
        ParameterInfo[] parameters = method.GetParameters();
        object[] values = new object[parameters.Length];
        for (int i = 0; i < parameters.Length; i++)
        {
            // The argument fills the first parameter. The rest take their defaults, or null.
            values[i] = i == 0 && arg != null ? Convert(arg, parameters[i].ParameterType) : (parameters[i].HasDefaultValue ? parameters[i].DefaultValue : null);
        }
        object result = method.Invoke(target, values);
        EngineHost.RunFrame(FrameTime);
        return result != null ? result.ToString() : null;
    }

    private static GameObject Find(string objectName)
    {
        GameObject go = SceneKit.Find(objectName);
        if (go == null)
        {
            throw new ArgumentException("no object " + objectName);
        }
        return go;
    }

    private static bool IsOrDerives(Type type, string typeName)
    {
        for (Type t = type; t != null; t = t.BaseType)
        {
            // Only simple names are compared, so namespaces are ignored.
            if (t.Name == typeName)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// What the server announces of a simulated remote client: it joins the room (printing what
    /// it was sent) or leaves it, or a friend's client comes online and publishes its status.
    /// </summary>
    private static string Remote(string what, string name, string room)
    {
        switch (what)
        {
            case "join":
                PhotonPlayer remote;
                RemoteJoin(name, out remote);
                // Lists each RPC name once, with how many times it went to this client.
                return name + " was sent: " + string.Join(", ", PhotonNetwork.SentRpcs(remote).GroupBy(r => r.methodName).Select(g => g.Key + " x" + g.Count()));
            case "leave":
                // Only non-local players are searched; with duplicate nicknames, the first in
                // playerList leaves.
                PhotonPlayer leaving = Array.Find(PhotonNetwork.playerList, p => !p.IsLocal && p.NickName == name);
                if (leaving == null)
                {
                    throw new ArgumentException("no remote player " + name);
                }
                PhotonNetwork.RemoveSimulatedPlayer(leaving);
                EngineHost.RunFrame(FrameTime);
                return null;
            case "friend":
                RemoteFriend(name, room);
                EngineHost.RunFrame(FrameTime);
                return null;
            default:
                throw new ArgumentException("unknown remote command " + what);
        }
    }

    /// <summary>
    /// A remote human joins the match, with the player object its client creates.
    /// </summary>
    public static NetworkedPlayer RemoteJoin(string nickName, out PhotonPlayer remote)
    {
        if (MatchManager.Instance() == null)
        {
            throw new ArgumentException("no match to join");
        }
        remote = PhotonNetwork.AddSimulatedPlayer(nickName);
        NetworkedPlayer np = PhotonNetwork.InstantiateAs(remote, "Prefabs/Player", Vector3.zero, Quaternion.identity, null).GetComponent<NetworkedPlayer>();
        // Its client lists itself, as every client's MatchManager does when it starts.
        MatchManager.Instance().photonView.RPC("UpdateMatchScoreboard", PhotonTargets.All, 0, remote, -1, 0, 0, 0);
        // Runs about six frames without pacing, so the spawn and the scoreboard RPC take effect
        // before this returns.
        Frames(0.1f);
        return np;
    }

    /// <summary>
    /// The client of a friend comes online on this game's version, in the room given if any, and
    /// publishes its status.
    /// </summary>
    public static void RemoteFriend(string friendId, string room)
    {
        NetworkManagerWiz.FriendStatus status = new NetworkManagerWiz.FriendStatus();
        status.friendId = friendId;
        status.isOnline = true;
        // When no room is given, an empty room name is sent instead of null.
        status.roomName = room ?? string.Empty;
        status.version = NetworkManagerWiz.GameVersion;
        ChatClient client = new ChatClient(null);
        client.Connect(string.Empty, NetworkManagerWiz.GameVersion, new AuthenticationValues(friendId));
        client.SetOnlineStatus(ChatUserStatus.Online, JsonUtility.ToJson(status));
    }

    private static object Convert(string arg, Type type)
    {
        if (typeof(Component).IsAssignableFrom(type))
        {
            // A component argument names a scene object and takes that object's component of the
            // parameter's type.
            return SceneKit.Find(arg).GetComponent(type);
        }
        if (type.IsEnum)
        {
            // Enum arguments go by member name, case-sensitive.
            return Enum.Parse(type, arg);
        }
        if (type == typeof(Vector3))
        {
            // Written as "x,y,z", e.g. "0,1.5,0".
            float[] xyz = Array.ConvertAll(arg.Split(','), Number);
            return new Vector3(xyz[0], xyz[1], xyz[2]);
        }
        if (type == typeof(string))
        {
            // A word can't be empty, so the two-character "" stands for the empty string.
            return arg == "\"\"" ? string.Empty : arg;
        }
        // Invariant culture makes "0.5" parse the same on any locale.
        return System.Convert.ChangeType(arg, type, CultureInfo.InvariantCulture);
    }

    private static void Touch(string phase, int finger, Vector2 position)
    {
        Gesture gesture = new Gesture();
        gesture.fingerIndex = finger;
        gesture.position = position;
        switch (phase)
        {
            case "start":
                EasyTouch.RaiseTouchStart(gesture);
                break;
            case "move":
                // A move is raised as a swipe.
                EasyTouch.RaiseSwipe(gesture);
                break;
            case "end":
                EasyTouch.RaiseTouchUp(gesture);
                break;
            default:
                throw new ArgumentException("unknown touch phase " + phase);
        }
    }

    /// <summary>
    /// The object's active state, every text under it and what its audio sources play.
    /// </summary>
    public static string Show(string objectName)
    {
        GameObject go = SceneKit.Find(objectName);
        if (go == null)
        {
            return objectName + ": none";
        }
        string output = string.Format("{0}: {1}", go.name, go.activeInHierarchy ? "active" : "inactive");
        // Passing true includes inactive children, which are marked (hidden). Empty texts are left
        // out.
        foreach (Text text in go.GetComponentsInChildren<Text>(true))
        {
            if (text.text.Length > 0)
            {
                output += string.Format("\n  {0}{1}: {2}", text.name, text.gameObject.activeInHierarchy ? "" : " (hidden)", text.text);
            }
        }
        // Only sources on active objects are listed, and only while they play. With no clip, the
        // one-shot volume is shown, e.g. "0.5".
        foreach (AudioSource source in go.GetComponentsInChildren<AudioSource>())
        {
            if (source.isPlaying)
            {
                output += string.Format("\n  {0}: plays {1}", source.name, source.clip != null ? source.clip.name : "one-shots at " + source.oneShotVolume.ToString("0.##", CultureInfo.InvariantCulture));
            }
        }
        return output;
    }

    private static float Number(string word)
    {
        // Invariant culture, so decimal points parse the same whatever the machine's locale.
        return float.Parse(word, CultureInfo.InvariantCulture);
    }
}
