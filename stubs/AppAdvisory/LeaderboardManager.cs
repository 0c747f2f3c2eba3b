// Stands in for AppAdvisory.social's LeaderboardManager: signs in through Social and keeps the reported score locally.
using UnityEngine;

namespace AppAdvisory.social
{
    public static class LeaderboardManager
    {
        public static string LEADERBOARDID;
        public static bool LEADERBOARD_INIT_IS_INITIALIZED;
        private static bool initialized;

        static LeaderboardManager()
        {
            EngineHost.onReset += () => { LEADERBOARDID = null; LEADERBOARD_INIT_IS_INITIALIZED = false; initialized = false; LastReportedScore = 0; };
        }

        /// <summary>The last score given to ReportScore (what the leaderboard would hold for us).</summary>
        public static int LastReportedScore { get; private set; }

        public static void Init()
        {
            Social.localUser.Authenticate(success => initialized = success);
        }

        public static bool IsInitialized() { return initialized; }

        public static void ReportScore(int score)
        {
            LastReportedScore = score;
            Debug.Log(string.Format("Leaderboard {0}: score {1}", LEADERBOARDID, score));
        }
    }
}
