using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Mission progress per goal, kept in PlayerPrefs under "mission_" + goal. Kills are counted once
/// per victim and match.
/// </summary>
public class MissionsManager : MonoBehaviour
{
    private static MissionsManager instance;

    private readonly HashSet<string> killedThisRun = new HashSet<string>();

    private void Awake()
    {
        instance = this;
        DontDestroyOnLoad(gameObject);
    }

    public static MissionsManager Instance()
    {
        return instance;
    }

    /// <summary>
    /// Starts a new match: no victim is counted yet.
    /// </summary>
    public void SetupRun()
    {
        killedThisRun.Clear();
    }

    /// <summary>
    /// The local player killed a bot (its view id, 0 or more) or a human (killee). A suicide is
    /// not a kill.
    /// </summary>
    public void KilledPlayer(PhotonPlayer killee, int killeeAiPhotonViewId)
    {
        if (killeeAiPhotonViewId < 0 && killee == PhotonNetwork.player)
        {
            return;
        }
        string victim = killeeAiPhotonViewId >= 0 ? "ai" + killeeAiPhotonViewId : "player" + killee.ID;
        if (killedThisRun.Add(victim))
        {
            ProgressMissions(MissionGoal.KILLS, 1);
        }
    }

    public void ProgressMissions(MissionGoal goal, int amount)
    {
        string key = "mission_" + goal;
        PlayerPrefs.SetInt(key, PlayerPrefs.GetInt(key, 0) + amount);
    }
}
